// Stand-in for the Unity engine's native object world: object registry, component life cycle, messages, destroy queue, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class World
    {
        internal static GameObject creating;
        internal const int DontDestroyScene = -1;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go) { go.sceneHandle = SceneManager.activeHandle; objects.Add(go); }
        internal static IEnumerable<GameObject> Live() => objects.Where(Object.Alive).ToArray();

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(Declared).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
            return methods[key] = m;
        }

        static void Call(Object target, MethodInfo m, object[] args)
        {
            object r;
            try { r = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
            if (r is IEnumerator e2 && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, e2);
        }

        internal static bool Message(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            Call(target, m, null);
            return true;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var mb in go.comps.OfType<MonoBehaviour>().ToArray())
            {
                if (!Object.Alive(mb)) continue;
                var m1 = FindMethod(mb.GetType(), name, 1);
                if (m1 != null && (value == null ? !m1.GetParameters()[0].ParameterType.IsValueType : m1.GetParameters()[0].ParameterType.IsInstanceOfType(value))) { Call(mb, m1, new[] { value }); any = true; }
                else if (Message(mb, name)) any = true;
            }
            return any;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"AddComponent: {type} is not a component type");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.tr is RectTransform)) ReplaceTransform(go, new RectTransform());
                return go.tr;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            creating = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { creating = null; }
            c.Attach(go);
            go.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (go.blank) Resources.FillBlank(c);
            if (c is Behaviour b && go.activeInHierarchy) Wake(b);
            return c;
        }

        internal static void ReplaceTransform(GameObject go, Transform nt)
        {
            nt.Attach(go);
            var old = go.tr;
            nt.CopyFrom(old);
            nt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = nt;
            foreach (var ch in old.children) { ch.parentT = nt; nt.children.Add(ch); }
            old.children.Clear();
            go.comps[go.comps.IndexOf(old)] = nt;
            go.tr = nt;
            old.destroyed = true;
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
            if (b.enabledFlag && !b.live && Object.Alive(b) && b.gameObject.activeInHierarchy) SetLive(b, true);
        }

        internal static void SetLive(Behaviour b, bool on)
        {
            if (b.live == on) return;
            b.live = on;
            Message(b, on ? "OnEnable" : "OnDisable");
        }

        static IEnumerable<GameObject> SelfActive(GameObject go)
        {
            yield return go;
            foreach (var c in go.tr.children.ToArray())
                if (c.gameObject.self) foreach (var g in SelfActive(c.gameObject)) yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            foreach (var g in SelfActive(go).ToArray())
                foreach (var b in g.comps.OfType<Behaviour>().ToArray())
                {
                    if (!Object.Alive(b)) continue;
                    if (now) { if (g.activeInHierarchy) Wake(b); }
                    else
                    {
                        if (b.live) SetLive(b, false);
                        if (b is MonoBehaviour mb) Coroutines.Stop(mb, c => true);
                    }
                }
        }

        internal static void StartPending()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.awoken && Object.Alive(b) && b.isActiveAndEnabled) { b.started = true; any = true; Message(b, "Start"); }
                if (!any) break;
            }
        }

        static double fixedAccum;
        internal static void RunFixed()
        {
            fixedAccum += Time.deltaTime;
            float step = Time.fixedDeltaTime, dt = Time.dt;
            if (step <= 0) return;
            Time.dt = step;
            try
            {
                // Runs at most ten fixed steps per call and leaves any remaining time in
                // fixedAccum for later frames; Unity instead limits the catch-up through
                // Time.maximumDeltaTime.
                for (int n = 0; fixedAccum >= step && n < 10; n++)
                {
                    fixedAccum -= step;
                    foreach (var b in behaviours.ToArray())
                        if (Resolve(b).fixedFn != null && b.started && Object.Alive(b) && b.isActiveAndEnabled)
                            try { b.fixedFn(); } catch (Exception e) { Debug.LogException(e); }
                    Collider2D.Step();
                }
            }
            finally { Time.dt = dt; }
        }

        internal static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray()) if (Object.Alive(b) && b.isActiveAndEnabled) Message(b, message);
        }

        internal static void RunUpdate(bool late)
        {
            foreach (var b in behaviours.ToArray())
            {
                var f = late ? Resolve(b).lateFn : Resolve(b).updateFn;
                if (f == null || !b.started || !Object.Alive(b) || !b.isActiveAndEnabled) continue;
                try { f(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static MonoBehaviour Resolve(MonoBehaviour b)
        {
            if (b.fnResolved) return b;
            b.fnResolved = true;
            b.updateFn = Fn(b, "Update");
            b.lateFn = Fn(b, "LateUpdate");
            b.fixedFn = Fn(b, "FixedUpdate");
            return b;
        }

        static Action Fn(MonoBehaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name, 0);
            return m == null ? null : m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), b) : () => Call(b, m, null);
        }

        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t));

        internal static void ProcessDestroys()
        {
            foreach (var e in destroyQueue.ToArray())
                if (e.Value <= Time.time) { destroyQueue.Remove(e); if (Object.Alive(e.Key)) DestroyNow(e.Key); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = go.Subtree(true).ToList();
                foreach (var g in all) foreach (var b in g.comps.OfType<Behaviour>().ToArray()) if (b.live) SetLive(b, false);
                foreach (var g in all) foreach (var b in g.comps.OfType<Behaviour>().ToArray()) if (b.awoken && !b.destroyed) Message(b, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.comps) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                if (go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.live) SetLive(b, false);
                    if (b.awoken) Message(b, "OnDestroy");
                }
                Forget(c);
                c.gameObject?.comps.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject) { Message(obj, "OnDisable"); Message(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { Coroutines.Stop(mb, x => true); behaviours.Remove(mb); }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var g in Live())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps.ToArray()) if (type.IsInstanceOfType(c) && Object.Alive(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (!name.Contains("/")) return Live().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var g in Live())
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.tr;
                int i = parts.Length - 1;
                while (i > 0 && t.parentT != null && t.parentT.name == parts[i - 1]) { t = t.parentT; i--; }
                if (i == 0 && (!rooted || t.parentT == null)) return g;
            }
            return null;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var c = original.CloneAsset();
                c.name = original.name + "(Clone)";
                return c;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component oc && !(oc is Transform)) CopyFields(oc, kv.Value, map);
            root.name = src.name + "(Clone)";
            var rt = root.tr;
            if (parent != null) rt.Link(parent);
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else if (parent == null || worldStays) { rt.position = src.tr.position; rt.rotation = src.tr.rotation; }
            foreach (var g in root.Subtree(true).ToArray()) { g.isAsset = false; Register(g); }
            if (root.activeInHierarchy)
                foreach (var g in root.Subtree(false).ToArray())
                    foreach (var b in g.comps.OfType<Behaviour>().ToArray())
                        if (Object.Alive(b) && g.activeInHierarchy) Wake(b);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, true) { blank = src.blank, self = src.self, tag = src.tag, layer = src.layer, isStatic = src.isStatic, hideFlags = src.hideFlags };
            map[src] = g;
            if (src.tr is RectTransform) ReplaceTransform(g, new RectTransform());
            g.tr.CopyFrom(src.tr);
            map[src.tr] = g.tr;
            foreach (var c in src.comps.ToArray())
            {
                if (c is Transform || !Object.Alive(c)) continue;
                creating = g;
                Component n;
                try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
                finally { creating = null; }
                n.Attach(g);
                g.comps.Add(n);
                if (n is MonoBehaviour mb) behaviours.Add(mb);
                if (c is Behaviour cb) ((Behaviour)n).enabledFlag = cb.enabledFlag;
                map[c] = n;
            }
            foreach (var ch in src.tr.children.ToArray()) CloneTree(ch.gameObject, map).tr.Link(g.tr);
            return g;
        }

        static bool IsEngineType(Type t) { var n = t.Assembly.GetName().Name; return n == "UnityEngine" || n.StartsWith("UnityEngine."); }
        static readonly HashSet<Type> stopTypes = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && !stopTypes.Contains(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(Declared))
                    if (engine ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
                    {
                        var v = CloneValue(f.GetValue(src), map, depth, engine);
                        if (v != Skip) f.SetValue(dst, v);
                    }
            }
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);

        internal static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract && !typeof(UnityEventBase).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return IsEngineType(t) && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly object Skip = new object();
        static object CloneValue(object v, Dictionary<object, object> map, int depth, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case UnityEventBase _: return Activator.CreateInstance(v.GetType(), true);
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var x = CloneValue(a.GetValue(i), map, depth + 1, engine); na.SetValue(x == Skip ? null : x, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { var y = CloneValue(x, map, depth + 1, engine); nl.Add(y == Skip ? null : y); }
                return nl;
            }
            // Stops copying nested serializable objects once depth passes 7, which is shallower
            // than the ten levels Unity's serializer allows. A field declared by an engine type
            // then keeps the clone's own value through Skip, and any other field becomes null.
            if (depth > 7 || !t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace != null && t.Namespace.StartsWith("System")) return engine ? Skip : null;
            var n = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        internal static void Reset()
        {
            foreach (var g in objects.ToArray()) if (Object.Alive(g) && g.tr.parentT == null) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            Coroutines.running.Clear();
            fixedAccum = 0;
        }
    }
}
