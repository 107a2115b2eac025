// Stand-in for the Unity engine, which is not rebuilt here: only the members that the game's scripts
// call, each doing the plain computation, and Engine, which plays the scene file's and the player
// loop's part for the start and the tests. Art is not here: a loaded prefab is a blank GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// In this stub the bool conversion is only a null check; in Unity a destroyed object also
        /// converts to false.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        internal Object Copy() => (Object)MemberwiseClone();

        /// <summary>
        /// Only a GameObject can be cloned here; any other original fails the cast, while Unity
        /// clones a component's whole object and returns the copied component.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)(Object)((GameObject)(Object)original).Clone(parent);

        public static T FindObjectOfType<T>() where T : Object => Engine.Active().OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Step(routine);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        /// <summary>
        /// Only the object's own flag is set, and Active reads no parent, so a child of an inactive
        /// object still runs here, unlike in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// A component without the method is skipped silently, whereas Unity's default SendMessage
        /// logs an error when no receiver is found.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToList())
                c.GetType().GetMethod(methodName, Engine.Members)?.Invoke(c, new[] { value });
        }

        internal GameObject Clone(Transform parent)
        {
            // The copy keeps the original name; Unity adds (Clone) to it.
            var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            // Components are shallow copies whose fields still point where the originals' did,
            // whereas Unity copies serialized values and remaps references within the clone.
            foreach (Component c in components.Skip(1))
                copy.Attach((Component)c.Copy());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new();
        Quaternion local = Quaternion.identity;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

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

        public Quaternion localRotation { get => local; set => local = value.normalized; }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * local : local;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 position
        {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => local.eulerAngles; set => local = Quaternion.Euler(value); }

        public void Rotate(Vector3 eulers) => localRotation = local * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        // Unity's order: about z, then x, then y
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * MathF.PI / 360f, sin = MathF.Sin(half);
            return new Quaternion(ax * sin, ay * sin, az * sin, MathF.Cos(half));
        }

        public Vector3 eulerAngles => new(
            Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1f, 1f))),
            Degrees(MathF.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));

        static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        public Quaternion normalized { get { float n = MathF.Sqrt(x * x + y * y + z * z + w * w); return new(x / n, y / n, z / n, w / n); } }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new();
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
    }

    public static class Mathf { public static int RoundToInt(float f) => (int)Math.Round(f); }

    public static class Application { public static int targetFrameRate = -1; }

    public static class Time
    {
        /// <summary>
        /// deltaTime is fixed here at one over the target frame rate, or 1/60, rather than measured
        /// from real frame time as in Unity.
        /// </summary>
        public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch { public TouchPhase phase; public Vector2 deltaPosition; }

    public static class Input
    {
        public static readonly List<Touch> touches = new(); // the fingers on the screen, set by the start or a test
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, unlike Unity, which saves PlayerPrefs to
        /// disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new();
        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key) => values.GetValueOrDefault(key) is int i ? i : 0;
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key) => values.GetValueOrDefault(key) as string ?? "";
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
    }

    public static class SystemInfo { public static string deviceUniqueIdentifier => Environment.MachineName; }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        public int pixelWidth = 1080, pixelHeight = 1920;

        // a perspective projection from the camera's position looking along +z, 60 degrees high
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 d = point - transform.position;
            float focal = pixelHeight / 2f / MathF.Tan(MathF.PI / 6);
            return new Vector3(pixelWidth / 2f + focal * d.x / d.z, pixelHeight / 2f + focal * d.y / d.z, d.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        /// <summary>
        /// In Unity, reading material makes a per-renderer copy on first use; here it returns the
        /// shared material itself.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> scales = new(), offsets = new();
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.GetValueOrDefault(name, new Vector2(1, 1));
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
    }

    public class Collider : Component { }

    /// <summary>
    /// Nothing reads these fields, so a body never moves here, unlike in Unity's physics.
    /// </summary>
    public class Rigidbody : Component { public Vector3 velocity, angularVelocity; public bool useGravity = true; }

    public class AsyncOperation { public virtual bool isDone => true; }

    public class ResourceRequest : AsyncOperation
    {
        readonly string path;
        readonly int frame = Engine.frame;
        GameObject loaded;

        internal ResourceRequest(string path) => this.path = path;

        public override bool isDone => Engine.frame > frame;

        public Object asset
        {
            get
            {
                if (isDone && loaded == null)
                    Engine.scene.Remove(loaded = new GameObject(path)); // an asset, not a scene object
                return loaded;
            }
        }
    }

    public static class Resources
    {
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new(path);
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new();
        public void AddField(string fieldName, string value) => fields.Add(new(fieldName, value));
    }

    // The engine's own part: what a scene file sets and what the player loop runs each frame.
    public static class Engine
    {
        internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> scene = new();
        internal static int frame;
        static readonly List<(IEnumerator routine, int since)> coroutines = new();
        static readonly HashSet<MonoBehaviour> awoken = new(), started = new();

        // sets a [SerializeField] field as a scene file does
        public static void Set(Object target, string field, object value)
            => target.GetType().GetField(field, Members).SetValue(target, value);

        public static void RunFrames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                frame++;
                // Awake waits here for the next frame and skips disabled behaviours; Unity calls
                // it when the component is created, even if it is disabled.
                Call("Awake", awoken);
                Call("Start", started);
                // FixedUpdate runs exactly once per frame here; Unity runs it on a fixed timestep,
                // zero or more times per frame.
                Call("FixedUpdate");
                Call("Update");
                foreach (var c in coroutines.ToList())
                {
                    if (c.since < frame && !(c.routine.Current is AsyncOperation op && !op.isDone))
                    {
                        coroutines.Remove(c);
                        Step(c.routine);
                    }
                }
                Call("LateUpdate");
            }
        }

        public static void Reset()
        {
            scene.Clear();
            coroutines.Clear();
            awoken.Clear();
            started.Clear();
            PlayerPrefs.DeleteAll();
            Input.touches.Clear();
            Application.targetFrameRate = -1;
        }

        // runs a coroutine to its next yield
        internal static void Step(IEnumerator routine)
        {
            if (routine.MoveNext())
                coroutines.Add((routine, frame));
        }

        // the components of the active objects, as they stand now
        internal static List<Component> Active() => scene.Where(g => g.activeSelf).SelectMany(g => g.components).ToList();

        static void Call(string method, HashSet<MonoBehaviour> once = null)
        {
            foreach (MonoBehaviour b in Active().OfType<MonoBehaviour>().Where(b => b.enabled))
                if (once == null || once.Add(b))
                    b.GetType().GetMethod(method, Members)?.Invoke(b, null);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { public byte[] data; }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    // a real HTTP POST; WEB_BASE_URL, where set, gives the scheme, host and port to send it to
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new();
        readonly HttpRequestMessage request;
        public bool isNetworkError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new();

        UnityWebRequest(string uri, WWWForm form)
        {
            var url = new UriBuilder(uri);
            string baseUrl = Environment.GetEnvironmentVariable("WEB_BASE_URL");
            if (!string.IsNullOrEmpty(baseUrl))
            {
                var target = new Uri(baseUrl);
                url.Scheme = target.Scheme;
                url.Host = target.Host;
                url.Port = target.Port;
            }
            request = new HttpRequestMessage(HttpMethod.Post, url.Uri) { Content = new FormUrlEncodedContent(form.fields) };
        }

        public static UnityWebRequest Post(string uri, WWWForm form) => new(uri, form);

        public void SetRequestHeader(string name, string value) => request.Headers.Add(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest() => new() { task = Send() };

        public void Dispose() => request.Dispose();

        async Task Send()
        {
            try
            {
                HttpResponseMessage response = await client.SendAsync(request);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception)
            {
                isNetworkError = true; // no answer came
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour { public bool interactable = true; }

    public class Text : Behaviour { public string text; }

    public class InputField : Behaviour { public string text = ""; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        static Scene active;
        /// <summary>
        /// Only the name is recorded: no object is unloaded and every script keeps running, unlike
        /// in Unity.
        /// </summary>
        public static void LoadScene(string sceneName) => active = new Scene { name = sceneName };
        public static Scene GetActiveScene() => active;
    }
}
