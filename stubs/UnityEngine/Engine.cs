// Stand-in for the Unity engine (not here): GameObjects and components with their messages, scenes
// run a frame at a time by SceneManager.RunFrame, and the player services that the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.SceneManagement;
using N = System.Numerics;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public virtual string name { get; set; }

        // Looked up in the active scene only: each window is its own player.
        public static T FindObjectOfType<T>() =>
            SceneManager.GetActiveScene().GameObjects().Where(g => g.activeInHierarchy)
                .Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Scene scene = SceneManager.GetActiveScene();
        public readonly Transform transform;
        public GameObject gameObject => this;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            scene.roots.Add(this);
        }

        /// <summary>
        /// Only Awake is sent, and only to behaviours that become active for the first time. Unity
        /// also sends OnEnable and OnDisable as the object turns on and off.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>()) behaviour.Wake();
        }

        /// <summary>
        /// A new behaviour gets Awake here only if its object is active. Unity would also send
        /// OnEnable.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            (component as Behaviour)?.Wake();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Components on inactive objects are returned too. Unity's GetComponentsInChildren with no
        /// argument leaves out inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, which Unity's
        /// enabled property does.
        /// </summary>
        public bool enabled = true;
        internal bool awoken, started;

        // Awake comes once, when the object is first active in the hierarchy.
        internal void Wake()
        {
            if (awoken || !gameObject.activeInHierarchy) return;
            awoken = true;
            Send("Awake");
        }

        internal void Send(string message)
        {
            try { GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));

        internal N.Matrix4x4 World => N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation)
            * N.Matrix4x4.CreateTranslation(localPosition) * (_parent?.World ?? N.Matrix4x4.Identity);

        // As in Unity, the object keeps its place in the world when it changes parent.
        public Transform parent
        {
            get => _parent;
            set
            {
                N.Matrix4x4 world = World;
                if (_parent == null) gameObject.scene.roots.Remove(gameObject); else _parent.children.Remove(this);
                _parent = value;
                if (value == null) gameObject.scene.roots.Add(gameObject); else value.children.Add(this);
                N.Matrix4x4.Invert(value?.World ?? N.Matrix4x4.Identity, out N.Matrix4x4 toParent);
                N.Matrix4x4.Decompose(world * toParent, out N.Vector3 scale, out N.Quaternion rotation, out N.Vector3 position);
                (localScale, localRotation, localPosition) = (scale, rotation, position);
            }
        }

        public Vector3 position
        {
            get => World.Translation;
            set
            {
                N.Matrix4x4.Invert(_parent?.World ?? N.Matrix4x4.Identity, out N.Matrix4x4 toParent);
                localPosition = N.Vector3.Transform(value, toParent);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 point) => N.Vector3.Transform(point, World);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        /// <summary>
        /// The Camera's own enabled flag is not checked here. Unity's main takes only an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => SceneManager.GetActiveScene().GameObjects()
            .FirstOrDefault(g => g.activeInHierarchy && g.tag == "MainCamera")?.GetComponent<Camera>();
    }

    public class Light : Behaviour { public float intensity = 1; }
    public class Sprite : Object { }
    public class Mesh : Object { public Vector3[] vertices; }
    public class MeshFilter : Component { public Mesh mesh; }

    public class AnimationClip : Object { public float length; }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1;
        public bool enabled;
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip;

        public AnimationState this[string name] => states.TryGetValue(name, out AnimationState state) ? state : null;
        public IEnumerator GetEnumerator() => states.Values.GetEnumerator();
        public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState { clip = clip, name = newName };

        // Plays clip and stops the others; a clip that is already playing goes on from where it is.
        public bool Play()
        {
            foreach (AnimationState state in states.Values)
            {
                bool chosen = state.name == clip.name;
                if (!chosen || !state.enabled) state.time = 0;
                state.enabled = chosen;
            }
            return states.ContainsKey(clip.name);
        }

        private void Start()
        {
            if (clip != null) Play();
        }

        private void Update()
        {
            // Only each state's time moves and no object is animated. Unity samples the playing
            // clips onto the transforms.
            foreach (AnimationState state in states.Values.Where(s => s.enabled)) state.time += Time.deltaTime * state.speed;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Each line goes to the console with the active scene's name in brackets. Unity writes to
        /// its log without that prefix.
        /// </summary>
        public static void Log(object message) => Console.WriteLine($"[{SceneManager.GetActiveScene()?.name}] {message}");
        public static void LogWarning(object message) => Log("warning: " + message);
        public static void LogError(object message) => Log("error: " + message);
        public static void LogException(Exception exception) => Log("exception: " + exception);
    }

    public static class Application
    {
        /// <summary>
        /// Always false here; Unity gives true when run in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static int targetFrameRate = 60;
        /// <summary>
        /// Writes "open " and the address to the console instead of opening a browser as Unity
        /// does. The tests read that line.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open " + url);
    }

    public static class Screen
    {
        // The host's console has no window to resize.
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Time
    {
        /// <summary>
        /// Frame time is not measured here: at the default of 60, each frame counts as 1/60 s
        /// whatever time it took. Unity reports the measured frame time.
        /// </summary>
        public static float deltaTime => 1f / Application.targetFrameRate;
    }

    public static class PlayerPrefs
    {
        private static string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ModelViewer", "PlayerPrefs.txt");
        private static Dictionary<string, int> ints;

        // The file the preferences persist to; the tests point it at their own.
        public static string path { get => _path; set { _path = value; ints = null; } }

        private static Dictionary<string, int> Ints => ints ??= File.Exists(_path)
            ? File.ReadAllLines(_path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Ints.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Ints[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, Ints.Select(p => p.Key + "=" + p.Value));
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    [Serializable]
    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    // The host sets the mouse; a button's down or up and the scroll hold for the next frame only.
    public static class Input
    {
        private static readonly bool[] held = new bool[5], down = new bool[5], up = new bool[5];
        public static Vector3 mousePosition;
        public static float scrollWheel;

        // This host has no touch screen.
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        /// <summary>
        /// Every axis but the scroll wheel gives 0. Unity reads the other axes from its input
        /// settings and throws for an undefined name.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0;
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];

        public static void SetMouseButton(int button, bool pressed)
        {
            if (held[button] != pressed) (pressed ? down : up)[button] = true;
            held[button] = pressed;
        }

        internal static void EndFrame()
        {
            Array.Clear(down);
            Array.Clear(up);
            scrollWheel = 0;
        }
    }

    // Public and [SerializeField] fields only, never properties, as Unity's serializer.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj, obj.GetType()).ToJsonString();
        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        private static IEnumerable<FieldInfo> Fields(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)));

        private static JsonNode Write(object value, Type type)
        {
            if (type.IsEnum) return Convert.ToInt32(value);
            if (type.IsPrimitive || type == typeof(string)) return JsonSerializer.SerializeToNode(value ?? "", type);
            Type element = type.GetElementType();
            if (type.IsArray) return new JsonArray(((Array)value ?? Array.CreateInstance(element, 0)).Cast<object>().Select(v => Write(v, element)).ToArray());
            // A null object is written as a default instance, as Unity writes a [Serializable] class.
            value ??= Activator.CreateInstance(type);
            var node = new JsonObject();
            foreach (FieldInfo field in Fields(type)) node[field.Name] = Write(field.GetValue(value), field.FieldType);
            return node;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, (int)node);
            if (type.IsPrimitive || type == typeof(string)) return node.Deserialize(type);
            if (type.IsArray)
            {
                JsonArray items = node.AsArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], type.GetElementType()), i);
                return array;
            }
            object obj = Activator.CreateInstance(type);
            foreach (FieldInfo field in Fields(type))
            {
                if (node[field.Name] is JsonNode child) field.SetValue(obj, Read(child, field.FieldType));
            }
            return obj;
        }
    }
}
