// Stand-in for NGUI's EventDelegate: a callback, or a target MonoBehaviour and a method name called by
// reflection with its parameters (each one an object, or a field/property of it read when executed).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [System.Serializable]
    public class Parameter
    {
        public Object obj;
        public string field;

        internal object Value()
        {
            if (string.IsNullOrEmpty(field)) return obj;
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo fi = obj.GetType().GetField(field, F);
            return fi != null ? fi.GetValue(obj) : obj.GetType().GetProperty(field, F).GetValue(obj);
        }
    }

    // Serialized, so Instantiate copies them and points the target at the clone.
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    [System.NonSerialized] Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
        // A method of a MonoBehaviour is also kept by name, so a copy made by Instantiate calls its clone.
        if (call.Target is MonoBehaviour mb) { mTarget = mb; mMethodName = call.Method.Name; }
    }

    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    MethodInfo Method => mTarget == null || mMethodName == null ? null : mTarget.GetType()
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.Name == mMethodName);

    // One per parameter of the target method.
    public Parameter[] parameters =>
        mParameters ??= (Method?.GetParameters() ?? new ParameterInfo[0]).Select(_ => new Parameter()).ToArray();

    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        MethodInfo m = Method;
        if (m == null) return false;
        m.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, parameters.Select(p => p.Value()).ToArray(), null);
        return true;
    }

    public override bool Equals(object o) => o is EventDelegate d && (ReferenceEquals(this, d) ||
        (mCallback != null ? mCallback.Equals(d.mCallback) : mMethodName != null && (object)mTarget == d.mTarget && mMethodName == d.mMethodName));

    public override int GetHashCode() => mMethodName?.GetHashCode() ?? 0;

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (!list.Contains(ev)) list.Add(ev);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        var ev = new EventDelegate(callback);
        int i = list.IndexOf(ev);
        if (i >= 0) return list[i];
        list.Add(ev);
        return ev;
    }

    public static void Execute(List<EventDelegate> list)
    {
        for (int i = 0; i < list.Count; i++) list[i].Execute();
    }
}
