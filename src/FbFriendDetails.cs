/// <summary>
/// Declares a type with no fields, only an empty parameterless constructor.
/// </summary>
public class FbFriendDetails
{
    public FbFriendDetails()
    {
    }
}
