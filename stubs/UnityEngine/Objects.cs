// Stand-in for Unity: the scene's objects, their hierarchy, components and lifetime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal virtual bool Alive => true;

        // A destroyed object compares equal to null and is false, as in Unity
        public static implicit operator bool(Object obj) => obj is not null && obj.Alive;

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        // Takes effect at the end of the frame
        public static void Destroy(GameObject obj)
        {
            Engine.Destroy(obj);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation,
            Transform parent = null)
        {
            // The copy keeps the original's name, where Unity appends (Clone), and the rotation
            // argument is ignored.
            GameObject copy = new GameObject(original, parent);
            copy.transform.position = position;
            return copy;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;
        internal bool Destroyed;

        public Transform transform { get; private set; }

        public bool activeSelf => _active;

        public bool activeInHierarchy =>
            _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal override bool Alive => !Destroyed;

        // A new object stands in the scene; a RectTransform among the types is its transform
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) < 0 ? new Transform() : new RectTransform();
            Attach(transform);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    Attach((Component)Activator.CreateInstance(type));
                }
            }
            transform.parent = null;
        }

        // A copy of original with its components, their field values and its children
        internal GameObject(GameObject original, Transform parent)
        {
            name = original.name;
            _active = original._active;
            foreach (Component component in original._components)
            {
                Attach(component.Copy());
            }
            transform = GetComponent<Transform>();
            transform.parent = parent;
            foreach (Transform child in original.transform)
            {
                new GameObject(child.gameObject, transform);
            }
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        // An active object of the scene
        public static GameObject Find(string name) => Engine.ActiveObjects().FirstOrDefault(obj => obj.name == name);

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool Alive => gameObject.Alive;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        /// <summary>
        /// A shallow copy: reference fields keep pointing at the original's objects, while Unity
        /// copies serialized lists and remaps references inside the copied hierarchy to the copies.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private List<Transform> _children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // Sums local positions up the chain and ignores parent scale, which Unity's world
            // position applies.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        // Moves the object under another parent, or to the scene's root when null; its local
        // position stays
        public Transform parent
        {
            get => _parent;
            // Unity's parent setter keeps the world position and changes the local one instead.
            set
            {
                Detach();
                _parent = value;
                (_parent == null ? Engine.Roots : _parent._children).Add(this);
            }
        }

        internal void Detach()
        {
            (_parent == null ? Engine.Roots : _parent._children).Remove(this);
        }

        // A direct child, active or not
        public Transform Find(string name) => _children.Find(child => child.gameObject.name == name);

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal override Component Copy()
        {
            Transform copy = (Transform)base.Copy();
            copy._parent = null;
            copy._children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(routine);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
