using System;
using System.IO;
using System.Threading;

using Ixvalin.ComponentModel;

using ReplacementServer;

using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part of a run: the replacement server on a free loopback port, the folders, the scene,
    /// and the frames. Usage: Example [frames]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            var stop = false;
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop = true;
            };

            using (var server = ApiServer.Start())
            {
                var data = Path.Combine(Path.GetTempPath(), "ixvalin-example");
                Host.MapHost("api.arservice.example", server.Address);
                Host.ResourcesFolder = FindResources();
                Host.PersistentDataPath = Path.Combine(data, "persistent");
                Host.TemporaryCachePath = Path.Combine(data, "cache");
                Debug.Writer = TextWriter.Null;

                var root = Scene.Build();
                Watch(root.GetComponent<MainViewModel>(), "application", "ApplicationState");
                Watch(root.GetComponentInChildren<ToastViewModel>(), "toast", "Content");

                for (var i = 0; i < frames && !stop; i++)
                {
                    Host.Step();
                    Thread.Sleep((int)(Host.DeltaTime * 1000));
                }
            }
            return 0;
        }

        /// <summary>Prints a line each time the named property changes.</summary>
        private static void Watch(ViewModel model, string label, string property)
        {
            model.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == property)
                {
                    Console.WriteLine("{0}: {1}", label, sender.GetType().GetProperty(property).GetValue(sender));
                }
            };
        }

        /// <summary>src/Resources, found upwards from the program's folder.</summary>
        private static string FindResources()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "src", "Resources");
                if (Directory.Exists(path))
                {
                    return path;
                }
            }
            throw new DirectoryNotFoundException("src/Resources");
        }
    }
}
