// Stand-in for UnityEngine.Events: UnityEvent with listeners, invoked in the order they were added.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) => listeners.Add(d);
        protected void Remove(Delegate d) => listeners.Remove(d);

        /// <summary>A call wired in the scene that ignores the event's arguments, as the Unity editor allows.</summary>
        public void AddVoidPersistentListener(UnityAction call) => listeners.Add(call);

        /// <summary>
        /// Listeners run in the order they were added, so persistent listeners are mixed in among
        /// runtime ones. Unity runs all persistent calls before any runtime call.
        /// </summary>
        protected void InvokeAll(params object[] args)
        {
            foreach (var d in listeners.ToArray())
                if (d is UnityAction action) action();
                else
                {
                    try { d.DynamicInvoke(args); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }
}
