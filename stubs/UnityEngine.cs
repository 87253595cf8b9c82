// Stand-in for the game engine (UnityEngine): objects with the engine's "destroyed counts as null",
// game objects holding components in a parent and child tree, and the math types and key codes the
// plugin uses. No scenes, rendering or physics; Awake, OnDestroy and Update are called by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys at once: a game object with its components and children, each component's
        /// OnDestroy called.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) obj.OnDestroyed();
        }

        private protected virtual void OnDestroyed() => destroyed = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Add(Array.Find(components, typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) Add(type);
        }

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

        public T GetComponent<T>() => (T)(object)components.Find(component => component is T);

        /// <summary>
        /// Only sets the flag in this stub; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours when the state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        private Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            component.Call("Awake");
            return component;
        }

        private protected override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (var component in components.ToArray()) Destroy(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) return default;
            var found = GetComponent<T>();
            foreach (var child in transform.children)
                if (found == null) found = child.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        /// <summary>Calls the named method on every behaviour of this component's object, as the
        /// engine does with Update each frame.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in gameObject.components.ToArray())
                if (component is MonoBehaviour) component.Call(methodName);
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, null);
        }

        private protected override void OnDestroyed()
        {
            base.OnDestroyed();
            Call("OnDestroy");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent;
        public Vector3 position;
        /// <summary>
        /// A plain field fixed at +z in this stub, while Unity works out forward from the
        /// transform's rotation.
        /// </summary>
        public Vector3 forward = new Vector3(0f, 0f, 1f);

        /// <summary>
        /// worldPositionStays is ignored and position never changes in this stub, unlike Unity,
        /// which keeps the world position when it is true.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Matches only the exact name of a direct child in this stub, while Unity also accepts a
        /// path with slashes down the hierarchy.
        /// </summary>
        public Transform Find(string name) => children.Find(child => child.gameObject.name == name);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Material : Object { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion { w = 1f };
        public float x, y, z, w;
    }

    public struct Color
    {
        public static readonly Color white = new Color { r = 1f, g = 1f, b = 1f, a = 1f };
        public float r, g, b, a;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int FloorToInt(float value) => (int)Math.Floor(value);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand
    }
}
