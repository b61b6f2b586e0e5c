// Stand-in of the Unity engine (UnityEngine): the frame loop, coroutines, Time, Application and Debug.
// Host itself is the stand-in's own knob for the program that plays the engine's part (example, tests):
// it steps frames and names the folders and host addresses. Not part of the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<KeyValuePair<float, Object>> pending = new List<KeyValuePair<float, Object>>();
        internal static readonly Dictionary<string, string> addresses = new Dictionary<string, string>();
        private static bool _pauseSent;

        /// <summary>The folder Resources.Load reads (src/Resources).</summary>
        public static string ResourcesFolder;
        public static string PersistentDataPath;
        public static string TemporaryCachePath;
        public static float DeltaTime = 1f / 30f;

        /// <summary>Points a host name of the app's URLs at a local address such as 127.0.0.1:5000.</summary>
        public static void MapHost(string host, string address)
        {
            addresses[host] = address;
        }

        /// <summary>One frame: Start, OnApplicationPause(false) on the first frame, Update, coroutines, destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.time += DeltaTime;
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Invoke(behaviour, "Start");
                }
            }
            if (!_pauseSent)
            {
                _pauseSent = true;
                SendApplicationPause(false);
            }
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Invoke(behaviour, "Update");
                }
            }
            foreach (var behaviour in Behaviours())
            {
                var mono = behaviour as MonoBehaviour;
                if (mono != null && !mono.destroyed)
                {
                    mono.StepCoroutines();
                }
            }
            foreach (var item in pending.ToArray())
            {
                if (item.Key <= Time.time)
                {
                    pending.Remove(item);
                    if (!item.Value.destroyed)
                    {
                        item.Value.DestroyNow();
                    }
                }
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    Invoke(behaviour, "OnApplicationPause", paused);
                }
            }
        }

        /// <summary>Destroys every object and starts the clock again, as a new run of the app.</summary>
        public static void Reset()
        {
            foreach (var gameObject in objects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transform.parent == null)
                {
                    gameObject.DestroyNow();
                }
            }
            objects.Clear();
            pending.Clear();
            Resources.cache.Clear();
            AndroidJavaObject.Calls.Clear();
            Everyplay.Reset();
            Vuforia.CameraDevice.Reset();
            _pauseSent = false;
            Time.time = 0;
            Time.frameCount = 0;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pending.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        private static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var gameObject in objects.ToArray())
            {
                foreach (var component in gameObject.components.ToArray())
                {
                    var behaviour = component as Behaviour;
                    if (behaviour != null)
                    {
                        list.Add(behaviour);
                    }
                }
            }
            return list;
        }

        /// <summary>Calls a message method (any visibility, the most derived one); one returning IEnumerator runs as a coroutine.</summary>
        internal static bool Invoke(Behaviour target, string name, params object[] args)
        {
            MethodInfo method = null;
            for (var type = target.GetType(); type != null && method == null; type = type.BaseType)
            {
                foreach (var candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name == name && candidate.GetParameters().Length == args.Length)
                    {
                        method = candidate;
                        break;
                    }
                }
            }
            if (method == null)
            {
                return false;
            }
            try
            {
                var result = method.Invoke(target, args);
                var routine = result as IEnumerator;
                var mono = target as MonoBehaviour;
                if (routine != null && mono != null)
                {
                    mono.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }

    public class YieldInstruction
    { }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private AsyncOperation _waiting;
        private int _readyFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            _stack.Push(routine);
        }

        internal void Advance()
        {
            if (done || _readyFrame > Time.frameCount)
            {
                return;
            }
            if (_waiting != null)
            {
                if (!_waiting.isDone)
                {
                    return;
                }
                _waiting = null;
            }
            while (!done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    done = _stack.Count == 0;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator)
                {
                    _stack.Push((IEnumerator)current);
                    continue;
                }
                // null or an AsyncOperation: resume on a later frame.
                _waiting = current as AsyncOperation;
                // Any other yielded value, such as a Coroutine, also resumes on the next frame
                // here. Unity instead waits for a yielded Coroutine to finish.
                _readyFrame = Time.frameCount + 1;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool _isDone;

        public bool isDone
        {
            get { return _isDone; }
            internal set { _isDone = value; }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always Host.DeltaTime, a fixed step, unlike Unity, where it is the measured,
        /// scaled length of the last frame. Time.time likewise grows by exactly this step on each
        /// Host.Step.
        /// </summary>
        public static float deltaTime
        {
            get { return Host.DeltaTime; }
        }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Folder(Host.PersistentDataPath); }
        }

        public static string temporaryCachePath
        {
            get { return Folder(Host.TemporaryCachePath); }
        }

        /// <summary>False: the stand-in plays a phone.</summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>Writes a blank PNG of the screen's size (the stand-in renders nothing).</summary>
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Texture2D.BlankPng(Screen.width, Screen.height));
        }

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed, writable 720 by 1280 here, unlike Unity, where width and height are
        /// read-only and give the actual screen or window size.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class Debug
    {
        /// <summary>Where the log goes; the host may change it.</summary>
        public static TextWriter Writer = Console.Error;

        public static void Log(object message)
        {
            Writer.WriteLine("[log] " + message);
        }

        public static void LogWarning(object message)
        {
            Writer.WriteLine("[warning] " + message);
        }

        public static void LogError(object message)
        {
            Writer.WriteLine("[error] " + message);
        }

        public static void LogException(Exception exception)
        {
            Writer.WriteLine("[exception] " + exception);
        }
    }
}
