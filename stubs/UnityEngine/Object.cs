// Stand-in for the Unity engine (UnityEngine.dll): objects, components, the transform hierarchy and
// the lifecycle Unity keeps. No rendering, no physics; Engine.cs runs the frames for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroying.Add(obj);
        }

        /// <summary>
        /// Clones the object's whole GameObject hierarchy into the scene. Public and
        /// [SerializeField] fields are copied; references into the cloned hierarchy point at the
        /// clones.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneObject(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            Engine.Roots.Add(clone);
            clone.inScene = true;
            clone.Refresh();
            return (T)map[original];
        }

        private static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false);
            copy.activeSelf = original.activeSelf;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(componentCopy);
                map[component] = componentCopy;
            }
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (var child in original.transform.children)
            {
                CloneObject(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).enabledFlag = behaviour.enabledFlag;
            }
            // The engine's own base classes keep their state to themselves.
            for (var type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField)) || type.Assembly == typeof(Object).Assembly;
                    if (serialized && !field.IsNotSerialized)
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out var clone) ? clone : obj;
            }
            if (value is IList list && (value is Array || value.GetType().IsGenericType))
            {
                var copy = value is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(value.GetType());
                for (int i = 0; i < list.Count; i++)
                {
                    var item = Remap(list[i], map);
                    if (value is Array) copy[i] = item; else copy.Add(item);
                }
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public readonly Transform transform;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, true)
        {
            Engine.Roots.Add(this);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            transform = new Transform();
            Attach(transform);
        }

        /// <summary>
        /// Active in the scene: itself and every parent active, and the root in the scene (not an
        /// asset).
        /// </summary>
        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.parentTransform;
                return activeSelf && !destroyed && (parent == null ? inScene : parent.gameObject.activeInHierarchy);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            Attach(component);
            Refresh();
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Engine.Behaviours.Add(behaviour);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Itself first, then its active descendants, depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (var child in transform.children.Where(t => t.gameObject.activeSelf))
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                Refresh();
            }
        }

        /// <summary>
        /// Calls the method of that name, private ones too, on each of the object's behaviours.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                Engine.Call(behaviour, methodName, value);
            }
        }

        // Brings every behaviour in the hierarchy to the state its activity asks for.
        internal void Refresh()
        {
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                behaviour.Refresh();
            }
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Refresh();
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized]
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awakened, started, enabledState;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                enabledFlag = value;
                Refresh();
            }
        }

        internal void Refresh()
        {
            bool active = !destroyed && gameObject.activeInHierarchy;
            if (active && !awakened)
            {
                awakened = true;
                Engine.Call(this, "Awake");
                active = !destroyed && gameObject.activeInHierarchy;
            }
            bool shouldBeEnabled = active && enabledFlag;
            if (shouldBeEnabled != enabledState)
            {
                enabledState = shouldBeEnabled;
                Engine.Call(this, shouldBeEnabled ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal Transform parentTransform;
        [NonSerialized]
        internal List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward = new Vector3(0, 0, 1);

        public Vector3 right { get { return Vector3.Cross(Vector3.up, forward).normalized; } }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Engine.Roots.Remove(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                Engine.Roots.Add(gameObject);
                gameObject.inScene = true;
            }
            gameObject.Refresh();
        }

        public void LookAt(Transform target)
        {
            forward = (target.position - position).normalized;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;

        public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
    }
}
