// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with its runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    /// <summary>
    /// Only listeners added at run time are kept; Unity's UnityEvent also calls persistent
    /// listeners saved with the object.
    /// </summary>
    public abstract class UnityEventOf<TAction> : UnityEventBase where TAction : Delegate {
        protected readonly List<TAction> listeners = new List<TAction>();
        public void AddListener(TAction call) { listeners.Add(call); }
        public void RemoveListener(TAction call) { listeners.Remove(call); }
        protected void Each(Action<TAction> invoke) { foreach (TAction a in listeners.ToArray()) invoke(a); }
    }

    [Serializable] public class UnityEvent : UnityEventOf<UnityAction> { public void Invoke() { Each(a => a()); } }
    [Serializable] public class UnityEvent<T0> : UnityEventOf<UnityAction<T0>> { public void Invoke(T0 arg0) { Each(a => a(arg0)); } }
}
