// Stand-in for the engine's UnityEvent family: listeners added in code really run on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract partial class UnityEventBase
    {
        readonly List<Delegate> _listeners = new List<Delegate>();
        protected void Add(Delegate call) { if (call != null) _listeners.Add(call); }
        protected void Remove(Delegate call) { _listeners.RemoveAll(d => d.Equals(call)); }
        protected Delegate[] Listeners() { return _listeners.ToArray(); }
        public void RemoveAllListeners() { _listeners.Clear(); }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        /// <summary>
        /// Only listeners added in code run here; the engine's Invoke also calls persistent
        /// listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction a in Listeners()) a(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners()) a(arg0); }
    }
}
