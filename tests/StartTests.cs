/*
 * Checks start-up and analytics: the console program reaching Loaded, the calls made through
 * AndroidJavaObject to one native analytics class, the config switch that silences those calls,
 * and sharings saved to an ".analytics" file and uploaded at the next start. Bridge keeps the
 * recorded Java calls to that class and formats each as "method(args)". Share builds the scene,
 * waits for Loaded, queues an image change with iuid 3 and a sharing event, and lets one frame
 * deliver both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using UnityEngine;

using Xunit;

namespace Tests
{
    public class StartTests : AppTest
    {
        private static List<string> Bridge()
        {
            // string.Join turns the arguments into text, so a bool shows as "False" or "True".
            return AndroidJavaObject.Calls.Where(delegate(AndroidJavaCall c) { return c.Target.ClassName == "com.ixvalin.libeyesar.UMeng"; })
                .Select(delegate(AndroidJavaCall c) { return c.Method + "(" + string.Join(",", c.Args) + ")"; }).ToList();
        }

        [Fact]
        public void StartCommandPrintsTheApplicationReachingLoaded()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The finally restores the console and sets Debug.Writer back to standard error even
            // when Main fails.
            try
            {
                Assert.Equal(0, Example.Program.Main(new[] { "5" }));
            }
            finally
            {
                Console.SetOut(console);
                Debug.Writer = Console.Error;
            }
            Assert.Contains("application: Loaded", output.ToString());
        }

        [Fact]
        public void NativeAnalyticsBridgeGetsSessionAndEvents()
        {
            Example.Scene.Build();
            // Building the scene makes these four calls in this order.
            Assert.Equal(new[] { "register(standin-app-key,standin)", "setDebugMode(False)", "enableEncrypt(True)", "onResume()" }, Bridge());
            Frames(1);
            Host.SendApplicationPause(true);
            Host.SendApplicationPause(false);
            EventDispatcher.SendCommand(this, ApplicationCommand.AddAnalyticsEvent, "x");
            // Skip(4) drops the start-up calls. A pause and a resume become onPause and onResume,
            // and the command becomes onEvent.
            Assert.Equal(new[] { "onPause()", "onResume()", "onEvent(x)" }, Bridge().Skip(4));

            var data = new Dictionary<string, string> { { "id", "share" }, { "where", "wechat" } };
            EventDispatcher.SendCommand(this, ApplicationCommand.AddAnalyticsEventWithData, data);
            var call = AndroidJavaObject.Calls.Last();
            // With data, the last call passes the "id" value and a second Java object. That object
            // received exactly one put, holding the remaining pair, so "id" names the event and is
            // not put as an entry.
            Assert.Equal(new object[] { "share", call.Args[1] }, call.Args);
            var puts = AndroidJavaObject.Calls.Where(delegate(AndroidJavaCall c) { return c.Target == call.Args[1]; }).ToList();
            Assert.Equal(new object[] { "where", "wechat" }, puts.Single().Args);

            // Data without an "id" entry throws.
            Assert.Throws<InvalidOperationException>(delegate
            {
                EventDispatcher.SendCommand(this, ApplicationCommand.AddAnalyticsEventWithData, new Dictionary<string, string> { { "k", "v" } });
            });
        }

        [Fact]
        public void NothingReachesTheBridgeWhenItIsOff()
        {
            // With the switch set to false in the config, neither start-up, pause nor commands
            // reach the class.
            Host.ResourcesFolder = Resources("{ \"social.umeng.android.enabled\": false }");
            Example.Scene.Build();
            Frames(2);
            Host.SendApplicationPause(true);
            EventDispatcher.SendCommand(this, ApplicationCommand.AddAnalyticsEvent, "x");
            Assert.Empty(Bridge());
        }

        private void Share()
        {
            var main = Example.Scene.Build().GetComponent<MainViewModel>();
            Until(delegate { return main.ApplicationState == ApplicationState.Loaded; });
            EventDispatcher.QueueEvent(this, ApplicationEvent.CurrentImageChanged, new PublicImageData { iuid = 3 });
            EventDispatcher.QueueEvent(this, ApplicationEvent.SharingComplete, "wechat:image");
            Frames(1);
        }

        [Fact]
        public void SharingsAreRecordedThenUploadedAtTheNextStart()
        {
            // Away from UTC, a local time labelled GMT would be hours off.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // The zone is set around Share, so the sharing is stamped while local time is 8 hours
            // off UTC. "R" parses an RFC 1123 time labelled GMT, and the -1 to 60 second range
            // would catch that offset.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            var shared = DateTime.UtcNow;
            Share();
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            var file = Path.Combine(Application.persistentDataPath, ".analytics");
            Assert.True(File.Exists(file));

            Restart();
            // The restart uploads the saved sharing as one report, and the file is deleted
            // afterwards.
            Until(delegate { return Server.Analytics.Count == 1; });
            var sharing = Server.Analytics[0]["sharings"].Single();
            Assert.Equal(3, (int)sharing["iuid"]);
            Assert.Equal(1, (int)sharing["platform"]);
            Assert.Equal(1, (int)sharing["content_type"]);
            Assert.InRange((DateTime.ParseExact((string)sharing["shared_at"], "R", null) - shared).TotalSeconds, -1, 60);
            Until(delegate { return !File.Exists(file); });
        }

        [Fact]
        public void FailedUploadKeepsTheRecords()
        {
            Share();
            // With the server gone the upload fails: an error is logged and the file is kept for a
            // later start.
            Server.Dispose();
            var log = new StringWriter();
            Debug.Writer = log;
            Restart();
            Until(delegate { return log.ToString().Contains("[error]"); });
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, ".analytics")));
        }
    }
}
