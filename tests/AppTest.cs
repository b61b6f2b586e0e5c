using System;
using System.IO;
using System.Reflection;
using System.Threading;

using Ixvalin.ComponentModel;

using ReplacementServer;

using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test is a fresh start of the app: clean engine and static state, its own data folders and
    /// its own replacement server, mapped as the example maps it.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly ApiServer Server;
        protected readonly string Data;

        protected AppTest()
        {
            Host.Reset();
            ResetStatics();
            Data = Path.Combine(Path.GetTempPath(), "ixvalin-test-" + Guid.NewGuid().ToString("N"));
            Host.ResourcesFolder = Resources(null);
            Host.PersistentDataPath = Path.Combine(Data, "persistent");
            Host.TemporaryCachePath = Path.Combine(Data, "cache");
            Server = ApiServer.Start();
            Host.MapHost("api.arservice.example", Server.Address);
            Host.MapHost("files.arservice.example", Server.Address);
        }

        public void Dispose()
        {
            Debug.Writer = Console.Error;
            Host.Reset();
            Server.Dispose();
            if (Directory.Exists(Data))
            {
                Directory.Delete(Data, true);
            }
        }

        /// <summary>Quits the app and starts it again on the same data folders and server.</summary>
        protected static GameObject Restart()
        {
            Host.Reset();
            ResetStatics();
            return Example.Scene.Build();
        }

        /// <summary>Writes the remembered user alice as the app stores her.</summary>
        protected static void RememberAlice(DateTime expiration, string token)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(Application.persistentDataPath, ".userdata"))))
            {
                writer.Write("1.0");
                writer.Write(expiration.ToBinary());
                writer.Write(token);
                writer.Write(1);
                writer.Write("alice");
                writer.Write("alice@example.com");
            }
        }

        protected static void Until(Func<bool> condition)
        {
            AppTestFrames.Until(condition);
        }

        protected static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Host.Step();
            }
        }

        /// <summary>src/Resources, or a copy of it whose settings have the given keys changed.</summary>
        protected string Resources(string settings)
        {
            var source = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "src", "Resources")))
            {
                source = Path.GetDirectoryName(source.TrimEnd('/'));
            }
            source = Path.Combine(source, "src", "Resources");
            if (settings == null)
            {
                return source;
            }
            var copy = Path.Combine(Data, "resources");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(copy, "settings.json")));
            json.Merge(Newtonsoft.Json.Linq.JObject.Parse(settings));
            File.WriteAllText(Path.Combine(copy, "settings.json"), json.ToString());
            return copy;
        }

        /// <summary>Static fields of the app start from their defaults, as in a new process.</summary>
        private static void ResetStatics()
        {
            foreach (var type in typeof(ViewModel).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                }
            }
        }
    }
}

namespace Tests
{
    using System.Collections;
    using System.Threading;

    public static class AppTestFrames
    {
        /// <summary>Steps frames until the condition holds (web requests take real time).</summary>
        public static void Until(Func<bool> condition)
        {
            for (var i = 0; i < 2000 && !condition(); i++)
            {
                Host.Step();
                Thread.Sleep(1);
            }
            Xunit.Assert.True(condition(), "condition not reached");
        }
    }

    /// <summary>Runs a request or download as a coroutine until it ends.</summary>
    public sealed class Runner : MonoBehaviour
    {
        public static void Await(IEnumerator routine)
        {
            var done = false;
            new GameObject("runner").AddComponent<Runner>().StartCoroutine(Wrap(routine, delegate { done = true; }));
            AppTestFrames.Until(delegate { return done; });
        }

        private static IEnumerator Wrap(IEnumerator routine, Action onDone)
        {
            yield return routine;
            onDone();
        }
    }
}
