// Stand-in for the Unity engine, which can't be had here: objects with Unity's null rule,
// GameObjects with components, coroutines and a frame loop that the host steps by hand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    // Unity runs its frame loop itself; here the host moves the clock on.
    public static class FrameLoop
    {
        private static float _now;
        private static readonly List<(float At, Action Run)> Due = new();

        internal static void Schedule(float delay, Action run) => Due.Add((_now + delay, run));

        // Runs, in time order, what falls due within the next seconds.
        public static void Step(float seconds)
        {
            float end = _now + seconds;
            while (Due.Any(d => d.At <= end))
            {
                (float At, Action Run) next = Due.Where(d => d.At <= end).MinBy(d => d.At);
                Due.Remove(next);
                _now = next.At;
                next.Run();
            }
            _now = end;
        }
    }

    public class Object
    {
        private static readonly List<Object> Loaded = new();
        private bool _destroyed;

        public Object() => Loaded.Add(this);

        public virtual string name { get; set; } = "";

        // Unity's null rule: a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a?._destroyed ?? true ? b?._destroyed ?? true : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f) => FrameLoop.Schedule(t, obj.DestroyNow);

        public static T[] FindObjectsOfType<T>() where T : Object => Loaded.OfType<T>().ToArray();

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Loaded.Remove(this);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Same list as FindObjectsOfType; Unity's FindObjectsOfTypeAll also returns inactive
        /// objects and assets.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString()).AddComponent<Renderer>().gameObject;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            component.Call("Awake", null);
            FrameLoop.Schedule(0f, () => component.Call("Start", null));
            return component;
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored; the stub has no inactive objects, so every descendant's
        /// components come back.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            _components.OfType<T>().Concat(FindObjectsOfType<Transform>().Where(t => t.parent == transform)
                .SelectMany(t => t.GetComponentsInChildren<T>(true))).ToArray();

        // How the host delivers OnCollisionEnter and OnTriggerEnter.
        public void SendMessage(string methodName, object value)
        {
            // A message nothing receives passes silently here; Unity's SendMessage by default logs
            // an error when no receiver exists.
            foreach (Component component in _components.ToArray()) component.Call(methodName, value);
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (Component component in _components) component.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();

        // Unity calls its messages, private methods, by name.
        internal void Call(string methodName, object value)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            // Only non-public methods are found, so a public Awake or OnCollisionEnter never runs
            // here, unlike Unity.
            if (this != null && method != null) method.Invoke(this, value == null ? null : new[] { value });
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale;

        public Transform parent { get; set; }
    }

    public class MonoBehaviour : Component
    {
        // Runs to the first yield now, then in the frame loop while this behaviour lives.
        public void StartCoroutine(IEnumerator routine)
        {
            if (this != null && routine.MoveNext())
            {
                FrameLoop.Schedule((routine.Current as WaitForSeconds)?.Seconds ?? 0f, () => StartCoroutine(routine));
            }
        }
    }

    public class WaitForSeconds(float seconds)
    {
        internal readonly float Seconds = seconds;
    }

    public class ScriptableObject : Object
    {
    }

    public class Material : Object
    {
    }

    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public Bounds bounds;
    }

    public class Collision
    {
        public Component body;
        public Vector3 relativeVelocity;
    }

    public enum PrimitiveType
    {
        Cube
    }

    public record struct Bounds(Vector3 center, Vector3 size);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;

        /// <summary>
        /// A zero vector gives NaN components here; Unity's normalized returns a zero vector when
        /// the length is too small.
        /// </summary>
        public Vector3 normalized => this * (1f / MathF.Sqrt(sqrMagnitude));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        // The record's own ToString would recurse through normalized.
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Mathf
    {
        /// <summary>
        /// No values throws here, from LINQ's Max; Unity's Mathf.Max returns 0.
        /// </summary>
        public static float Max(params float[] values) => values.Max();
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so max comes only from float rounding; Unity's float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)System.Random.Shared.NextDouble() * (max - min);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void Invoke() => _calls?.Invoke();
    }
}
