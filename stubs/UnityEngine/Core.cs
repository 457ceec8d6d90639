// Stand-in for Unity's UnityEngine objects, player loop and input: a plain replacement so the scripts build and run without Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// As in Unity, an object destroyed with its scene equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Marks the object destroyed, so that it equals null from then on.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            PlayerLoop.Objects.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            PlayerLoop.components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The object itself is always searched; its children only while active in the hierarchy.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            foreach(Transform child in transform)
            {
                if(found == null && child.gameObject.activeInHierarchy)
                    found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Transform parent { get; private set; }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// A direct child by name, active or not.
        /// </summary>
        public Transform Find(string n)
        {
            return children.FirstOrDefault(c => c.gameObject.name == n);
        }

        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first camera of the scene on an active object.
        /// </summary>
        public static Camera main
        {
            get { return PlayerLoop.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
    }

    /// <summary>
    /// Stand-in only: the scene's objects and components in creation order, and the frames that
    /// the engine runs on them.
    /// </summary>
    public static class PlayerLoop
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Destroys the scene's objects and starts an empty scene.
        /// </summary>
        public static void NewScene()
        {
            foreach(GameObject o in Objects)
                o.destroyed = o.transform.destroyed = true;
            foreach(Component c in components)
                c.destroyed = true;
            Objects.Clear();
            components.Clear();
            awoken.Clear();
            started.Clear();
            QuitRequested = false;
            Input.EndFrame();
            Input.SetMouseButton(false);
        }

        /// <summary>
        /// One frame on the components of active objects: Awake once, then Start once, then Update.
        /// </summary>
        public static void Frame()
        {
            foreach(Component c in Active())
                if(awoken.Add(c))
                    Send(c, "Awake");
            foreach(Component c in Active())
                if(awoken.Contains(c) && started.Add(c))
                    Send(c, "Start");
            foreach(Component c in Active())
                if(started.Contains(c))
                    Send(c, "Update");
            Input.EndFrame();
        }

        private static IEnumerable<Component> Active()
        {
            return components.ToList().Where(c => c.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Calls the component's message method (Awake, OnValidate...), public or private, if it has one.
        /// </summary>
        public static void Send(Component c, string message)
        {
            MethodInfo method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 30f;
    }

    public enum KeyCode
    {
        F5,
        RightShift,
        LeftShift
    }

    /// <summary>
    /// The host sets the input; a button or key press lasts one frame.
    /// </summary>
    public static class Input
    {
        private static bool cancel;
        private static bool mouseButton;
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void PressCancel() { cancel = true; }
        public static void SetMouseButton(bool held) { mouseButton = held; }
        public static void PressKeys(IEnumerable<KeyCode> pressed) { keys.UnionWith(pressed); }

        public static bool GetButtonDown(string button) { return button == "Cancel" && cancel; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseButton; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

        internal static void EndFrame()
        {
            cancel = false;
            keys.Clear();
        }
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        /// <summary>
        /// Tells the host to stop.
        /// </summary>
        public static void Quit()
        {
            PlayerLoop.QuitRequested = true;
        }
    }
}
