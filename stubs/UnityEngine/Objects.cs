// Stand-in for the Unity engine (UnityEngine), not Unity itself: objects, components and the transform hierarchy.
// Host (Host.cs) runs their messages and coroutines frame by frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// False when the object is null or destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => Host.copy(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.copy(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Host.copy(original, null, false);
            var root = Host.gameObjectOf(copy).transform;
            root.position = position;
            root.rotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj) => Host.destroy(obj);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Host.objects.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Sets the object active; it and its children wake when that makes them active in the hierarchy.
        /// Deactivating ends the coroutines of its behaviours and its children's.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
            {
                Host.wake(this);
            }
            else
            {
                Host.tree(this, false).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList().ForEach(Host.stop);
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)add(new T());

        internal Component add(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                components.Remove(transform);
                components.Insert(0, t);
                transform = t;
                return t;
            }
            components.Add(c);
            Host.wake(this);
            return c;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// The components of this object and of its descendants, leaving out inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Host.tree(gameObject, true).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.start(this, routine);

        public void StopAllCoroutines() => Host.stop(this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal long frame;
        internal double wakeAt;
        internal bool stopped;
    }

    /// <summary>
    /// Place, turn and scale, each relative to the parent; the world values come from the parent chain.
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// Setting the parent, null included, keeps the world place, turn and scale.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
                localScale = value == null ? s : new Vector3(s.x / value.lossyScale.x, s.y / value.lossyScale.y, s.z / value.lossyScale.z);
            }
        }

        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (world - position), s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        // About z, a turn in either space is the same turn.
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
            }
            else
            {
                rotation = Quaternion.Euler(xAngle, yAngle, zAngle) * rotation;
            }
        }
    }

    public class RectTransform : Transform
    {
    }
}
