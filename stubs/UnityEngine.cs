// Stand-in for the game engine (UnityEngine, UnityEngine.UI, UnityEngine.InputSystem): objects,
// components, a few maths types and, for the host, one frame step and a key to press. It draws,
// lays out and simulates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// At once, where the engine waits for the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.Live.SelectMany(gameObject => gameObject.components).OfType<T>().FirstOrDefault();

        /// The stand-in has no inactive objects.
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectOfType<T>();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal readonly List<Component> components = new();

        /// <summary>
        /// The name is dropped here; Unity keeps it as the object's name.
        /// </summary>
        public GameObject(string name)
        {
            AddComponent<Transform>();
            Live.Add(this);
        }

        public Transform transform { get; private set; }

        /// A Transform added replaces the object's own, as a RectTransform does in the engine.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform added)
            {
                components.Remove(transform);
                transform = added;
            }
            components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal override void DestroyNow()
        {
            foreach (var child in transform.children.ToList())
            {
                Destroy(child.gameObject);
            }
            foreach (var component in components.ToList())
            {
                Destroy(component);
            }
            transform.SetParent(null);
            Live.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : Component
        {
            for (var node = transform; node != null; node = node.parent)
            {
                if (node.GetComponent<T>() is { } found)
                {
                    return found;
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.components.Remove(this);
            (this as MonoBehaviour)?.Send("OnDestroy");
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// Calls the engine message Awake, Start, Update or OnDestroy where the behaviour has it.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Vector3 position { get; set; }

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored, and position stays a plain stored value. In Unity,
        /// position is in world space and follows the parent's transform.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// A root object gives 0 here; Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; } = Vector2.one;
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public class Camera : MonoBehaviour { }

    public class Canvas : MonoBehaviour
    {
        public Canvas rootCanvas => transform.parent?.GetComponentInParent<Canvas>()?.rootCanvas ?? this;
    }

    public class Texture : Object { }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// The host's part: one frame of the engine. Each live behaviour gets Start once, then Update.
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var behaviours = GameObject.Live.SelectMany(gameObject => gameObject.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in behaviours.Where(behaviour => behaviour != null))
            {
                behaviour.Send("Update");
            }
            frameCount++;
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);

        public static Vector2 operator *(Vector2 v, float d) => new(v.x * d, v.y * d);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static Vector3 up => new(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);

        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Color(float r, float g, float b, float a)
    {
        public float r = r, g = g, b = b, a = a;

        public static Color black => new(0f, 0f, 0f, 1f);
        public static Color white => new(1f, 1f, 1f, 1f);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;

        public bool WasPressedThisFrame() => _pressedFrame == Time.frameCount;

        public bool WasReleasedThisFrame() => _releasedFrame == Time.frameCount;

        /// The host's part: the player presses the bound key, seen in the next frame.
        public void Press() => _pressedFrame = Time.frameCount;

        public void Release() => _releasedFrame = Time.frameCount;
    }
}
