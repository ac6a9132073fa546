// Stand-in for the rest of UnityEngine that the game calls: Time, Input (fed each frame), Camera, AudioListener,
// Animator, LineRenderer, AudioSource, Gizmos (nothing to draw), Cursor, Debug (to the console), Application,
// PlayerPrefs (kept in a file under persistentDataPath) and Canvas.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Time here counts frames at a fixed 60 per second, so time is frameCount / 60 and
        /// deltaTime never varies, unlike Unity's measured times.
        /// </summary>
        public static int frameCount { get; internal set; }
        public static float time => frameCount / 60f;
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 1f / 60f;
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Space, Tab, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static float mouseX, mouseY;

        internal static void Clear()
        {
            held = new HashSet<KeyCode>();
            previous = new HashSet<KeyCode>();
            mouseX = mouseY = 0f;
        }

        internal static void NextFrame(IEnumerable<KeyCode> keys, float x, float y)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
            mouseX = x;
            mouseY = y;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        static float Pair(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) =>
            (GetKey(plus) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus) || GetKey(minus2) ? 1f : 0f);

        /// <summary>
        /// Keyboard axes jump straight between -1, 0 and 1 here, without the smoothing Unity's
        /// default input settings give.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Pair(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical":
                    return Pair(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X":
                    return mouseX;
                case "Mouse Y":
                    return mouseY;
                default:
                    throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// The viewport point is ignored: the ray always starts at the camera and points along its
        /// forward, whereas Unity aims it through that point.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
    }

    public class AudioListener : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Component
    {
        public bool enabled = true;
        [NonSerialized] public Material material = new Material();
        [NonSerialized] readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;

        /// <summary>
        /// Nothing is played here, so time stays wherever it was set, unlike Unity, where it
        /// advances during playback.
        /// </summary>
        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static Action<string> output = Console.WriteLine;

        public static void Log(object message) => output($"{message}");
        public static void LogWarning(object message) => output($"Warning: {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => output($"Error: {message}");
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GoidaGame");

        // Unity makes this folder exist before any script runs.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }

        public static bool isPlaying => Engine.isRunning;

        public static void Quit() => Engine.RequestQuit();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() => values = null;

        static Dictionary<string, string> Values =>
            values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}
