// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with 0-3 arguments, UnityAction). Only the
// runtime listeners exist (no persistent calls from scene files); Invoke calls them in the order they were added.
// As in Unity, runtime listeners belong to the event object and are not copied when a GameObject is instantiated.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // The listeners of each event as added, kept outside the object so that a field-by-field copy of it (Instantiate)
        // starts without them. Invoke works on a copy so a listener may add or remove listeners.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> listeners
        {
            get
            {
                List<Delegate> l;
                return s_Listeners.TryGetValue(this, out l) ? l : null;
            }
        }

        protected void AddCall(Delegate call)
        {
            if (call == null) return;
            s_Listeners.GetValue(this, e => new List<Delegate>()).Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            var listeners = this.listeners;
            if (call == null || listeners == null) return;
            // Every registration of the same target and method goes, as in Unity.
            listeners.RemoveAll(d => d.Method == call.Method && Equals(d.Target, call.Target));
        }

        protected Delegate[] Calls()
        {
            var listeners = this.listeners;
            return listeners == null ? new Delegate[0] : listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            var listeners = this.listeners;
            if (listeners != null) listeners.Clear();
        }

        // Persistent (inspector) calls do not exist here.
        public int GetPersistentEventCount() { return 0; }

        public override string ToString()
        {
            var listeners = this.listeners;
            return base.ToString() + " (" + (listeners == null ? 0 : listeners.Count) + " listeners)";
        }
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
