// Stand-in for the Unity engine: GameObject (components, active state, tags, layers, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformC;
        internal bool activeFlag = true, keep, isAsset;
        internal int sceneHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = Player.makingAssets > 0;
            Player.Add(this);
            Type tt = types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformC = (Transform)Activator.CreateInstance(tt, true);
            transformC.go = this;
            components.Add(transformC);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // The copy that Instantiate makes: no components yet.
        internal GameObject(GameObject src, bool asset)
        {
            name = src.name;
            tag = src.tag;
            layer = src.layer;
            activeFlag = src.activeFlag;
            isAsset = asset;
            Player.Add(this);
        }

        public Transform transform => transformC;
        public GameObject gameObject => this;
        /// <summary>
        /// This accepts any string, unlike Unity, which throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transformC?.parentT == null || transformC.parentT.go.activeInHierarchy);
        public Scene scene => new Scene(this);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            Player.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// DisallowMultipleComponent is not checked here, so a second copy is always added; Unity
        /// refuses the second copy and returns null.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform.
                Transform old = transformC;
                t.CopyFrom(old);
                components[components.IndexOfRef(old)] = t;
                transformC = t;
                old.destroyed = true;
                return t;
            }
            components.Add(c);
            Player.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, true, list);
            return list.ToArray();
        }
        // As in Unity, the object asked is searched even when inactive; below it, inactive objects are skipped.
        static void Collect<T>(GameObject g, bool inactive, bool start, List<T> list)
        {
            if (!inactive && !start && !g.activeSelf) return;
            list.AddRange(g.GetComponents<T>());
            foreach (Transform c in g.transform.children) Collect(c.go, inactive, false, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentT)
                if (t.go.activeInHierarchy && t.go.GetComponent(typeof(T)) is T c) return c;
            return default;
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject root in Player.Roots())
            {
                if (!root.activeInHierarchy) continue;
                if (path.Length > 1 || name.StartsWith("/"))
                {
                    if (root.name != path[0]) continue;
                    Transform t = path.Length == 1 ? root.transform : root.transform.Find(string.Join("/", path.Skip(1)));
                    if (t != null && t.go.activeInHierarchy) return t.go;
                }
                else
                {
                    GameObject g = FindIn(root, name);
                    if (g != null) return g;
                }
            }
            return null;
        }
        static GameObject FindIn(GameObject g, string name)
        {
            if (!g.activeInHierarchy) return null;
            if (g.name == name) return g;
            foreach (Transform c in g.transform.children)
            {
                GameObject r = FindIn(c.go, name);
                if (r != null) return r;
            }
            return null;
        }
        /// <summary>
        /// A tag that was never defined gives an empty array here, whereas Unity throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Player.Live<Transform>().Select(t => t.go).Where(g => g.tag == tag).ToArray();
    }
}
