// Stand-in for the Unity engine, not Unity itself: only the members that src/, the example and the
// tests call. It keeps a transform hierarchy that moves and turns, clones objects, raycasts against
// axis-aligned box colliders and runs frames (Host.Frame); it has no renderer, no physics simulation
// and no UI event system. What a player would see or hear is printed on standard output, a line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null and tests false, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clone = Clone(original);
            clone.transform.SetParent(parent);
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            return Wake(clone);
        }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = Clone(original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return Wake(clone);
        }

        // Destruction waits for the end of a frame, and for t seconds of frame time.
        public static void Destroy(Object obj, float t = 0) => Host.doomed.Add((obj, Host.time + t));

        // Copies the hierarchy and every component's serialized fields; a reference to an object inside
        // the original points to its copy.
        static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject Copy(GameObject g, Transform parent)
            {
                var c = new GameObject(g.name) { layer = g.layer, activeSelf = g.activeSelf };
                c.transform.SetParent(parent);
                c.transform.localPosition = g.transform.localPosition;
                c.transform.localRotation = g.transform.localRotation;
                map[g] = c;
                map[g.transform] = c.transform;
                foreach (var comp in g.components)
                    map[comp] = c.Attach((Component)Activator.CreateInstance(comp.GetType()));
                foreach (var child in g.transform.children.ToList()) Copy(child.gameObject, c.transform);
                return c;
            }
            var root = Copy(original, null);
            root.name += "(Clone)";
            foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            f.SetValue(to, Map(f.GetValue(from), map));
            return root;
        }
        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var copy)) return copy;
            if (!(value is Array array)) return value;
            var mapped = (Array)array.Clone();
            for (int i = 0; i < array.Length; i++) mapped.SetValue(Map(array.GetValue(i), map), i);
            return mapped;
        }
        static GameObject Wake(GameObject clone)
        {
            if (clone.Live)
                foreach (var b in clone.Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) Host.Call(b, "Awake");
            return clone;
        }

        /// <summary>
        /// No OnDisable or OnDestroy is sent here, unlike Unity, which calls OnDestroy on a
        /// destroyed object's scripts.
        /// </summary>
        internal static void Kill(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is Component c) c.gameObject.components.Remove(c);
            if (!(obj is GameObject g)) return;
            foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
            foreach (var comp in g.components) comp.destroyed = true;
            g.transform.destroyed = true;
            g.transform.parent?.children.Remove(g.transform);
            GameObject.all.Remove(g);
        }
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        // Set by the host on a prefab's root: its objects get no messages and no raycast hits.
        public bool prefab;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        internal bool Live => !destroyed && activeSelf && (transform.parent == null ? !prefab : transform.parent.gameObject.Live);
        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));
        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Only the flag changes, with no OnEnable or OnDisable sent, unlike Unity's SetActive.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Only Awake is called, unlike Unity, which also sends OnEnable to a new script on an
        /// active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = Attach(new T());
            if (c is MonoBehaviour b && Live) Host.Call(b, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>
        /// There is no scale: a child's world position is the parent's position plus its rotated
        /// local position, unlike Unity, which also applies the parents' scale.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent)
        {
            Vector3 keptPosition = position;
            Quaternion keptRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            position = keptPosition;
            rotation = keptRotation;
        }
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        // Unity's order: z first, then x, then y.
        internal static Quaternion Euler(Vector3 e)
        {
            float half = (float)Math.PI / 360;
            Quaternion Axis(float deg, float ax, float ay, float az)
            {
                float s = (float)Math.Sin(deg * half);
                return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(deg * half));
            }
            return Axis(e.y, 0, 1, 0) * Axis(e.x, 1, 0, 0) * Axis(e.z, 0, 0, 1);
        }
        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + q.y * tz - q.z * ty, v.y + q.w * ty + q.z * tx - q.x * tz, v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
            => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);

        // The nearest enabled box collider of a live object on a layer in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            float nearest = maxDistance;
            foreach (var g in GameObject.all.Where(g => g.Live && (layerMask & 1 << g.layer) != 0))
                foreach (var box in g.components.OfType<BoxCollider>().Where(b => b.enabled))
                {
                    // The box is centred on the object's position and never turns, unlike Unity's
                    // BoxCollider, which has a center offset and rotates and scales with its
                    // transform.
                    Vector3 lo = g.transform.position - box.size / 2, hi = g.transform.position + box.size / 2;
                    // Because near starts at 0, a box that holds the ray's origin is hit at the
                    // origin, unlike Unity, which skips colliders the ray starts inside.
                    float near = 0, far = nearest;
                    if (Slab(ray.origin.x, ray.direction.x, lo.x, hi.x, ref near, ref far)
                        && Slab(ray.origin.y, ray.direction.y, lo.y, hi.y, ref near, ref far)
                        && Slab(ray.origin.z, ray.direction.z, lo.z, hi.z, ref near, ref far)
                        && (hit.collider == null || near < nearest))
                    {
                        nearest = near;
                        hit.collider = box;
                        hit.point = ray.origin + ray.direction * near;
                    }
                }
            return hit.collider != null;
        }
        static bool Slab(float origin, float direction, float lo, float hi, ref float near, ref float far)
        {
            if (direction == 0) return origin >= lo && origin <= hi;
            float t1 = (lo - origin) / direction, t2 = (hi - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }

    // Looks straight down: screen x, y are world x, z measured from the camera.
    public class Camera : Component
    {
        /// <summary>
        /// This takes the first live object with a camera, with no tag check, unlike Unity, which
        /// looks for an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.all.Where(g => g.Live).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Screen point (0, 0) lies straight under the camera, unlike Unity, where it is the
        /// bottom-left pixel and a perspective camera's rays spread out.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(transform.position.x + p.x, transform.position.y, transform.position.z + p.y), Vector3.down);
        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(p.x - transform.position.x, p.z - transform.position.z, transform.position.y - p.y);
    }

    public enum KeyCode { Space, E, F, Q }

    // The host sets the input before each frame; releases last one frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool leftButtonHeld;
        public static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        public static readonly HashSet<int> buttonsUp = new HashSet<int>();

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * random.Next(0x1000001) / 16777216f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Application
    {
        public static bool hasQuit;
        /// <summary>
        /// This only sets the flag the host reads, whereas Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => hasQuit = true;
        public static void OpenURL(string url) => Console.WriteLine("Opens " + url);
    }

    // The host's side of the engine: one call runs one frame.
    public static class Host
    {
        internal static float time;
        internal static readonly List<(Object obj, float due)> doomed = new List<(Object, float)>();
        static bool wasHeld;
        static GameObject pressed;

        /// <summary>
        /// Only Start, Update and three mouse messages run, with no FixedUpdate, LateUpdate or
        /// coroutine step, unlike Unity's frame.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds;
            time += seconds;
            foreach (var b in Behaviours()) Begin(b);
            Mouse();
            foreach (var b in Behaviours())
            {
                Begin(b);
                Call(b, "Update");
            }
            DG.Tweening.ShortcutExtensions.Tick(seconds);
            foreach (var d in doomed.Where(d => d.due <= time).ToList())
            {
                doomed.Remove(d);
                Object.Kill(d.obj);
            }
            Input.keysUp.Clear();
            Input.buttonsUp.Clear();
        }

        static List<MonoBehaviour> Behaviours() => GameObject.all.Where(g => g.Live).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        static void Begin(MonoBehaviour b)
        {
            if (b.started) return;
            b.started = true;
            Call(b, "Start");
        }
        /// <summary>
        /// OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseUpAsButton are never sent, unlike
        /// Unity.
        /// </summary>
        static void Mouse()
        {
            bool held = Input.leftButtonHeld;
            if (held && !wasHeld)
            {
                pressed = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, ~0) ? hit.collider.gameObject : null;
                Send("OnMouseDown");
            }
            else if (held) Send("OnMouseDrag");
            else if (wasHeld) Send("OnMouseUp");
            wasHeld = held;
        }
        static void Send(string message)
        {
            if (pressed)
                foreach (var b in pressed.components.OfType<MonoBehaviour>().ToList()) Call(b, message);
        }

        // An exception from a script is printed, as Unity's console would, and the frame goes on.
        internal static void Call(MonoBehaviour b, string message)
        {
            try { b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }

    public class Renderer : Component { public bool enabled = true; }
    public class MeshRenderer : Renderer { }
    public class Collider : Component { public bool enabled = true; }
    public class BoxCollider : Collider { public Vector3 size = new Vector3(1, 1, 1); }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public Vector3 velocity;
    }

    public class AudioClip : Object { }
    public class Sprite : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play() => Console.WriteLine(gameObject.name + " plays " + clip?.name);
    }
    public class Animator : Component
    {
        public void Play(string stateName) => Console.WriteLine(gameObject.name + " animates " + stateName);
    }
    public class ParticleSystem : Component
    {
        public void Play() => Console.WriteLine(gameObject.name + " plays its particles");
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}

namespace UnityEngine.UI
{
    public class Image : Component { public Sprite sprite; }
    public class Text : Component { public string text; }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // What the host registers to build each scene.
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        /// <summary>
        /// The old objects go and the new scene is built at once, unlike Unity, where a scene
        /// loaded this way takes over in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (var g in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.Kill(g);
            scenes[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent { }
}
