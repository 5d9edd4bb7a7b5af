// Stand-in for UnityEngine.GameObject, Component and Behaviour: a real object graph of components, activation, tags,
// Find and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandIn;

// The UI stand-in fills its own components of blank placeholders.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UnityEngine.UI")]

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true;
        internal bool isAsset;
        // A blank placeholder for a prefab that isn't here (and its copies): it holds whatever component the code asks of it.
        internal bool blank;
        internal int sceneHandle;
        /// <summary>
        /// Any string is taken as a tag here, while Unity rejects a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            World.creating = this;
            tr = new Transform();
            World.creating = null;
            comps.Add(tr);
            if (!asset) World.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => tr;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && !isAsset && !destroyed && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            World.ActiveChanged(this, was);
        }
        public bool CompareTag(string t) => tag == t;

        public Component AddComponent(Type type) => World.AddComponent(this, type);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        IEnumerable<Component> Of(Type type) => comps.Where(c => type.IsInstanceOfType(c) && Alive(c));
        /// <summary>
        /// Unity returns null when the object has no such component, even for a blank object.
        /// </summary>
        public Component GetComponent(Type type) =>
            Of(type).FirstOrDefault() ?? (blank && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Of(typeof(T)).Cast<T>().ToArray();

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in tr.children.ToArray())
                foreach (var g in c.gameObject.Subtree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        // The object it is called on is searched even when inactive.
        public T GetComponentInChildren<T>(bool includeInactive) => new[] { this }.Concat(tr.children.SelectMany(c => c.gameObject.Subtree(includeInactive))).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentT)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            if (activeInHierarchy && !World.Send(this, methodName, value)) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name) => World.FindGameObject(name);
        /// <summary>
        /// A tag that is not defined gives null here, while Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => World.Live().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
    }

    public class Component : Object
    {
        GameObject go;
        public Component() { go = World.creating; }
        internal void Attach(GameObject g) => go = g;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string NameGet() => go != null ? go.name : base.NameGet();
        internal override void NameSet(string v) { if (go != null) go.name = v; else base.NameSet(v); }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, started, live;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken) World.SetLive(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;
    }
}
