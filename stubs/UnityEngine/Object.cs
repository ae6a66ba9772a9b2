// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject): a plain managed version that keeps Unity's rules for
// lifecycle messages, activation, destruction and cloning, driven by Engine (the host's frame loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName = "";
        static int nextId;
        [NonSerialized] private int id = ++nextId;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.toDestroy.Add(obj);
        }

        /// <summary>Keeps the object's root when a scene is loaded in Single mode.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.sceneHandle = -1;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.components.OfType<T>().Where(c => !c.destroyed && (c as Component).gameObject.activeInHierarchy).ToArray();

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component c) return Cloner.Clone(c.gameObject, null, true).GetComponent(c.GetType()) as T;
            if (original is GameObject g) return Cloner.Clone(g, null, true) as T;
            // Copies fields shallowly and keeps the name in this stub, while Unity copies a
            // ScriptableObject through serialization and appends (Clone) to its name.
            var copy = (T)original.MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject g = original as GameObject ?? (original as Component).gameObject;
            var clone = Cloner.Clone(g, parent, false);
            return original is Component ? clone.GetComponent(original.GetType()) as T : clone as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject g = original as GameObject ?? (original as Component).gameObject;
            var clone = Cloner.Clone(g, null, false, position, rotation);
            return original is Component ? clone.GetComponent(original.GetType()) as T : clone as T;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.InitFields(o, 0);
            return o;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool selfActive = true;
        [NonSerialized] internal int sceneHandle;
        public string tag = "Untagged";

        public Transform transform { get; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            sceneHandle = Engine.currentScene;
            Engine.objects.Add(this);
            transform = (Transform)AddComponent(typeof(Transform));
            foreach (var t in types) AddComponent(t);
        }

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (transform?.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == selfActive) return;
            bool before = activeInHierarchy;
            selfActive = value;
            if (before != activeInHierarchy) Engine.HierarchyActivationChanged(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.attached = this;
            components.Add(c);
            Engine.components.Add(c);
            Serialization.InitFields(c, 0);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// A tag that matches nothing gives null here, even one never defined, while Unity throws a
        /// UnityException for a tag not defined in its Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.FirstOrDefault(g => !g.destroyed && g.tag == tag && g.activeInHierarchy);

        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var b in GetComponents<MonoBehaviour>())
                Engine.Call(b, methodName, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject attached;
        public GameObject gameObject => attached;
        public Transform transform => attached.transform;
        public override string name { get => attached.name; set => attached.name = value; }

        public T GetComponent<T>() => attached.GetComponent<T>();
        public T[] GetComponents<T>() => attached.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => attached.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => attached.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => attached.GetComponentInParent<T>();
        /// <summary>
        /// Only compares strings here, while Unity also logs an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => attached.tag == t;
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledFlag = true;
        [NonSerialized] internal bool awoken, enabledCalled, started;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (!gameObject.activeInHierarchy || Engine.building > 0) return;
                if (value) Engine.Activate(this); else Engine.Deactivate(this);
            }
        }

        public bool isActiveAndEnabled => enabledCalled;
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal MonoBehaviour owner;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Starts the coroutine even when the GameObject is inactive, while Unity logs an error and
        /// does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
    }
}
