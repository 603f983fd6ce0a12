// Stand-in for the Unity engine: the player loop behind the API — object registry, lifecycle messages found by reflection,
// coroutines, Invoke, deferred Destroy, Instantiate's hierarchy copy, scene and prefab building with auto-fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050   // IsNotSerialized / TypeAttributes.Serializable: the [NonSerialized]/[Serializable] flags Unity reads

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Engine.Wait kind;
        internal int frame;             // frame of the yield (EndOfFrame: the frame whose end it waits for)
        internal float at;              // WaitForSeconds: scaled time to resume at
        internal AsyncOperation op;
        internal List<Coroutine> waiters;
        internal Coroutine() { }
        internal void Stop() { done = true; stack.Clear(); }
    }

    internal static class Engine
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Other, Async }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> delayedDestroy = new List<(Object, float)>();
        static List<Component> pending;     // components made while a builder or Instantiate runs: messages wait

        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static Func<Type, bool> isPluginType = t => t.Assembly == typeof(Object).Assembly;
        internal static string activeScene = "";
        static string requestedScene;
        static AsyncOperation requestedOp;
        internal static bool quitRequested;
        internal static int frame;
        static bool inEndOfFrame = true;

        // ---------------------------------------------------------------- components and activity

        internal static Component AddComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (pending != null) { pending.Add(c); if (c is MonoBehaviour m) m.m_pending = true; }
            else Activate(c);
            return c;
        }

        // Awake once the GameObject is active, then OnEnable if enabled.
        static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_pending || !mb.Alive || !mb.m_go.activeInHierarchy) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.m_onEnabled && mb.Alive && mb.m_go.activeInHierarchy) { mb.m_onEnabled = true; Call(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.Stop();
            if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void ActivityChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            foreach (Component c in Hierarchy(go))
                if (now) Activate(c); else if (c is MonoBehaviour mb) Deactivate(mb, true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_pending) return;
            if (mb.enabled) Activate(mb); else Deactivate(mb, false);
        }

        static List<Component> Hierarchy(GameObject go, List<Component> list = null)
        {
            list ??= new List<Component>();
            list.AddRange(go.components);
            foreach (Transform ch in go.m_transform.children.ToArray()) Hierarchy(ch.gameObject, list);
            return list;
        }

        // Ends deferral: Awake/OnEnable for the components made, in hierarchy order (or hands them to an outer builder).
        static void Flush(List<Component> made, List<Component> outer, bool sort)
        {
            if (outer != null) { outer.AddRange(made); return; }
            foreach (Component c in made) if (c is MonoBehaviour mb) mb.m_pending = false;
            if (sort)
            {
                var set = new HashSet<Component>(made);
                made = new List<Component>();
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.m_parent == null) foreach (Component c in Hierarchy(go)) if (set.Contains(c)) made.Add(c);
            }
            foreach (Component c in made) Activate(c);
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.components) if (c.Alive && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in objects)
                if (go.activeInHierarchy) foreach (Component c in go.components) if (c is Collider2D col && col.Alive && col.enabled) list.Add(col);
            return list;
        }

        // ---------------------------------------------------------------- messages

        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        // The most derived method of that name (private or inherited) taking argc parameters (-1: none or one).
        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methodCache.TryGetValue((type, name, argc), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = mi.GetParameters().Length;
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && (argc < 0 ? n <= 1 : n == argc)) { found = mi; break; }
                }
            return methodCache[(type, name, argc)] = found;
        }

        static void Call(MonoBehaviour mb, string name) => Run(mb, FindMethod(mb.GetType(), name, 0), null);

        // Calls a message; an exception is logged and the player goes on, as in Unity.
        static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try
            {
                // Any message that returns an IEnumerator is started as a coroutine in this stub,
                // Awake and Update included, unlike Unity, which lets only some messages, such as
                // Start, be coroutines.
                if (m.Invoke(mb, args) is IEnumerator e && mb.Alive && mb.m_go.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { LogException(ex.InnerException); }
        }

        static void LogException(Exception ex) => Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue)
        {
            // A GameObject with no matching method gets nothing and no error in this stub, unlike
            // Unity's default SendMessage, which logs an error when no receiver is found.
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.Alive)
                {
                    MethodInfo m = FindMethod(mb.GetType(), name, -1);
                    if (m != null) Run(mb, m, m.GetParameters().Length == 1 ? new[] { hasValue ? value : null } : null);
                }
        }

        // Sends a message with one argument to every active, enabled MonoBehaviour.
        internal static void Broadcast(string name, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.Alive && mb.m_onEnabled) Run(mb, FindMethod(mb.GetType(), name, 1), new[] { arg });
        }

        static void Phase(string name, bool start = false)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.Alive || mb.m_pending || !mb.m_onEnabled || mb.m_started != !start) continue;
                if (start) mb.m_started = true;
                Call(mb, name);
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay) => invokes.Add((mb, name, Time.time + delay));

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.m_go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine up to its next wait.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { LogException(ex); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                co.frame = frame;
                switch (top.Current)
                {
                    case WaitForSeconds w: co.kind = Wait.Seconds; co.at = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: co.kind = Wait.EndOfFrame; co.frame = inEndOfFrame ? frame + 1 : frame; return;
                    case Coroutine other:
                        if (other.done) continue;
                        co.kind = Wait.Other; (other.waiters ??= new List<Coroutine>()).Add(co); return;
                    case AsyncOperation op: co.kind = Wait.Async; co.op = op; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;     // also CustomYieldInstruction and WWW
                    default: co.kind = Wait.Frame; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.Stop();
            if (co.waiters != null) foreach (Coroutine w in co.waiters) if (!w.done) Advance(w);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                bool go = endOfFrame ? co.kind == Wait.EndOfFrame && frame >= co.frame
                    : co.kind == Wait.Frame ? frame > co.frame
                    : co.kind == Wait.Seconds ? frame > co.frame && Time.time + 1E-04f >= co.at
                    : co.kind == Wait.Async && co.op.isDone;
                if (go) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---------------------------------------------------------------- destroy

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0f) delayedDestroy.Add((obj, Time.time + t));
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Deactivate(mb, true); if (mb.m_awoken) Call(mb, "OnDestroy"); }
                c.m_go.components.Remove(c);
                c.m_destroyed = true;
            }
            else obj.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<Component> all = Hierarchy(go);
            foreach (Component c in all) if (c is MonoBehaviour mb) Deactivate(mb, true);
            foreach (Component c in all) if (c is MonoBehaviour mb && mb.m_awoken && mb.Alive) Call(mb, "OnDestroy");
            go.transform.m_parent?.children.Remove(go.transform);
            foreach (Component c in all) { c.m_destroyed = true; c.m_go.m_destroyed = true; }
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.m_destroyed);
            behaviours.RemoveAll(b => b.m_destroyed);
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Instantiate(Object original, Transform parent, bool withParent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> outer = pending, made = pending = new List<Component>();
            try
            {
                GameObject clone = CloneTree(src, map, null);
                clone.m_name = src.m_name + "(Clone)";
                if (withParent) clone.transform.SetParent(parent, false);
                else { clone.transform.localPosition = src.transform.position; clone.transform.localRotation = src.transform.rotation; }
                foreach (KeyValuePair<Object, Object> kv in map)
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            }
            finally { pending = outer; }
            Flush(made, outer, false);
            return map[original];
        }

        // New GameObjects and new component instances (field initializers run); fields are copied afterwards.
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var go = new GameObject(src.m_name) { m_activeSelf = src.m_activeSelf };
            Transform t = go.transform, st = src.transform;
            if (parent != null) t.SetParent(parent, false);
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[src] = go; map[st] = t;
            foreach (Component c in src.components.ToArray()) if (!(c is Transform) && c.Alive) map[c] = AddComponent(go, c.GetType());
            foreach (Transform ch in st.children.ToArray()) CloneTree(ch.gameObject, map, t);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Unity's serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type;
        // private ones of base classes included.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
                && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        // References into the copied hierarchy go to the clones; lists/arrays and [Serializable] classes are copied deeply.
        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object e in l) r.Add(CloneValue(e, map));
                return r;
            }
            object copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map);
            return copy;
        }

        // ---------------------------------------------------------------- scenes and prefabs

        // Runs a builder with messages deferred, then auto-fills the components it made.
        static List<Component> Build(Action build)
        {
            List<Component> outer = pending, made = pending = new List<Component>();
            try { build(); AutoFill(made.ToArray()); }
            finally { pending = outer; }
            return made;
        }

        // Null engine/plugin reference fields get a blank child of that type; null arrays/lists of them become empty.
        static void AutoFill(Component[] made)
        {
            foreach (Component c in made)
            {
                if (c is Transform || !c.Alive) continue;
                foreach (FieldInfo f in SerializedFields(c.GetType()))
                {
                    if (f.IsDefined(typeof(HideInInspector), false)) continue;     // not settable in a scene
                    Type ft = f.FieldType;
                    bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                    if (ft.IsArray || list)
                    {
                        Type et = list ? ft.GetGenericArguments()[0] : ft.GetElementType();
                        if (f.GetValue(c) == null && Fillable(et)) f.SetValue(c, list ? Activator.CreateInstance(ft) : Array.CreateInstance(et, 0));
                    }
                    else if (Fillable(ft) && f.GetValue(c) == null)
                    {
                        // Unity leaves an unassigned object reference null and never makes an
                        // object for it; here the field instead gets a new child GameObject named
                        // after the field, and for a component type a fresh component of that type
                        // on it.
                        var child = new GameObject(f.Name);
                        child.transform.SetParent(c.transform, false);
                        f.SetValue(c, ft == typeof(GameObject) ? child : ft == typeof(Transform) ? (object)child.transform : AddComponent(child, ft));
                    }
                }
            }
        }

        static bool Fillable(Type t) => t == typeof(GameObject) || t == typeof(Transform)
            || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && isPluginType(t));

        internal static GameObject LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject template) && template != null) return template;
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build)) return null;
            Build(() => template = build());
            template.m_isAsset = true;          // never active, never gets messages; Instantiate copies it
            return prefabs[path] = template;
        }

        internal static AsyncOperation RequestScene(string name)
        {
            if (requestedScene != name) { requestedScene = name; requestedOp = new AsyncOperation(); }
            return requestedOp;
        }

        internal static void LoadSceneNow(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.Alive && go.transform.m_parent == null && !go.m_dontDestroy && !go.m_isAsset) DestroyGameObject(go);
            Compact();
            activeScene = name;
            List<Component> outer = pending;
            Flush(Build(build), outer, true);
        }

        // ---------------------------------------------------------------- frame

        internal static void Step(float frameTime)
        {
            frame++;
            inEndOfFrame = false;
            Phase("Start", true);
            // FixedUpdate and the physics step run exactly once per frame here, whatever the frame
            // time, unlike Unity, which runs them zero or more times per frame on a fixed
            // timestep.
            Phase("FixedUpdate");
            Physics2D.Simulate();
            Phase("Update");
            ResumeCoroutines(false);
            foreach (var inv in invokes.ToArray())
                if (Time.time + 1E-04f >= inv.at)
                {
                    invokes.Remove(inv);
                    // An Invoke of a method the behaviour lacks does nothing here, since
                    // FindMethod gives null and Run returns, unlike Unity, which logs an error
                    // that the method couldn't be called.
                    if (inv.mb.Alive) Run(inv.mb, FindMethod(inv.mb.GetType(), inv.name, 0), null);
                }
            Phase("LateUpdate");
            GUI.labels.Clear();
            // OnGUI is called once per frame in this stub, unlike Unity, which calls it once per
            // GUI event and so usually several times per frame.
            Phase("OnGUI");
            inEndOfFrame = true;
            ResumeCoroutines(true);
            foreach (var d in delayedDestroy.ToArray())
                if (Time.time + 1E-04f >= d.at) { delayedDestroy.Remove(d); Destroy(d.obj, 0f); }
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            invokes.RemoveAll(i => !i.mb.Alive);
            Compact();
            if (requestedScene != null)
            {
                string name = requestedScene; AsyncOperation op = requestedOp;
                requestedScene = null; requestedOp = null;
                LoadSceneNow(name);
                op.m_done = true;
            }
            Time.s_unscaledDelta = frameTime;
            Time.s_delta = frameTime * Time.s_scale;
            Time.s_time += Time.s_delta;
            Time.s_unscaledTime += frameTime;
        }

        // Forgets everything (no messages are sent).
        internal static void Reset()
        {
            foreach (GameObject go in objects) { go.m_destroyed = true; foreach (Component c in go.components) c.m_destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); delayedDestroy.Clear();
            scenes.Clear(); prefabBuilders.Clear(); prefabs.Clear(); Resources.s_cache.Clear();
            pending = null; activeScene = ""; requestedScene = null; requestedOp = null; quitRequested = false;
            frame = 0; inEndOfFrame = true;
            Physics2D.Reset();
        }
    }
}
