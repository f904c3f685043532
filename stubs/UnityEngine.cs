// A stand-in for the Unity engine, written for this project: it is not Unity and draws nothing.
// It runs HaCQMan's scripts with the members they call: a frame loop at a fixed step, objects and
// components, contacts between simple shapes, input, sound timing and saved settings. What a player
// would see comes out as text lines. Positions are world positions only (a child does not follow its
// parent), and collider shapes ignore rotation: capsules stand upright and boxes stay axis-aligned.
// The host (the scenes and the tests) uses the few members marked "Host".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;
        public string name;

        // A destroyed object is equal to null, as in Unity
        internal virtual bool Gone => destroyed;

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.Gone) && (b is null || b.Gone);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        public static GameObject Instantiate(GameObject original) => Engine.Clone(original, null, original.transform.position, original.transform.rotation);
        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent, original.transform.position, original.transform.rotation);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, position, rotation);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, parent, position, rotation);

        // Destroyed at the end of the frame, or after t seconds
        public static void Destroy(GameObject obj, float t = 0f) => Engine.Destroy(obj, t);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal readonly bool inScene;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            Attach(transform);
            if (inScene)
            {
                Engine.scene.Add(this);
            }
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        /// <summary>
        /// Only the flag changes. Unlike Unity, turning an object on or off here calls no OnEnable,
        /// no OnDisable and no deferred Awake.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Components on inactive children are searched too, while Unity's GetComponentInChildren
        /// by default only returns a component found on an active object.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class => Tree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        // Awake runs at once for an object in a running scene; a scene being built wakes all its scripts when it is done
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            // Awake runs here even when the object is inactive, where Unity waits until the object
            // is activated. No OnEnable follows it.
            if (inScene && !Engine.building)
            {
                Engine.Call(component, "Awake");
            }
            return component;
        }

        public void SendMessage(string methodName)
        {
            // A method that no script has is skipped in silence, while Unity's SendMessage by
            // default logs an error when nothing receives it.
            foreach (var script in components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Call(script, methodName);
            }
        }

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// Any tag string is accepted here, and an unknown one gives null or an empty array. Unity
        /// throws for a tag that is not defined, in FindWithTag and in FindGameObjectsWithTag.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Active().FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        internal override bool Gone => gameObject.destroyed;

        // A copy for an instantiated object: field values are copied
        internal virtual Component Copy() => (Component)MemberwiseClone();

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        /// <summary>
        /// Unlike Unity, nothing is returned that could stop the routine. The routine also keeps
        /// running while its object is inactive: Engine.Frame drops it only once the object is
        /// destroyed.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        // Host: the scenes put objects under others
        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only the exact name of a direct child is matched, while Unity's Transform.Find also
        /// follows a path of names such as "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        // Turns the forward axis toward the point, keeping up as near up as it can
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            double flat = Math.Sqrt(d.x * d.x + d.z * d.z);
            rotation = Quaternion.Euler((float)(-Math.Atan2(d.y, flat) * Quaternion.Degrees), (float)(Math.Atan2(d.x, d.z) * Quaternion.Degrees), 0f);
        }
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        // Equal when closer than 1e-5, as in Unity
        public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Quaternion(float x, float y, float z, float w)
    {
        internal const double Degrees = 180 / Math.PI;
        public float x = x, y = y, z = z, w = w;

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Unity's order: about z, then x, then y
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x / Degrees / 2, hy = y / Degrees / 2, hz = z / Degrees / 2;
            double sx = Math.Sin(hx), cx = Math.Cos(hx), sy = Math.Sin(hy), cy = Math.Cos(hy), sz = Math.Sin(hz), cz = Math.Cos(hz);
            return new Quaternion((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        // Angles in 0..360, rounded to a thousandth of a degree so that a quarter turn reads 90
        public Vector3 eulerAngles
        {
            get
            {
                double m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
                double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
                return new Vector3(Angle(Math.Asin(Math.Clamp(-m12, -1, 1))), Angle(Math.Atan2(m02, m22)), Angle(Math.Atan2(m10, m11)));
            }
            set => this = Euler(value);
        }

        static float Angle(double radians)
        {
            double d = Math.Round(radians * Degrees, 3);
            return (float)(d < 0 ? d + 360 : d >= 360 ? d - 360 : d);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // Blends along the shorter way and normalises
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            float s = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -t : t;
            var q = new Quaternion(a.x * (1 - t) + b.x * s, a.y * (1 - t) + b.y * s, a.z * (1 - t) + b.z * s, a.w * (1 - t) + b.w * s);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public struct Color(float r, float g, float b, float a)
    {
        public float r = r, g = g, b = b, a = a;
    }

    public struct Rect(float x, float y, float width, float height)
    {
        public float x = x, y = y, width = width, height = height;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// Only these six keys exist, and their numbers are not Unity's key codes.
    /// </summary>
    public enum KeyCode { Space, Escape, LeftArrow, RightArrow, UpArrow, DownArrow }

    public static class Time
    {
        static double now;
        /// <summary>
        /// The step is fixed at one thirtieth of a second, while Unity's deltaTime changes from
        /// frame to frame. Engine.Run turns seconds into frames of this step, so 1 second is 30
        /// frames and 0.05 seconds rounds to 2.
        /// </summary>
        public static float deltaTime => 1f / 30f;
        public static float time => (float)now;
        internal static void Advance() => now += deltaTime;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), letGo = new HashSet<KeyCode>();

        // Host: fingers on the screen
        public static int touchCount { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        // True on the frame the key is let go
        public static bool GetKeyUp(KeyCode key) => letGo.Contains(key);

        // "Horizontal" from the left and right arrows, "Vertical" from the down and up arrows
        public static float GetAxis(string axisName) =>
            axisName == "Horizontal" ? Axis(KeyCode.LeftArrow, KeyCode.RightArrow) : Axis(KeyCode.DownArrow, KeyCode.UpArrow);

        /// <summary>
        /// GetAxis jumps straight to -1, 0 or 1 with no smoothing, unlike Unity's, which ramps up
        /// and down. Holding both arrows gives 0. Any name other than "Horizontal" reads the up and
        /// down arrows, where Unity throws for an axis that is not set up.
        /// </summary>
        static float Axis(KeyCode negative, KeyCode positive) => (GetKey(positive) ? 1f : 0f) - (GetKey(negative) ? 1f : 0f);

        // Host: the player holds a key down, then lets it go
        public static void Hold(KeyCode key) => held.Add(key);

        public static void Release(KeyCode key)
        {
            if (held.Remove(key))
            {
                letGo.Add(key);
            }
        }

        internal static void EndFrame() => letGo.Clear();
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        // Host: the window changes size
        public static void SetResolution(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
    }

    public static class Random
    {
        /// <summary>
        /// The seed is fixed at 1, so every run draws the same numbers, while Unity seeds from an
        /// arbitrary value at startup. Range never returns maxInclusive itself, because NextDouble
        /// stays below 1, whereas Unity's float Range can return it.
        /// </summary>
        static readonly System.Random source = new System.Random(1);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)source.NextDouble() * (maxInclusive - minInclusive);

        // Evenly spread over all rotations
        public static Quaternion rotation
        {
            get
            {
                double u = source.NextDouble(), a = 2 * Math.PI * source.NextDouble(), b = 2 * Math.PI * source.NextDouble();
                double p = Math.Sqrt(1 - u), q = Math.Sqrt(u);
                return new Quaternion((float)(p * Math.Sin(a)), (float)(p * Math.Cos(a)), (float)(q * Math.Sin(b)), (float)(q * Math.Cos(b)));
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Unity ends the application here. This stub only prints the line and sets Engine.quit,
        /// and frames keep running until the host checks the flag.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("Quit");
            Engine.quit = true;
        }
    }

    // Settings kept as key=value lines in a file
    public static class PlayerPrefs
    {
        static string file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HaCQMan", "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        // Host: keep the settings in another file
        public static void UseFile(string path)
        {
            file = path;
            values = null;
        }

        static Dictionary<string, int> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => Values.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// The file is written only when Save is called, whereas Unity also writes the settings
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));
            File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material material;
    }

    public class CanvasGroup : Behaviour
    {
        float value = 1f;

        // Prints when the group turns shown, with its texts, or hidden
        public float alpha
        {
            get => value;
            set
            {
                bool wasShown = this.value > 0f;
                this.value = value;
                if (wasShown != value > 0f && !Engine.building)
                {
                    var texts = gameObject.Tree().Select(g => g.GetComponent<TMPro.TMP_Text>()?.text).Where(t => !string.IsNullOrEmpty(t));
                    Console.WriteLine(gameObject.name + (value > 0f ? " shown: " + string.Join(" | ", texts) : " hidden"));
                }
            }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; init; }
    }

    // Plays nothing out loud, but keeps the time each sound plays for
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool loop;
        bool playing;
        float clipEnds, oneShotsEnd;

        public bool isPlaying => playing && (loop || Time.time < clipEnds) || Time.time < oneShotsEnd;

        public void Play()
        {
            playing = clip != null;
            clipEnds = Time.time + (playing ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip oneShot) => oneShotsEnd = Math.Max(oneShotsEnd, Time.time + oneShot.length);

        public void Stop()
        {
            playing = false;
            oneShotsEnd = 0f;
        }
    }

    // Runs no animation; a trigger or state can send the object its animation events after their time
    public class Animator : Behaviour
    {
        public float speed = 1f;
        readonly Dictionary<string, List<(float time, string method)>> events = new Dictionary<string, List<(float, string)>>();
        List<(float at, string method)> due = new List<(float, string)>();

        // Host: when the trigger or state starts, send the method to the object this many seconds later
        public void On(string name, float time, string method)
        {
            if (!events.TryGetValue(name, out var list))
            {
                events[name] = list = new List<(float, string)>();
            }
            list.Add((time, method));
        }

        public void SetTrigger(string name) => Begin(name);
        public void Play(string stateName) => Begin(stateName);

        void Begin(string name)
        {
            foreach (var (time, method) in events.GetValueOrDefault(name) ?? new List<(float, string)>())
            {
                due.Add((Time.time + time, method));
            }
        }

        internal void Tick()
        {
            if (!enabled)
            {
                return;
            }
            var now = due.Where(e => e.at <= Time.time).ToList();
            due.RemoveAll(e => e.at <= Time.time);
            foreach (var (_, method) in now)
            {
                gameObject.SendMessage(method);
            }
        }

        internal override Component Copy()
        {
            var copy = (Animator)base.Copy();
            copy.due = new List<(float, string)>();
            return copy;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// The body only tells Contacts that its object takes part and whether it is kinematic.
        /// Unlike Unity, no gravity, velocity or force ever moves it.
        /// </summary>
        public bool isKinematic;
    }

    // A shape is a box (lo..hi) grown by a radius: a sphere is a point grown, a capsule an upright segment
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal abstract void Shape(out Vector3 lo, out Vector3 hi, out float radius);

        internal bool Touches(Collider other)
        {
            Shape(out var lo, out var hi, out float r);
            other.Shape(out var lo2, out var hi2, out float r2);
            return Overlap(lo, hi, r, lo2, hi2, r2);
        }

        internal static bool Overlap(Vector3 lo, Vector3 hi, float r, Vector3 lo2, Vector3 hi2, float r2)
        {
            float gx = Gap(lo.x, hi.x, lo2.x, hi2.x), gy = Gap(lo.y, hi.y, lo2.y, hi2.y), gz = Gap(lo.z, hi.z, lo2.z, hi2.z);
            float d2 = gx * gx + gy * gy + gz * gz, reach = r + r2;
            return reach > 0f ? d2 < reach * reach : d2 == 0f;
        }

        static float Gap(float lo, float hi, float lo2, float hi2) => Math.Max(0f, Math.Max(lo2 - hi, lo - hi2));
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            lo = hi = transform.position + center;
            r = radius;
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            var half = new Vector3(0f, Math.Max(0f, height / 2 - radius), 0f);
            lo = transform.position + center - half;
            hi = transform.position + center + half;
            r = radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            lo = transform.position + center - size * 0.5f;
            hi = transform.position + center + size * 0.5f;
            r = 0f;
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; }

        internal Collision(GameObject other) => gameObject = other;
    }

    public static class Physics
    {
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            int count = 0;
            foreach (var c in Engine.Colliders())
            {
                c.Shape(out var lo, out var hi, out float r);
                if (count < results.Length && Collider.Overlap(position, position, radius, lo, hi, r))
                {
                    results[count++] = c;
                }
            }
            return count;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Host side: the scene, the frame loop, loading scenes and calling into the scripts
    public static class Engine
    {
        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
            public float wakeAt;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static bool building;
        static readonly List<GameObject> dying = new List<GameObject>();
        static readonly List<(float at, GameObject obj)> timed = new List<(float, GameObject)>();
        static readonly List<Routine> routines = new List<Routine>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frame;
        internal static string nextScene;

        // Set once the game has asked to quit
        public static bool quit { get; internal set; }

        // Host: an object kept out of the scene until it is instantiated
        public static GameObject Prefab(string name) => new GameObject(name, false);

        internal static IEnumerable<GameObject> Active() => scene.Where(g => !g.destroyed && g.activeInHierarchy);

        internal static IEnumerable<Collider> Colliders() => Active().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);

        static List<MonoBehaviour> Scripts() => Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        // Host: destroys the scene and builds the one registered under the name; its scripts wake, and start on the next frame
        public static void Load(string sceneName)
        {
            var build = SceneManager.scenes[sceneName];
            scene.ForEach(g => g.destroyed = true);
            scene.Clear();
            dying.Clear();
            timed.Clear();
            routines.Clear();
            touching.Clear();
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            Console.WriteLine("Scene " + sceneName + " loaded");
            // Disabled scripts get no Awake here, because Scripts keeps only enabled ones. Unity
            // calls Awake on a disabled script of an active object too.
            Scripts().ForEach(b => Call(b, "Awake"));
        }

        // Host: runs the game for this many seconds
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--)
            {
                Frame();
            }
        }

        // Host: one frame: Start for new scripts, Update, coroutines, animation events, contacts, then what the frame left to do
        public static void Frame()
        {
            frame++;
            Time.Advance();
            List<MonoBehaviour> fresh;
            while ((fresh = Scripts().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (var script in fresh)
                {
                    script.started = true;
                    Call(script, "Start");
                }
            }
            Scripts().ForEach(b => Call(b, "Update"));
            foreach (var routine in routines.ToArray())
            {
                if (routine.owner.Gone)
                {
                    routines.Remove(routine);
                }
                else if (routine.frame < frame && Time.time >= routine.wakeAt)
                {
                    Step(routine);
                }
            }
            foreach (var animator in Active().SelectMany(g => g.components.OfType<Animator>()).ToArray())
            {
                animator.Tick();
            }
            // Contacts and their messages come after Update and the coroutines. Unity runs its
            // physics step, and sends trigger and collision messages, before Update.
            Contacts();
            dying.AddRange(timed.Where(d => d.at <= Time.time).Select(d => d.obj));
            timed.RemoveAll(d => d.at <= Time.time);
            dying.ForEach(Kill);
            dying.Clear();
            Input.EndFrame();
            if (nextScene != null)
            {
                string name = nextScene;
                nextScene = null;
                Load(name);
            }
        }

        internal static void Destroy(GameObject obj, float t)
        {
            if (t > 0f)
            {
                timed.Add((Time.time + t, obj));
            }
            else
            {
                dying.Add(obj);
            }
        }

        static void Kill(GameObject obj)
        {
            // Unity sends OnDestroy to the scripts of a destroyed object. Kill calls none, neither
            // for the object nor for its children.
            obj.destroyed = true;
            scene.Remove(obj);
            obj.transform.parent = null;
            foreach (var child in obj.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
        }

        // A copy of the object with its children and components in the scene; its scripts wake at once
        internal static GameObject Clone(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            var copy = Copy(original, original.name + "(Clone)");
            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var script in copy.Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
            {
                // Scripts on inactive objects in the copy wake too, where Unity would wait until
                // such an object is activated.
                Call(script, "Awake");
            }
            return copy;
        }

        static GameObject Copy(GameObject original, string name)
        {
            var copy = new GameObject(name) { tag = original.tag, activeSelf = original.activeSelf };
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                copy.Attach(component.Copy());
            }
            foreach (var child in original.transform.children)
            {
                Copy(child.gameObject, child.gameObject.name).transform.parent = copy.transform;
            }
            return copy;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            var routine = new Routine { owner = owner, steps = steps };
            routines.Add(routine);
            Step(routine);
        }

        // Runs the coroutine to its next yield: null waits a frame, WaitForSeconds its time
        static void Step(Routine routine)
        {
            bool more;
            try
            {
                more = routine.steps.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                more = false;
            }
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = frame;
            routine.wakeAt = routine.steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        // Pairs with at least one Rigidbody: triggers that part get OnTriggerExit; then of the pairs that start to
        // touch, triggers get OnTriggerEnter and solid shapes OnCollisionEnter if a body is not kinematic
        static void Contacts()
        {
            var colliders = Colliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in colliders.Where(c => c.GetComponent<Rigidbody>() != null))
            {
                foreach (var b in colliders.Where(c => c.gameObject != a.gameObject && a.Touches(c)))
                {
                    now.Add(a.id < b.id ? (a, b) : (b, a));
                }
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                if (colliders.Contains(a) && colliders.Contains(b))
                {
                    Send(a.gameObject, "OnTriggerExit", b);
                    Send(b.gameObject, "OnTriggerExit", a);
                }
            }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)))
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a.gameObject, "OnTriggerEnter", b);
                    Send(b.gameObject, "OnTriggerEnter", a);
                }
                else if (!Kinematic(a) || !Kinematic(b))
                {
                    Send(a.gameObject, "OnCollisionEnter", new Collision(b.gameObject));
                    Send(b.gameObject, "OnCollisionEnter", new Collision(a.gameObject));
                }
            }
            touching = now;
        }

        static bool Kinematic(Collider c) => c.GetComponent<Rigidbody>()?.isKinematic ?? true;

        static void Send(GameObject target, string method, object argument)
        {
            foreach (var script in target.components.OfType<MonoBehaviour>().ToArray())
            {
                Call(script, method, argument);
            }
        }

        // Calls the script's method by name, private or not; what it throws is written out and the game goes on
        internal static void Call(Component script, string method, params object[] args)
        {
            var key = (script.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                methods[key] = info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                info?.Invoke(script, info.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
