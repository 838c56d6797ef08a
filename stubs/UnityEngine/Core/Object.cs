// Stand-in for the Unity engine: Object (null when destroyed, Instantiate, Destroy, Find), Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        string ownName = "";

        public virtual string name { get => ownName; set => ownName = value; }
        internal void NewId() => id = ++nextId;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = (T)Clone(original, parent, true);
            if (copy is GameObject || copy is Component)
            {
                Transform t = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
                t.SetPositionAndRotation(position, rotation);
            }
            Player.ActivateNew(copy is GameObject g2 ? g2 : copy is Component c ? c.gameObject : null);
            return copy;
        }

        static Object Clone(Object original, Transform parent, bool deferActivation = false)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                Object o = original is Material mat ? mat.Copy() : Cloner.Copy(original);
                o.name = original.name + "(Clone)";
                return o;
            }
            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            var m = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Cloner.CloneTree(root, m);
            copy.name = root.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            else copy.transform.SetPositionAndRotation(root.transform.position, root.transform.rotation);
            if (!deferActivation) Player.ActivateNew(copy);
            return (Object)m[original];
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Player.ScheduleDestroy(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Player.Live<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && !go.isAsset)
                {
                    if (value) Player.Enable(mb);
                    else Player.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, startQueued, live;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal void Message(string method, object arg = null) => Messages.Send(this, method, arg);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This stub throws on an inactive object, unlike Unity, which logs this message as an
            // error and returns null instead of throwing.
            if (!go.activeInHierarchy)
                throw new InvalidOperationException($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }
        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs in this stub, while Unity also calls Awake and OnEnable on a
        /// newly created ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        // A message with an argument (a collision) may also be written without its parameter, as in Unity.
        internal static MethodInfo Find(Type type, string method, bool withArg = false)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, method), out var m)) return m;
                for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= (withArg ? 1 : 0) && !x.IsGenericMethod);
                return cache[(type, method)] = m;
            }
        }

        internal static void Send(Component c, string method, object arg = null)
        {
            MethodInfo m = Find(c.GetType(), method, arg != null);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }
    }

    // Destroyed objects equal each other (Unity's rule), so the engine's own lists compare references.
    static class Lists
    {
        internal static int IndexOfRef<T>(this List<T> list, T item) where T : class => list.FindIndex(e => ReferenceEquals(e, item));
        internal static void RemoveRef<T>(this List<T> list, T item) where T : class
        {
            int i = list.IndexOfRef(item);
            if (i >= 0) list.RemoveAt(i);
        }
    }

    // Instantiate's copy: new GameObjects and Transforms, components copied member by member, references
    // into the original tree (also in arrays, lists, serializable objects and delegates) pointed at the copy.
    static class Cloner
    {
        internal static GameObject CloneTree(GameObject root, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CopyObject(root, map, pairs);
            foreach (var (from, to) in pairs) RemapFields(to, from.GetType(), map);
            return copy;
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src, Player.makingAssets > 0);
            map[src] = go;
            foreach (Component c in src.components)
            {
                var cc = (Component)Memberwise(c);
                cc.NewId();
                cc.go = go;
                if (cc is MonoBehaviour mb)
                {
                    mb.awoken = mb.started = mb.startQueued = mb.live = false;
                    mb.coroutines = new List<Coroutine>();
                }
                if (cc is Transform t)
                {
                    t.children = new List<Transform>();
                    t.parentT = null;
                    go.transformC = t;
                }
                go.components.Add(cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CopyObject(child.gameObject, map, pairs);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static void RemapFields(object target, Type type, Dictionary<object, object> map)
        {
            Type stop = target is MonoBehaviour ? typeof(MonoBehaviour) : target is Behaviour ? typeof(Behaviour) : target is Component ? typeof(Component) : typeof(Object);
            if (target is Transform) stop = typeof(Transform);
            foreach (FieldInfo f in Fields(type, stop))
            {
                if (f.FieldType.IsPrimitive || f.FieldType == typeof(string) || f.FieldType.IsEnum) continue;
                object v = f.GetValue(target);
                object nv = Remap(v, map);
                if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
            }
        }

        // Copies a non-GameObject asset (material, scriptable object) member by member.
        internal static Object Copy(Object original)
        {
            var o = (Object)Memberwise(original);
            o.NewId();
            return o;
        }

        static object Memberwise(object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        static bool SerializableClass(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                if ((t.Attributes & TypeAttributes.Serializable) != 0) return true;
            return false;
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            Type t = v.GetType();
            if (v is Object || t.IsPrimitive || v is string || t.IsEnum) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                bool changed = false;
                foreach (Delegate part in d.GetInvocationList())
                {
                    Delegate p = part;
                    if (part.Target != null && map.TryGetValue(part.Target, out var nt))
                    {
                        p = Delegate.CreateDelegate(part.GetType(), nt, part.Method);
                        changed = true;
                    }
                    result = Delegate.Combine(result, p);
                }
                return changed ? result : v;
            }
            if (v is Array a)
            {
                Type et = t.GetElementType();
                // Each clone gets its own array, as Unity's serializer gives it.
                if (et.IsPrimitive || et == typeof(string) || et.IsEnum) return map[v] = a.Clone();
                var na = Array.CreateInstance(et, a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                if (et.IsPrimitive || et == typeof(string) || et.IsEnum) return map[v] = Activator.CreateInstance(t, v);
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = nl;
                foreach (object e in src) nl.Add(Remap(e, map));
                return nl;
            }
            // Serializable classes of the game and the engine (events too) are copied per clone, as Unity's serializer does.
            if (t.IsClass && t.Assembly != typeof(object).Assembly && SerializableClass(t))
            {
                object copy = Memberwise(v);
                map[v] = copy;
                RemapFields(copy, t, map);
                return copy;
            }
            return v;
        }
    }
}
