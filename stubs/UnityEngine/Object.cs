// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, Resources, Scene): only what the plugin calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool valid;
        internal Scene(bool valid) { this.valid = valid; }
        public bool IsValid() { return valid; }
    }
}

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Alive(a) ? Alive(b) && ReferenceEquals(a, b) : !Alive(b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        /// <summary>
        /// Equals here is plain reference identity, so a destroyed object is not Equals to null,
        /// unlike Unity, whose Equals uses the same null-aware test as ==.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Copy(original, parent, null, Quaternion.identity);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Copy(original, null, position, rotation);
        }

        private static GameObject Copy(GameObject original, Transform parent, Vector3? position, Quaternion rotation)
        {
            GameObject copy = original.CopyTree(parent);
            copy.name = original.name + "(Clone)";
            if (position.HasValue) copy.transform.SetPositionAndRotation(position.Value, rotation);
            copy.Wake();
            return copy;
        }

        /// <summary>Keeps the object's root when the scene is unloaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // A child here marks its whole root as kept, unlike Unity, which acts only on a root
            // object or a component on one and gives a warning otherwise.
            go.transform.root.gameObject.kept = true;
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static void Destroy(Object obj)
        {
            // Destruction happens at once here, OnDestroy included, unlike Unity, which finishes a
            // Destroy after the current frame's update; a Transform is also removed here, where
            // Unity refuses to destroy one.
            if (!Alive(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.Remove(c);
            else obj.destroyed = true;
        }

        /// <summary>Components of T on active objects in the scene.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            // The sort mode is ignored here and results follow the order the objects were made in,
            // unlike Unity, which sorts by instance ID when given InstanceID.
            return GameObject.all.Where(g => g.Live).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of T: assets and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return GameObject.all.SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool asset;
        internal bool kept;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>Invalid for a loaded asset and everything under it.</summary>
        public Scene scene { get { return new Scene(!transform.root.gameObject.asset); } }
        internal bool Live { get { return activeInHierarchy && scene.IsValid(); } }

        /// <summary>Stand-in only: marks this root as a loaded asset (a prefab that is not in the scene).</summary>
        public GameObject MarkAsset() { asset = true; return this; }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        /// <summary>Awakes, once, each component that has come to be active in the scene.</summary>
        internal void Wake()
        {
            if (!Live) return;
            foreach (Component c in components.ToList()) c.AwakeOnce();
            foreach (Transform child in transform.children.ToList()) child.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (Live) c.AwakeOnce();
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        internal void Remove(Component c)
        {
            components.Remove(c);
            c.Destroyed();
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (Component c in components) c.Destroyed();
            destroyed = true;
            all.Remove(this);
            transform.SetParent(null);
        }

        /// <summary>Copies this object and its children, each component field by field.</summary>
        internal GameObject CopyTree(Transform parent)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (Component c in components)
            {
                if (c is Transform) continue;
                // Each field is copied as it stands, so a list field is shared with the original
                // and a reference to another object in the tree still points into the original,
                // unlike Unity, which copies serialized fields and points references inside the
                // hierarchy at the new copies.
                Component cc = (Component)c.ShallowCopy();
                cc.awoken = false;
                copy.Attach(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.CopyTree(copy.transform);
            return copy;
        }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return Enumerable.Empty<GameObject>();
            return transform.children.SelectMany(t => t.gameObject.Tree(includeInactive)).Prepend(this);
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return Tree(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null); }

        public T GetComponentInParent<T>()
        {
            // Ancestors are searched here whether active or not, unlike Unity, which without
            // includeInactive looks only at active objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

        internal void AwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            Engine.Send(this, "Awake");
        }

        internal void Destroyed()
        {
            if (awoken) Engine.Send(this, "OnDestroy");
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position and rotation, each world value made from the parent's. No scale.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public int childCount { get { return children.Count; } }
        public Transform root { get { return parent == null ? this : parent.root; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(p, r);
        }

        public bool IsChildOf(Transform t)
        {
            for (Transform p = this; p != null; p = p.parent) if (p == t) return true;
            return false;
        }
    }
}
