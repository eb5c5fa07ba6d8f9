// Stand-in for Unity's UnityEvent and UnityAction types: listener lists the scripts and host use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events;

public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

public abstract class UnityEventBase
{
    internal List<Delegate> _listeners = new();

    // As Instantiate does for a persistent listener: one whose target is inside the copied hierarchy calls the copy.
    internal UnityEventBase Copy(Dictionary<Object, Object> map)
    {
        var e = (UnityEventBase)MemberwiseClone();
        e._listeners = _listeners.Select(d => d.Target is Object o && map.TryGetValue(o, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d).ToList();
        return e;
    }
}

public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> a in _listeners.ToList())
        {
            a(arg0);
        }
    }
}
