// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with 0-3 arguments, UnityAction). Only the
// runtime listeners exist (no persistent calls from scene files); Invoke calls them in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // The listeners as added; Invoke works on a copy so a listener may add or remove listeners.
        [NonSerialized] private List<Delegate> listeners;

        protected void AddCall(Delegate call)
        {
            if (call == null) return;
            if (listeners == null) listeners = new List<Delegate>();
            listeners.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null || listeners == null) return;
            // Every registration of the same target and method goes, as in Unity.
            listeners.RemoveAll(d => d.Method == call.Method && Equals(d.Target, call.Target));
        }

        protected Delegate[] Calls()
        {
            return listeners == null ? new Delegate[0] : listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            if (listeners != null) listeners.Clear();
        }

        // Persistent (inspector) calls do not exist here.
        public int GetPersistentEventCount() { return 0; }

        public override string ToString() { return base.ToString() + " (" + (listeners == null ? 0 : listeners.Count) + " listeners)"; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (var d in Calls()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in Calls()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
