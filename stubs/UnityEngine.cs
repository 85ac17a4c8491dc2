// Stand-in for the Unity engine: only the members that src/ calls, plus GetComponents and the
// bool test for a destroyed object so a caller can read results, and Engine.Frame, the host's
// frame step. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public string name { get; set; }

        /// <summary>
        /// False for null and for a destroyed object, as in the engine.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj._destroyed;
        }

        /// <summary>
        /// Destroys the object at once; an object is destroyed once only.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }

            obj._destroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get {
                return gameObject.transform;
            }
        }

        internal override void OnDestroyed()
        {
            gameObject.Components.Remove(this);
            Engine.Send(this, "OnDestroy");
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.Live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T[] GetComponents<T>()
        {
            return Components.OfType<T>().ToArray();
        }

        /// <summary>
        /// Takes the components and the children with it.
        /// </summary>
        internal override void OnDestroyed()
        {
            Engine.Live.Remove(this);
            Components.ToList().ForEach(Destroy);
            transform.Children.ToList().ForEach(child => Destroy(child.gameObject));
        }
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class Material
    {
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            _keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return _keywords.Contains(keyword);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Settable so a run can pose as a device.
        /// </summary>
        public static string deviceModel { get; set; } = "Stand-in PC";
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The host's part of the engine loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();

        /// <summary>
        /// Runs one engine frame: sets Time.deltaTime and sends Update to every live component.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (var component in Live.SelectMany(go => go.Components).ToList())
            {
                if (component)
                {
                    Send(component, "Update");
                }
            }
        }

        /// <summary>
        /// Calls the component's own message method, private ones of base classes too.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }
}
