// A plain stand-in of the Unity engine, not Unity: only what the scripts in src/, common.TimerUtils and the
// example call. Engine.Run is the player loop in real time; nothing is drawn, and Graphics.Blit copies pixels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class Object
    {
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.All)
                foreach (MonoBehaviour behaviour in go.Behaviours)
                    if (behaviour is T found) return found;
            return null;
        }

        /// <summary>The GameObject leaves the player loop and its behaviours get OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy takes effect at the end of the frame, but here the GameObject leaves
            // the loop and gets OnDestroy at once. Unity would also remove a component passed in,
            // but this stub ignores any argument that is not a GameObject.
            if (obj is GameObject go && GameObject.All.Remove(go))
                foreach (MonoBehaviour behaviour in go.Behaviours) behaviour.Send("OnDestroy");
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T behaviour = new T();
            behaviour.gameObject = this;
            Behaviours.Add(behaviour);
            behaviour.Send("Awake");
            return behaviour;
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool started;
        readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>Runs the routine to its first yield at once; the player loop resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        internal void ResumeCoroutines()
        {
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                object wait = routine.Current;
                if (wait is WaitForSeconds seconds && Time.now < seconds.until) continue;
                if (wait is UnityWebRequestAsyncOperation operation && !operation.isDone) continue;
                if (!routine.MoveNext()) coroutines.Remove(routine);
            }
        }

        /// <summary>Calls a message such as Update by name, private ones too, when the behaviour has it.</summary>
        internal void Send(string message, params object[] args)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
        }
    }

    public class WaitForSeconds
    {
        internal readonly double until;
        public WaitForSeconds(float seconds) { until = Time.now + seconds; }
    }

    public static class Time
    {
        internal static double now;
        public static float deltaTime { get; internal set; }
    }

    public static class Engine
    {
        /// <summary>What the camera renders (filled by the caller), and the screen it is shown on.</summary>
        public static readonly RenderTexture Frame = new RenderTexture(16, 9), Screen = new RenderTexture(16, 9);

        /// <summary>Runs about 60 frames a second while running() holds: Start/Update, coroutines, OnRenderImage.</summary>
        public static void Run(Func<bool> running)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (running())
            {
                Behave(behaviour =>
                {
                    if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
                    behaviour.Send("Update");
                });
                Behave(behaviour => behaviour.ResumeCoroutines());
                Behave(behaviour => behaviour.Send("OnRenderImage", Frame, Screen));
                Thread.Sleep(16);
                double seconds = clock.Elapsed.TotalSeconds;
                clock.Restart();
                Time.deltaTime = (float)seconds;
                Time.now += seconds;
            }
        }

        static void Behave(Action<MonoBehaviour> action)
        {
            foreach (GameObject go in GameObject.All.ToArray())
                foreach (MonoBehaviour behaviour in go.Behaviours.ToArray())
                    if (GameObject.All.Contains(go)) action(behaviour);
        }
    }

    public static class Application
    {
        /// <summary>
        /// This is the entry assembly's version, or null when there is none, where Unity gives the
        /// version set in the player settings.
        /// </summary>
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>A placeholder: no shader runs.</summary>
    public class Material : Object { }

    public class RenderTexture : Object
    {
        public readonly int[] pixels;
        public RenderTexture(int width, int height) { pixels = new int[width * height]; }
    }

    public static class Graphics
    {
        /// <summary>
        /// The material is ignored and the source pixels are copied as they are, where Unity draws
        /// the source through the material's shader.
        /// </summary>
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat) => source.pixels.CopyTo(dest.pixels, 0);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal virtual void Receive(byte[] body) { }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        readonly bool append;

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path;
            this.append = append;
        }

        internal override void Receive(byte[] body)
        {
            using (FileStream file = new FileStream(path, append ? FileMode.Append : FileMode.Create)) file.Write(body);
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task task;
        public bool isDone => task.IsCompleted;
    }

    /// <summary>A real GET through HttpClient.</summary>
    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url);

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Fetch() };

        async Task Fetch()
        {
            try
            {
                downloadHandler?.Receive(await client.GetByteArrayAsync(url));
            }
            catch (Exception err)
            {
                error = err.Message;
            }
        }
    }
}
