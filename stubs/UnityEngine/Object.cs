// Stand-in for the Unity engine's object model: Object with Unity's null rule, GameObject,
// Component, Behaviour, MonoBehaviour and Transform, with Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        internal bool m_destroyed;
        private string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        // A destroyed object equals null and is false as a bool.
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.m_destroyed;
        public static bool operator ==(Object a, Object b) => a is null ? !b : b is null ? !a : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// Copies a GameObject with its children and components, as the engine copies serialized
        /// fields: the copy gets its own arrays and lists, and its own copies of the plain objects
        /// in them; references into the copied hierarchy, at any depth, point to the copies, and
        /// engine objects outside it (materials, prefabs) stay shared.
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// The copy wakes only when it is active in its new parent's hierarchy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null);

        /// The copy is placed before it wakes, as the game places a built piece.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, position);

        /// <summary>
        /// The rotation given to the public overload with a position never reaches this method, so
        /// the copy keeps the source's local rotation; Unity gives the copy that rotation.
        /// </summary>
        private static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, parent, map);
            copy.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
            }
            foreach (Object obj in map.Values.ToList())
            {
                CopyFields(obj, map);
            }
            if (copy.activeInHierarchy)
            {
                copy.Wake();
            }
            return (T)map[original];
        }

        private static void CopyFields(object obj, Dictionary<Object, Object> map)
        {
            for (Type type = obj.GetType(); type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(obj, CopyValue(field.GetValue(obj), map, false));
                }
            }
        }

        /// A field's value or an element's in the copy; a plain object is copied only as an
        /// element of an array or list.
        private static object CopyValue(object value, Dictionary<Object, Object> map, bool element)
        {
            switch (value)
            {
                case Object target:
                    return map.TryGetValue(target, out Object mapped) ? mapped : target;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map, true), i);
                    }
                    return arrayCopy;
                case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map, true));
                    }
                    return listCopy;
                case object plain when element && plain.GetType().IsClass && plain.GetType().Assembly != typeof(object).Assembly:
                    object copy = s_memberwiseClone.Invoke(plain, null);
                    CopyFields(copy, map);
                    return copy;
                default:
                    return value;
            }
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.SetParent(parent, false);
            foreach (Component component in source.m_components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.m_gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.Reset();
                }
                copy.m_components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.m_children)
            {
                Copy(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        /// Destroys the object at the end of the current frame.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                s_pendingDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                // Every behaviour hears OnDestroy while the others still live, as in the engine.
                foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.m_awoken))
                {
                    behaviour.m_awoken = false;
                    MonoBehaviour.Call(behaviour, "OnDestroy");
                }
                foreach (Transform child in go.transform.m_children.ToList())
                {
                    DestroyImmediate(child.gameObject);
                }
                foreach (Component component in go.m_components.ToList())
                {
                    DestroyImmediate(component);
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component component)
            {
                // A Transform passed in on its own is removed and marked destroyed here like any
                // other component, while Unity refuses to destroy a Transform apart from its
                // GameObject and logs an error.
                if (component is MonoBehaviour behaviour && behaviour.m_awoken)
                {
                    MonoBehaviour.Call(behaviour, "OnDestroy");
                }
                component.m_gameObject.m_components.Remove(component);
            }
            obj.m_destroyed = true;
        }

        internal static void DestroyPending()
        {
            foreach (Object obj in s_pendingDestroy.ToList())
            {
                DestroyImmediate(obj);
            }
            s_pendingDestroy.Clear();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        /// <summary>
        /// A GameObject made without a name gets the empty string here, while Unity names it New
        /// Game Object.
        /// </summary>
        public GameObject(string name = "")
        {
            this.name = name;
            transform = new Transform { m_gameObject = this };
            m_components.Add(transform);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// Activating an object wakes the behaviours below it that have not woken yet.
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy)
            {
                Wake();
            }
        }

        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Awaken();
            }
            foreach (Transform child in transform.m_children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Wake();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Awaken();
            }
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(includeInactive, found);
            return found.ToArray();
        }

        private void Collect<T>(bool includeInactive, List<T> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.Collect(includeInactive, found);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    /// Awake runs when the behaviour is first active in the hierarchy, Start before its first
    /// Update, and OnDestroy when a woken behaviour is destroyed; Frames.Run drives the rest.
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
        internal bool m_awoken;
        internal bool m_started;
        internal List<Invocation> m_invocations = new List<Invocation>();

        internal sealed class Invocation
        {
            public string Method;
            public float Next;
            public float Rate;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invocations.Add(new Invocation { Method = methodName, Next = Time.time + time, Rate = repeatRate });
        }

        internal void Reset()
        {
            m_awoken = false;
            m_started = false;
            m_invocations = new List<Invocation>();
        }

        internal void Awaken()
        {
            if (m_awoken)
            {
                return;
            }
            m_awoken = true;
            s_live.Add(this);
            // Only Awake is sent on waking; this stub never sends OnEnable or OnDisable, which
            // Unity sends when a behaviour or its object is enabled, activated or deactivated.
            Call(this, "Awake");
        }

        /// Calls a message method such as Awake the way the engine does: by name, on the most
        /// derived class that declares it, logging what it throws.
        internal static void Call(MonoBehaviour target, string method)
        {
            for (Type type = target.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        /// Kept, but the stand-in's positions ignore rotation.
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        /// <summary>
        /// Moving an object under an active parent does not wake its behaviours here, while Unity
        /// runs Awake on behaviours whose object becomes active in the hierarchy for the first time
        /// this way.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// Finds a child by name, or a descendant by a path of names separated by '/'.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parent == null ? point : parent.InverseTransformPoint(point);
            Vector3 offset = local - localPosition;
            return new Vector3(offset.x / localScale.x, offset.y / localScale.y, offset.z / localScale.z);
        }
    }
}
