// Stand-in for the engine's UnityEngine.GameObject: components, active state, tags, Find.
// Objects made by `new GameObject` and by Instantiate are in the scene; prefabs (Resources / bundles) are not.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_InScene, m_DontDestroy;
        internal string m_Tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false, true)
        {
            World.roots.Add(transform);
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool inScene)
        {
            base.name = name;
            m_InScene = inScene;
            World.allObjects.Add(this);
            CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                var p = transform.m_Parent;
                return m_ActiveSelf && (ReferenceEquals(p, null) || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (!m_InScene || was == activeInHierarchy) return;
            if (value) Lifecycle.Activate(this); else Lifecycle.Deactivate(this);
        }

        // ---- components ----
        internal Component CreateComponent(Type type)
        {
            Component.s_Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = this;
                if (c is Transform t && m_Components.Count > 0)
                {
                    // AddComponent<RectTransform> replaces the plain Transform and takes over its place
                    var old = (Transform)m_Components[0];
                    t.TakeOver(old);
                    old.m_Destroyed = true;
                    m_Components[0] = t;
                }
                else m_Components.Add(c);
                return c;
            }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { Component.s_Constructing = null; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || (componentType == typeof(RectTransform) && transform is RectTransform))
                return transform;
            var c = CreateComponent(componentType);
            if (m_InScene && activeInHierarchy && c is MonoBehaviour mb) Lifecycle.Awaken(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.IsDead) return c;
            return null;
        }
        public T[] GetComponents<T>() => Comps(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => Comps(type).ToArray();
        internal IEnumerable<Component> Comps(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.IsDead).ToList();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            // the object searched is always included; an inactive child is skipped with its children
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeSelf && go != this) return;
                list.AddRange(go.Comps(type));
                foreach (var ch in go.transform.m_Children) Walk(ch.gameObject);
            }
            Walk(this);
            return list;
        }
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            for (var t = transform; !ReferenceEquals(t, null); t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.Comps(type));
            return list;
        }

        // ---- finding (scene objects that are active in the hierarchy) ----
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in World.roots.ToList())
                {
                    if (r.name != parts[0] || !r.gameObject.activeInHierarchy) continue;
                    var t = parts.Length == 1 ? r : r.Find(parts[1]);
                    if (!ReferenceEquals(t, null) && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return World.SceneGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty result in this stub, whereas Unity throws for
        /// an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            World.SceneGameObjects().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();
    }
}
