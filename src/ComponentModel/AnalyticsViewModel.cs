/*
 * Bridges analytics calls to a native Android class through JNI, and keeps a local log of share
 * events that it uploads when the application reaches the Loaded state. Configurable fields decide
 * whether the native wrappers run at all and whether sharing is logged; in the editor Awake
 * switches the native side off, so every wrapper returns at once. Awake registers with the key and
 * channel and resumes the session, and OnApplicationPause then alternates pause and resume.
 * SharingComplete appends a binary record tied to the image last reported by CurrentImageChanged,
 * and SendAnalytics reads all records back, posts them as JSON with device details and deletes the
 * file after a completed request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Analytics support
    /// </summary>
    public abstract class AnalyticsViewModel : VuforiaViewModel
    {
        /// <summary>
        /// File name under persistentDataPath that holds share records between runs; it grows by
        /// one record per logged share until an upload completes.
        /// </summary>
        private const string AnalyticsCache = ".analytics";

        private const string Platform = "android";

        private PublicImageData _image;

        // Configuration properties
        [Configurable("social.umeng.android.enabled")]
        private bool _enabled;

        [Configurable("social.umeng.android.key")]
        private string _key;

        [Configurable("social.umeng.android.channel")]
        private string _channel;

        /// <summary>
        /// Controls the share log alone: when false, OnShared writes nothing and no upload starts
        /// on Loaded, independent of the native switch.
        /// </summary>
        [Configurable("analytics", false)]
        private bool _analytics;

        // Private members
        private bool _initialized;

        #region Implementing MonoBehaviour

        /// <summary>
        /// The native calls come after base.Awake(), and the editor override of _enabled comes
        /// before them, so in the editor every one of them returns without touching the Android
        /// classes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (Application.isEditor)
            {
                _enabled = false;
            }

            Register(_key, _channel);
            SetDebugMode(false);
            EnableEncrypt(true);

            OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Ends the native session when this component is destroyed; like every wrapper it does
            // nothing while the native switch is off.
            OnKillProcess();
        }

        #endregion Implementing MonoBehaviour

        #region Controllers

        /// <summary>
        /// Awake has already called OnResume, so the first pause callback only sets _initialized
        /// and is otherwise ignored. Every later callback maps paused=true to OnPause and
        /// paused=false to OnResume.
        /// </summary>
        protected virtual void OnApplicationPause(bool paused)
        {
            if (!_initialized)
            {
                _initialized = true;
                return;
            }

            if (paused)
            {
                OnPause();
            }
            else
            {
                OnResume();
            }
        }

        #endregion Controllers

        #region UMeng API wrappers

        protected void Register(string key, string channel)
        {
            if (!_enabled)
            {
                return;
            }

            // Each wrapper looks up the Java class anew, reads its static "instance" field and
            // calls a method by name with the given arguments, so every name written here must
            // match the Java side exactly.
            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("register", key, channel);
        }

        protected void OnResume()
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onResume");
        }

        protected void OnPause()
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onPause");
        }

        protected void SetSessionContinueMillis(long interval)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("setSessionContinueMillis", interval);
        }

        protected void OnKillProcess()
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onKillProcess");
        }

        protected void OnProfileSignIn(string id)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignIn", id);
        }

        protected void OnProfileSignIn(string provider, string id)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignIn", provider, id);
        }

        protected void OnProfileSignOff()
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignOff");
        }

        protected void OpenActivityDurationTrack(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("openActivityDurationTrack", enabled);
        }

        protected void OnPageStart(string page)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onPageStart", page);
        }

        protected void OnPageEnd(string page)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onPageEnd", page);
        }

        protected void EnableEncrypt(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("enableEncrypt", enabled);
        }

        /// <summary>
        /// Simple event by id, bound to the AddAnalyticsEvent command, so a command carrying a
        /// string argument reaches the native onEvent directly.
        /// </summary>
        [EventCallback(ApplicationCommand.AddAnalyticsEvent)]
        protected void OnEvent(string id)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onEvent", id);
        }

        [EventCallback(ApplicationCommand.AddAnalyticsEventWithData)]
        protected void OnEvent(IDictionary<string, string> dict)
        {
            if (!_enabled)
            {
                return;
            }

            // The id check comes only after the enabled check. With the native side off, a
            // dictionary without "id" is accepted silently; with it on, the missing key throws.
            if (!dict.ContainsKey("id"))
            {
                throw new InvalidOperationException("No event key specified");
            }

            var id = dict["id"];
            // Removes "id" from the caller's dictionary, so afterwards it holds only the
            // attributes. For example, {"id":"share","via":"menu"} sends onEvent("share",
            // {via=menu}) and leaves {"via":"menu"} behind.
            dict.Remove("id");

            var hash = new AndroidJavaObject("java.util.HashMap");
            foreach (var item in dict)
            {
                if (item.Key != "id")
                {
                    hash.Call("put", new object[] { item.Key, item.Value });
                }
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onEvent", id, hash);
        }

        protected void SetDebugMode(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("setDebugMode", enabled);
        }

        protected void SetBackgroundTask(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }
        }

        [Obsolete]
        protected void OnSocialEvent(AnalyticsPlatform platform, string id)
        {
            if (!_enabled)
            {
                return;
            }

            var wrapper = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            // The enum is passed to Java as its underlying int value.
            wrapper.GetStatic<AndroidJavaObject>("instance").Call("onSocialEvent", (int)platform, id);
        }

        #endregion UMeng API wrappers

        #region Ixvalin extensions

        [EventCallback(ApplicationEvent.SharingComplete)]
        protected void OnShared(string platform)
        {
            // Nothing is logged while the share log is off, while the platform string is empty, or
            // until a CurrentImageChanged event has supplied an image.
            if (!_analytics || _image == null || string.IsNullOrEmpty(platform))
            {
                return;
            }

            var path = Path.Combine(Application.persistentDataPath, AnalyticsCache);
            // The platform string is split on ':', and its first two pieces are written as
            // platform name and content type, so a value shaped like "wechat:image" is expected.
            var items = platform.Split(':');
            try
            {
                // Append mode adds one record per call after any earlier ones. The field order
                // here must match the reads in SendAnalytics, which expect an Int32 followed by
                // three length-prefixed strings.
                using (var writer = new BinaryWriter(File.Open(path, FileMode.Append, FileAccess.Write)))
                {
                    writer.Write(_image.iuid);
                    writer.Write(items[0]);
                    writer.Write(items[1]);
                    // "R" gives the RFC 1123 pattern, which labels the time GMT without converting it.
                    writer.Write(DateTime.UtcNow.ToString("R"));
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [EventCallback(ApplicationEvent.CurrentImageChanged)]
        protected void OnCurrentImageChanged(PublicImageData image)
        {
            // Only the latest image is kept, and each share is attributed to whatever image was
            // current when SharingComplete arrives.
            _image = image;
        }

        protected override void OnApplicationStateChanged(ApplicationState state)
        {
            base.OnApplicationStateChanged(state);

            switch (state)
            {
                // An upload starts each time the state becomes Loaded, which the ApplicationState
                // setter raises only on an actual change.
                case ApplicationState.Loaded:
                    if (_analytics)
                    {
                        StartCoroutine(SendAnalytics());
                    }
                    break;
            }
        }

        private IEnumerator SendAnalytics()
        {
            var path = Path.Combine(Application.persistentDataPath, AnalyticsCache);
            var array = new JArray();

            // No file means no shares have been logged since the last completed upload, so nothing
            // is sent.
            if (!File.Exists(path))
            {
                yield break;
            }

            try
            {
                using (var reader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read)))
                {
                    // PeekChar returns -1 at the end of the stream, so the loop reads whole
                    // records until the file is used up. Any read exception is logged and ends the
                    // coroutine, leaving the file in place.
                    while (reader.PeekChar() != -1)
                    {
                        int id = reader.ReadInt32();
                        string platformName = reader.ReadString();
                        string contentType = reader.ReadString();
                        string time = reader.ReadString();

                        // Only exact matches get code 1 and every other value maps to 2. So
                        // "wechat:video" becomes platform 1 and content_type 2, while "mail:image"
                        // becomes platform 2 and content_type 1.
                        int platformCode = platformName == "wechat" ? 1 : 2;
                        int contentCode = contentType == "image" ? 1 : 2;

                        array.Add(new JObject(
                            new JProperty("iuid", id),
                            new JProperty("platform", platformCode),
                            new JProperty("content_type", contentCode),
                            new JProperty("shared_at", time)
                            ));
                    }
                }
            }
            catch (Exception error)
            {
                Debug.LogException(error);
                yield break;
            }

            // The body pairs a device description taken from SystemInfo with the "sharings" array,
            // which is empty if the file existed but held no records.
            var analytics = new JObject(
                new JProperty("device", new JObject(
                    new JProperty("uuid", SystemInfo.deviceUniqueIdentifier),
                    new JProperty("model", SystemInfo.deviceModel),
                    new JProperty("name", SystemInfo.deviceName),
                    new JProperty("type", SystemInfo.deviceType.ToString()),
                    new JProperty("os", SystemInfo.operatingSystem),
                    new JProperty("processor_type", SystemInfo.processorType),
                    new JProperty("processor_count", SystemInfo.processorCount),
                    new JProperty("graphics_type", SystemInfo.graphicsDeviceType.ToString()),
                    new JProperty("graphics_vendor", SystemInfo.graphicsDeviceVendor)
                    )),
                new JProperty("sharings", array));

            using (var request = new SendAnalytics(analytics.ToString()))
            {
                yield return request;

                // An incomplete request ends the coroutine before the delete below. The records
                // then stay on disk and are sent again on the next Loaded state, together with any
                // added in the meantime.
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    yield break;
                }
            }

            try
            {
                // A failed delete is only logged, and the records that remain on disk are uploaded
                // again next time.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        #endregion Ixvalin extensions
    } // AnalyticsViewModel
} // Ixvalin.ComponentModel
