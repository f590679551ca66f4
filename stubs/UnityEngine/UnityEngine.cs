// Stand-in for the Unity engine (UnityEngine.dll): only the members that the SDK, the notification helper,
// the example and the tests call. The engine owns the frame loop, so the host runs frames with MonoBehaviour.RunFrame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly HashSet<Object> kept = new HashSet<Object>();

        public string name { get; set; }

        public static void DontDestroyOnLoad(Object target)
        {
            // Only recorded here for EndSceneCoroutines, unlike Unity, where it keeps the object
            // alive through scene loads.
            kept.Add(target);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;

            // Only Awake is called, at once; unlike Unity, OnEnable and Start are never called
            // here.
            MethodInfo awake = componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null) awake.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour : Component
    {
        static readonly List<Routine> running = new List<Routine>();

        class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public AsyncOperation waiting;
            public bool done;

            // Runs to the next yield that waits: null waits a frame, an IEnumerator runs nested, an operation until it is done.
            public void Step()
            {
                while (done == false && stack.Count > 0)
                {
                    if (waiting != null && waiting.isDone == false) return;
                    waiting = null;

                    IEnumerator top = stack.Peek();
                    try
                    {
                        if (top.MoveNext() == false)
                        {
                            stack.Pop();
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                        break;
                    }

                    if (top.Current is IEnumerator nested) stack.Push(nested);
                    else if (top.Current is AsyncOperation operation) waiting = operation;
                    else return;
                }
                done = true;
            }
        }

        /// <summary>
        /// Returns void, unlike Unity, whose StartCoroutine returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Routine started = new Routine() { owner = this };
            started.stack.Push(routine);
            running.Add(started);
            started.Step();
        }

        // One frame of the engine: steps every running coroutine once; true while any is left.
        public static bool RunFrame()
        {
            Thread.Sleep(1);
            foreach (Routine routine in running.ToArray())
            {
                routine.Step();
            }
            running.RemoveAll(routine => routine.done);
            return running.Count > 0;
        }

        internal static void EndSceneCoroutines()
        {
            foreach (Routine routine in running)
            {
                if (kept.Contains(routine.owner) == false && kept.Contains(routine.owner.gameObject) == false) routine.done = true;
            }
        }
    }

    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public object Current { get { return null; } }
        public bool MoveNext() { return predicate() == false; }
        public void Reset() { }
    }

    public class AsyncOperation
    {
        internal Task task;

        public bool isDone { get { return task.IsCompleted; } }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// Values live only in memory for the process, unlike Unity, which saves PlayerPrefs to
        /// disk.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return strings.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            strings[key] = value;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }

        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android,
    }

    public enum SystemLanguage
    {
        ChineseSimplified,
        ChineseTraditional,
        English,
        Japanese,
        Korean,
    }

    public static class Application
    {
        // As on the game's phone.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }

        public static void OpenURL(string url)
        {
            // Only logs the URL, unlike Unity, which hands it to the device to open.
            Debug.Log("Application.OpenURL " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    // A Java class on the phone: each static call is logged with its class, method and arguments.
    public class AndroidJavaClass : IDisposable
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaClass " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Objects not kept by DontDestroyOnLoad go with the old scene, and their coroutines with them.
        public static void LoadScene(string sceneName)
        {
            // No scene is loaded and no object is destroyed here, unlike Unity.
            Debug.Log("SceneManager.LoadScene " + sceneName);
            MonoBehaviour.EndSceneCoroutines();
        }
    }
}
