// Stand-in for Unity's object model (UnityEngine): Object with its null-on-destroy equality,
// GameObject with components, Component, Behaviour, MonoBehaviour and Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly HashSet<Object> Live = new HashSet<Object>();
        internal bool m_destroyed;
        private string m_name = "";

        public Object() { lock (Live) Live.Add(this); }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }


        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.m_destroyed;

        /// <summary>
        /// Equals is reference identity here, so a destroyed object does not equal null, whereas
        /// Unity's Equals counts it as null just as == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Destroyed at the end of the frame.
        public static void Destroy(Object obj) => PlayerLoop.DestroyLater(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is GameObject go) PlayerLoop.DestroyObject(go);
            else if (obj is Component c) PlayerLoop.DestroyComponent(c);
            else obj.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            lock (Live) Live.Remove(this);
        }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into a scene that is kept across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, false, (position, rotation));

        private static T Clone<T>(T original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? place) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Unity can instantiate any Object, such as a material or a ScriptableObject; this
            // stub throws for all but game objects and components.
            if (source == null) throw new ArgumentException("Only game objects and components can be instantiated here.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParentSilently(parent, worldPositionStays);
            if (place.HasValue)
            {
                copy.transform.position = place.Value.Item1;
                copy.transform.rotation = place.Value.Item2;
            }
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform && from.GetType() == typeof(Transform)))
                    CopyFields(from, (Component)pair.Value, map);
            copy.m_active = source.m_active;
            if (copy.activeInHierarchy) PlayerLoop.Activate(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                layer = source.layer, tag = source.tag, m_active = false
            };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.m_components)
                if (!(component is Transform))
                    map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.m_active = child.gameObject.m_active;
                childCopy.transform.SetParentSilently(copy.transform, false);
            }
            return copy;
        }

        // Engine types keep all their state; scripts keep their public and [SerializeField] fields.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour) ((Behaviour)to).m_behaviourEnabled = behaviour.m_behaviourEnabled;
            for (Type type = from.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(Transform); type = type.BaseType)
            {
                bool engine = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly) continue;
                    if (!engine && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (field.GetCustomAttribute<NonSerializedAttribute>() != null || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out Object copy):
                    return copy;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case System.Collections.IList list when value.GetType().IsGenericType:
                    var newList = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
                case object plain when plain.GetType().IsClass && plain.GetType().IsDefined(typeof(SerializableAttribute), false) && !(plain is string):
                    // serializable classes are copied with the object, as the engine's serializer does
                    object copyOfPlain = MemberwiseCloneMethod.Invoke(plain, null);
                    foreach (FieldInfo field in plain.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        field.SetValue(copyOfPlain, Remap(field.GetValue(plain), map));
                    return copyOfPlain;
                // Other values pass unchanged, so a field holding a class that is neither a Unity
                // Object nor [Serializable] is shared by original and clone; Unity does not copy
                // such a field, leaving the clone its own initial value.
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            PlayerLoop.Register(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (was != activeInHierarchy)
            {
                if (value) PlayerLoop.Activate(this);
                else PlayerLoop.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unlike Unity, this stub does not add the components a [RequireComponent] attribute
        /// names, nor refuse a duplicate under [DisallowMultipleComponent].
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) PlayerLoop.Awaken(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t && !c.m_destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>() => m_components.FindAll(c => c is T && !c.m_destroyed).ConvertAll(c => (T)(object)c).ToArray();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components)
                if (c is T t && !c.m_destroyed) found.Add(t);
            foreach (Transform child in go.transform.m_children) Collect(child.gameObject, found, includeInactive);
        }

        /// <summary>
        /// includeInactive is ignored and inactive parents are searched too, whereas Unity skips
        /// inactive game objects unless it is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a BoxCollider here; Unity gives a sphere a SphereCollider, a
            // capsule or cylinder a CapsuleCollider, and a plane or quad a MeshCollider.
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_behaviourEnabled = true;
        internal bool m_awoken, m_started, m_onEnabled;

        public bool enabled
        {
            get => m_behaviourEnabled;
            set
            {
                if (m_behaviourEnabled == value) return;
                m_behaviourEnabled = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_behaviourEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// This runs only the constructor; Unity's CreateInstance also calls the new instance's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
