// Stand-in for UnityEngine.Assertions: the scripts import the namespace (AttackMiniGame.cs) and call none of its members.
namespace UnityEngine.Assertions {
    public static class Assert { }
}
