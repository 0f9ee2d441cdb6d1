// Stand-in for the Unity engine: GameObject (components, activation, tags, layers, scenes, messages).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject owns its component list, and its transform is always the first entry.
    /// activeInHierarchy walks the parent transforms. Component lookups skip destroyed components.
    /// The static finders search only Engine.ActiveGameObjects.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transform_;
        internal SceneData sceneData;
        // Set while the object's tree is being destroyed: Unity deactivates what it destroys before OnDisable.
        internal bool dying;
        bool active = true;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform_ = rect ? new RectTransform() : new Transform();
            transform_.gameObject_ = this;
            this.components.Add(transform_);
            sceneData = SceneManager.SceneForNewObject();
            sceneData.roots.Add(this);
            Engine.Register(this);
            Engine.Register(transform_);
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return transform_; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene { get { return new Scene(sceneData); } }
        /// <summary>
        /// Any number is kept in this stub, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public string tag
        {
            get { return tagName; }
            set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// Any string is compared as it stands in this stub, while Unity reports an error for a tag
        /// that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return tagName == tag; }

        // ---- activation ----

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || dying || sceneData.isAsset) return false;
                for (var t = transform_; t != null; t = t.parentTransform) if (!t.gameObject_.active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Engine.Refresh(this);
        }

        internal void SetActiveQuiet(bool value) { active = value; }

        internal void SetScene(SceneData data)
        {
            if (transform_.parentTransform == null)
            {
                sceneData.roots.Remove(this);
                data.roots.Add(this);
            }
            SetSceneTree(data);
        }

        internal void SetSceneTree(SceneData data)
        {
            sceneData = data;
            foreach (var c in transform_.children) c.gameObject_.SetSceneTree(data);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(transform_ is RectTransform)) transform_.ReplaceWith(new RectTransform());
                return transform_;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = AddComponentRaw(componentType);
            Engine.Refresh(c);
            return c;
        }

        // Adds without calling Awake/OnEnable (Instantiate calls them once every field is copied).
        internal Component AddComponentRaw(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Object.SetSerializationDefaults(c);
            c.gameObject_ = this;
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components) if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components) if (!c.destroyed && c is T) results.Add((T)(object)c);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var all = new List<Component>();
            Collect(type, includeInactive, all, true);
            return all.Count > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var all = new List<Component>();
            Collect(typeof(T), includeInactive, all, false);
            var result = new T[all.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)(object)all[i];
            return result;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var all = new List<Component>();
            Collect(type, includeInactive, all, false);
            return all.ToArray();
        }

        // As in Unity, the object the search starts from is always searched; below it, an inactive object (and what
        // it holds) is skipped unless includeInactive. Objects above the start are not looked at.
        void Collect(Type type, bool includeInactive, List<Component> into, bool firstOnly, bool start = true)
        {
            if (!includeInactive && !start && !activeSelf) return;
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) { into.Add(c); if (firstOnly) return; }
            foreach (var child in transform_.children)
            {
                child.gameObject_.Collect(type, includeInactive, into, firstOnly, false);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform_; t != null; t = t.parentTransform)
            {
                if (!t.gameObject_.activeInHierarchy) continue;
                var c = t.gameObject_.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform_; t != null; t = t.parentTransform)
                if (includeInactive || t.gameObject_.activeInHierarchy) list.AddRange(t.gameObject_.GetComponents<T>());
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is MonoBehaviour) received |= Engine.SendMessage(c, methodName, value, -1);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        /// <summary>
        /// The options argument is ignored in this stub and no error is ever logged, unlike Unity,
        /// which logs one when a required receiver is missing.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) Engine.SendMessage(mb, methodName, parameter, -1);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') >= 0)
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                var first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in Engine.ActiveGameObjects())
                {
                    if (go.transform_.parentTransform != null || go.name != first) continue;
                    var t = slash < 0 ? go.transform_ : go.transform_.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject_.activeInHierarchy) return t.gameObject_;
                }
                return null;
            }
            foreach (var go in Engine.ActiveGameObjects()) if (go.name == name) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.ActiveGameObjects()) if (go.tagName == tag) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.ActiveGameObjects()) if (go.tagName == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
