// Stand-in for the Unity engine (UnityEngine), written for this project: the members that src/ calls
// and that the console host needs. Engine plays Unity's player loop: messages, frames, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of the engine's objects; a missing one converts to false.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference converts to false here. Unity's operator also gives false for a
        /// destroyed object.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, and transform is typed RectTransform. In
            // Unity, a new GameObject gets a plain Transform.
            transform = AddComponent<RectTransform>();
            Engine.Roots.Add(this);
        }

        public RectTransform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// The first active object of that name in the scene, or null.
        /// </summary>
        public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Changed(!was);
            }
        }

        /// <summary>
        /// Sends Awake and OnEnable, or OnDisable, down a hierarchy whose activity changed.
        /// </summary>
        internal void Changed(bool active)
        {
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                b.Enabled(active);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Changed(active);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy)
            {
                b.Enabled(true);
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Searches this object, then its children depth first.
        /// </summary>
        public T GetComponentInChildren<T>() => Walk().SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        internal IEnumerable<GameObject> Walk() => new[] { this }.Concat(transform.children.ToArray().SelectMany(c => c.gameObject.Walk()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            if (parent)
            {
                parent.children.Remove(this);
            }
            else
            {
                Engine.Roots.Remove(gameObject);
            }
            parent = newParent;
            // A null parent throws here, while Unity's SetParent(null) makes the object a root.
            newParent.children.Add(this);
            if (was != gameObject.activeInHierarchy)
            {
                gameObject.Changed(!was);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Calls the message by name, private ones included, when the script has it.
        /// </summary>
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal void Enabled(bool active)
        {
            if (active && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            Send(active ? "OnEnable" : "OnDisable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine };
            Engine.Routines.Add(c);
            c.Resume();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;

        public void StopCoroutine(IEnumerator routine) => Engine.Routines.FindAll(c => c.routine == routine).ForEach(c => c.stopped = true);

        public void Invoke(string methodName, float time) => Engine.Invokes.Add((Time.time + time, this, methodName));
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal bool stopped;
        internal int frame;
        internal float resumeAt;

        /// <summary>
        /// Runs the routine to its next yield and notes when it may go on.
        /// </summary>
        internal void Resume()
        {
            if (stopped || !routine.MoveNext())
            {
                Engine.Routines.Remove(this);
                return;
            }
            frame = Engine.Frame;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// The player loop that the console host and the tests drive.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<(float at, MonoBehaviour target, string method)> Invokes = new List<(float, MonoBehaviour, string)>();
        internal static int Frame;

        public static bool Quitting { get; internal set; }

        /// <summary>
        /// Starts a clean engine: no objects, routines, calls or keys, and the clock at zero.
        /// </summary>
        public static void Reset()
        {
            Roots.Clear();
            Routines.Clear();
            Invokes.Clear();
            Input.Held.Clear();
            Time.time = 0;
            Quitting = false;
        }

        internal static IEnumerable<GameObject> All() => Roots.ToArray().SelectMany(r => r.Walk());

        internal static MonoBehaviour[] Behaviours() => All().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToArray();

        /// <summary>
        /// Runs one frame at Time.time, then moves the clock on by deltaTime.
        /// </summary>
        public static void Step(float deltaTime)
        {
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                // FixedUpdate runs exactly once each frame, just before Update. Unity runs it on a
                // fixed timestep, which may mean zero or several times in a frame.
                foreach (MonoBehaviour b in Behaviours().Where(b => b.started && b.gameObject.activeInHierarchy))
                {
                    b.Send(message);
                }
            }
            foreach (var call in Invokes.Where(c => c.at <= Time.time).ToArray())
            {
                Invokes.Remove(call);
                call.target.Send(call.method);
            }
            foreach (Coroutine c in Routines.ToArray())
            {
                if (c.stopped || (c.frame < Frame && c.resumeAt <= Time.time))
                {
                    c.Resume();
                }
            }
            Frame++;
            Time.time += deltaTime;
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z)
    {
        /// <summary>
        /// t is not clamped here, unlike Unity's Vector3.Lerp, which clamps t to the range 0 to 1.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }

    public record struct Color(float r, float g, float b, float a = 1);

    /// <summary>
    /// A rotation kept as the Euler angles, in degrees, that it was made from.
    /// </summary>
    public struct Quaternion
    {
        /// <summary>
        /// The angles are returned exactly as given. Unity's eulerAngles come back normalized to
        /// the range 0 to 360.
        /// </summary>
        public Vector3 eulerAngles;

        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    /// <summary>
    /// Values kept in a text file, one "key TAB value" a line, so that the next launch reads them.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a plain text file here, not in Unity's per-platform storage. Each get or
        /// set rereads the whole file.
        /// </summary>
        public static string FilePath = "PlayerPrefs.txt";

        private static Dictionary<string, float> Read()
        {
            return !File.Exists(FilePath) ? new Dictionary<string, float>() : File.ReadAllLines(FilePath)
                .Select(l => l.Split('\t')).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue) => Read().TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value)
        {
            Dictionary<string, float> prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "\t" + p.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        /// <summary>
        /// The keys that the host holds down.
        /// </summary>
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// Sends OnApplicationQuit once and ends the host's frame loop.
        /// </summary>
        public static void Quit()
        {
            if (!Engine.Quitting)
            {
                Engine.Quitting = true;
                foreach (MonoBehaviour b in Engine.Behaviours())
                {
                    b.Send("OnApplicationQuit");
                }
            }
        }

        /// <summary>
        /// This prints the URL instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Plays no sound.
    /// </summary>
    public class AudioSource : Component
    {
        public void Play()
        {
        }
    }
}
