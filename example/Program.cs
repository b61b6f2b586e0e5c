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
    /// and the frames. Usage: Example [frames] [target-id@frame]: from that frame on the camera sees the
    /// recognition target with that id, and the target is in view.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            var target = args.Length > 1 ? args[1].Split('@') : new[] { string.Empty, "0" };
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
                Host.MapHost("files.arservice.example", server.Address);
                Host.ResourcesFolder = FindResources();
                Host.PersistentDataPath = Path.Combine(data, "persistent");
                Host.TemporaryCachePath = Path.Combine(data, "cache");
                Debug.Writer = TextWriter.Null;

                var root = Scene.Build();
                Watch(root.GetComponent<MainViewModel>(), "application", "ApplicationState");
                Watch(root.GetComponentInChildren<ToastViewModel>(), "toast", "Content");
                var reco = root.GetComponentInChildren<CloudRecoViewModel>();
                Watch(reco, "camera", "VuforiaState");
                Watch(reco, "content", "TargetState");
                Watch(root.GetComponentInChildren<TrackedViewModel>(), "albums", "Searches");
                Watch(root.GetComponentInChildren<PopupViewModel>(), "popup", "Popup");

                for (var i = 0; i < frames && !stop; i++)
                {
                    if (target[0].Length > 0 && i >= int.Parse(target[1]))
                    {
                        Sees(root, target[0]);
                    }
                    Host.Step();
                    Thread.Sleep((int)(Host.DeltaTime * 1000));
                }
            }
            return 0;
        }

        /// <summary>The camera sees the target until it is recognised; the target is in view.</summary>
        private static void Sees(GameObject root, string target)
        {
            var reco = root.GetComponentInChildren<Vuforia.CloudRecoBehaviour>();
            if (reco.CloudRecoEnabled)
            {
                reco.Sees(target);
            }
            foreach (var image in UnityEngine.Object.FindObjectsOfType<Vuforia.ImageTargetBehaviour>())
            {
                image.SetTracked(true);
            }
        }

        /// <summary>Prints a line each time the named property shows another value.</summary>
        private static void Watch(ViewModel model, string label, string property)
        {
            string shown = null;
            model.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName != property)
                {
                    return;
                }
                var text = Text(sender.GetType().GetProperty(property).GetValue(sender));
                if (text != shown)
                {
                    shown = text;
                    Console.WriteLine("{0}: {1}", label, text);
                }
            };
        }

        /// <summary>A value as a user sees it: names of albums, a popup's message.</summary>
        private static string Text(object value)
        {
            var searches = value as Ixvalin.WebApi.ImageSearchData[];
            if (searches != null)
            {
                return string.Join(", ", Array.ConvertAll(searches, delegate(Ixvalin.WebApi.ImageSearchData s) { return s.album.name + " / " + s.image.name; }));
            }
            var popup = value as PopupContext;
            return popup != null ? popup.Message : Convert.ToString(value);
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
