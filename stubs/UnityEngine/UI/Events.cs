// Stand-in for UnityEngine.Events (the Unity engine): UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Persistent (inspector-made) calls: target object, method name, and the call itself.
        internal List<(Object target, string method, Delegate call)> persistent = new();

        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method;
        // Host API (for stand-ins that build UI as the game's scenes would): adds a persistent call.
        public void AddPersistentListener(Object target, string methodName, Action call) => persistent.Add((target, methodName, call));
        public abstract void RemoveAllListeners();

        internal void InvokePersistent(object arg)
        {
            foreach (var p in persistent.ToArray())
            {
                if ((object)p.target != null && p.target.destroyed) continue;
                if (p.call is Action a) a(); else p.call?.DynamicInvoke(arg);
            }
        }

        // Instantiate copies persistent calls (re-pointed at the copy) but not runtime listeners, as Unity does.
        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var p in persistent)
            {
                var t = p.target != null && map.TryGetValue(p.target, out var nt) ? (Object)nt : p.target;
                var call = p.call;
                if (call?.Target != null && map.TryGetValue(call.Target, out var ct)) call = Delegate.CreateDelegate(call.GetType(), ct, call.Method);
                e.persistent.Add((t, p.method, call));
            }
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> calls = new();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();
        // Host API: a persistent call that receives the argument.
        public void AddPersistentListener(Object target, string methodName, Action<T0> call) => persistent.Add((target, methodName, call));
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
