// Stand-in for the Unity engine: game objects and components, and a frame loop that the host drives
// through EngineLoop (Awake when a component is added, Start before its first Update, then Update
// and OnGUI each frame, OnDestroy when destroyed), with time, keys, random values, the screen, the
// cursor and ray casts against box colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public override string ToString() => "(" + x + ", " + y + ", " + width + "x" + height + ")";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public enum KeyCode
    {
        B, F1, Home, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        internal static HashSet<KeyCode> m_pressed = new();
        internal static HashSet<KeyCode> m_down = new();

        /// <summary>True only in the frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => m_down.Contains(key);
    }

    public static class Random
    {
        private static System.Random m_random = new();

        public static void InitState(int seed) => m_random = new System.Random(seed);

        /// <summary>
        /// Unity's Random.value can also return exactly 1; NextSingle stays below 1, so this stub
        /// never yields 1.
        /// </summary>
        public static float value => m_random.NextSingle();
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless assigned, where Unity reports the size of the actual
        /// window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum CursorLockMode
    {
        None, Locked
    }

    public static class Cursor
    {
        public static bool visible;
        public static CursorLockMode lockState;
    }

    /// <summary>
    /// Unlike Unity, this stub does not override == or the bool conversion, so a destroyed object
    /// still compares unequal to null.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>A game object takes all its components with it; each gets OnDestroy once.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction happens at once here; Unity delays it until after the current Update
            // loop.
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.m_components.ToArray())
                {
                    Destroy(component);
                }
                EngineLoop.m_objects.Remove(gameObject);
            }
            else if (obj is Component component && !component.m_destroyed)
            {
                component.m_destroyed = true;
                component.gameObject.m_components.Remove(component);
                EngineLoop.Send(component, "OnDestroy");
            }
        }
    }

    public class Material : Object
    {
    }

    public class Transform
    {
        /// <summary>
        /// A plain field: giving a transform a parent does not move it, whereas Unity's position is
        /// the world position and follows the parent.
        /// </summary>
        public Vector3 position;
        public Transform parent;
        public GameObject gameObject;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        public Transform transform;

        public GameObject()
        {
            transform = new Transform() { gameObject = this };
            EngineLoop.m_objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            // The managed constructor where the class has one, else the one the native side uses.
            var ctor = typeof(T).GetConstructor(Type.EmptyTypes);
            var component = (T)(ctor != null ? ctor.Invoke(null) : Activator.CreateInstance(typeof(T), IntPtr.Zero));
            component.gameObject = this;
            m_components.Add(component);
            EngineLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then each parent up the transform links.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal bool m_destroyed;
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        public MonoBehaviour()
        {
        }

        public MonoBehaviour(IntPtr pointer)
        {
        }
    }

    /// <summary>
    /// The host's side of the engine: it presses keys, clicks and runs frames.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> m_objects = new();
        private static Vector2? m_click;

        public static void PressKey(KeyCode key) => Input.m_pressed.Add(key);

        public static void Click(float x, float y) => m_click = new Vector2(x, y);

        public static void RunFrame(float deltaTime = 0.05f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            (Input.m_down, Input.m_pressed) = (Input.m_pressed, Input.m_down);

            var behaviours = m_objects.SelectMany(o => o.m_components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.m_started || behaviour.m_destroyed) continue;
                behaviour.m_started = true;
                Send(behaviour, "Start");
            }
            SendToLive(behaviours, "Update");

            // As in Unity, OnGUI runs once for the click event, then once more to repaint: GUI.Drawn
            // keeps what the repaint pass drew.
            if (m_click != null)
            {
                GUI.BeginPass(m_click);
                SendToLive(behaviours, "OnGUI");
                m_click = null;
            }
            GUI.BeginPass(null);
            SendToLive(behaviours, "OnGUI");
            Input.m_down.Clear();
        }

        private static void SendToLive(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.m_destroyed) Send(behaviour, message);
            }
        }

        /// <summary>Calls the message method by name, private ones included; an exception is printed
        /// and the frame goes on, as in Unity.</summary>
        internal static void Send(Component component, string message)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("[Engine] " + type.Name + "." + message + " threw " + e.InnerException);
                }
                return;
            }
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        /// <summary>
        /// Unity's Ray constructor normalizes the direction; this one keeps it as given, so Raycast
        /// measures distance in multiples of its length.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    /// <summary>An axis-aligned box of the given size, centred on its object's position.</summary>
    public class BoxCollider : Component
    {
        public Vector3 size;
    }

    public static class Physics
    {
        /// <summary>The nearest box that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var nearest = maxDistance;
            var hit = false;
            foreach (var box in Colliders())
            {
                var centre = box.transform.position;
                float enter = 0f, exit = nearest;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    float o = Axis(ray.origin, i), d = Axis(ray.direction, i), c = Axis(centre, i), half = Axis(box.size, i) / 2f;
                    if (MathF.Abs(d) < 1e-6f)
                    {
                        if (MathF.Abs(o - c) > half) exit = -1f;
                        continue;
                    }
                    float t1 = (c - half - o) / d, t2 = (c + half - o) / d;
                    enter = MathF.Max(enter, MathF.Min(t1, t2));
                    exit = MathF.Min(exit, MathF.Max(t1, t2));
                }
                // A ray starting inside a box hits it here at its origin (enter stays 0), while
                // Unity's Raycast ignores colliders that contain the origin.
                if (enter > exit) continue;
                nearest = enter;
                hit = true;
                hitInfo.point = ray.origin + ray.direction * enter;
            }
            return hit;
        }

        private static IEnumerable<BoxCollider> Colliders() => EngineLoop.m_objects.SelectMany(o => o.m_components).OfType<BoxCollider>();

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }

    public class Camera : Component
    {
        public static Camera main;

        /// <summary>The camera looks along +z; a screen point turns the ray by its offset from the
        /// centre of the screen.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The camera's rotation and field of view are ignored here, unlike Unity, where the
            // ray follows the camera's orientation and projection.
            var direction = new Vector3((pos.x - Screen.width / 2f) / Screen.height, (pos.y - Screen.height / 2f) / Screen.height, 1f);
            return new Ray(transform.position, direction * (1f / Vector3.Distance(default, direction)));
        }
    }
}
