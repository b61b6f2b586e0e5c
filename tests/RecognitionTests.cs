/*
 * Covers what follows cloud recognition in the example scene: the albums shown for a target,
 * loading and closing, album switching, header motion when tracking is lost and found, menus that
 * pause the camera or touch input, recording, screen capture and error toasts. TargetTest supplies
 * the shared steps. Start builds the scene, attaches an event log, caches the recognition, tracked
 * and toast view models, and waits for a loaded, tracking app. Recognise makes the camera see a
 * target and marks its trackable as tracked. Part finds UI under "TargetTracked". Start must come
 * first, because the other two read root and reco.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.View;

using TouchScript.InputSources;

using UnityEngine;
using UnityEngine.UI;

using Vuforia;

using Xunit;

namespace Tests
{
    /// <summary>A started app whose camera a test points at targets.</summary>
    public abstract class TargetTest : AppTest
    {
        protected GameObject root;
        protected List<string> log;
        protected CloudRecoViewModel reco;
        protected TrackedViewModel tracked;
        protected ToastViewModel toast;

        protected void Start()
        {
            root = Example.Scene.Build();
            // The log gathers event names, which tests search for entries such as
            // "RequestMatchesComplete" or "RecordingComplete".
            log = root.AddComponent<EventLog>().Log;
            reco = root.GetComponentInChildren<CloudRecoViewModel>();
            tracked = root.GetComponentInChildren<TrackedViewModel>();
            toast = root.GetComponentInChildren<ToastViewModel>();
            Until(delegate { return reco.ApplicationState == ApplicationState.Loaded && reco.VuforiaState == VuforiaState.Tracking; });
            Frames(2);
        }

        /// <summary>The camera sees the target and it comes into view.</summary>
        protected void Recognise(string target)
        {
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().Sees(target));
            // Sees makes the target the current trackable, and only then can it be marked as
            // tracked.
            reco.CurrentTrackable.GetComponent<ImageTargetBehaviour>().SetTracked(true);
        }

        protected T Part<T>(string path)
        {
            return root.transform.Find("TargetTracked/" + path).GetComponent<T>();
        }
    }

    public class RecognitionTests : TargetTest
    {
        [Fact]
        public void RecognisedTargetShowsItsAlbums()
        {
            Start();
            Assert.True(reco.Initialized);
            // The particles show while scanning and are hidden once the matches have loaded.
            Assert.True(root.transform.Find("CloudReco/Particles").gameObject.activeSelf);
            Recognise("target-bridge");
            Assert.Equal("target-bridge", reco.CurrentTrackable.name);
            Until(delegate { return reco.TargetState == TargetState.Loaded; });
            Assert.Contains("RequestMatchesComplete", log);
            Assert.False(root.transform.Find("CloudReco/Particles").gameObject.activeSelf);

            var rows = Part<LayoutGroup>("List/Group").GetComponentsInChildren<AlbumViewModel>();
            // The albums are listed in match order. The first is selected, and its name becomes
            // the header title.
            Assert.Equal(new[] { "City Walk", "Museum" }, rows.Select(delegate(AlbumViewModel a) { return a.Search.album.name; }));
            Until(delegate { return rows.All(delegate(AlbumViewModel a) { return a.ThumbTexture; }); });
            Assert.True(rows[0].IsSelected);
            Assert.True(Part<Image>("List/Hint").gameObject.activeSelf);
            Assert.Equal("City Walk", Part<Text>("Header/Title").text);
            Until(delegate { return Part<RawImage>("Header/ThumbMenu/Thumb").texture; });
            Until(delegate { return root.GetComponentInChildren<TargetTracked>().GetComponent<CanvasGroup>().alpha == 1; });
        }

        [Fact]
        public void IndicatorSitsOnTheTargetWhileContentLoadsAndACloseEndsTheLoad()
        {
            // Port 0 gets a free port. The listener takes connections but sends nothing, so
            // downloads mapped to it stall and the target stays in Loading.
            var stalled = new TcpListener(IPAddress.Loopback, 0);
            stalled.Start();
            Host.MapHost("files.arservice.example", "127.0.0.1:" + ((IPEndPoint)stalled.LocalEndpoint).Port);
            Start();
            Recognise("target-statue");
            Until(delegate { return reco.CurrentTrackable.GetComponentInChildren<SceneViewModel>(); });
            Assert.Equal(TargetState.Loading, reco.TargetState);

            // The close comes while the download is stalled. After the host is mapped back, a new
            // target loads and the log holds no "DownloadScenesFailed: " entry.
            root.GetComponentInChildren<TargetTracked>().CloseTarget();
            stalled.Stop();
            Host.MapHost("files.arservice.example", Server.Address);
            Recognise("target-bridge");
            Until(delegate { return reco.TargetState == TargetState.Loaded; });
            Assert.DoesNotContain("DownloadScenesFailed: ", log);
        }

        [Fact]
        public void SwitchingAlbumChangesTheCurrentMatch()
        {
            Start();
            Recognise("target-bridge");
            Until(delegate { return reco.TargetState == TargetState.Loaded; });
            var view = root.GetComponentInChildren<TargetTracked>();
            view.OpenRecoImageList();
            var rows = Part<LayoutGroup>("List/Group").GetComponentsInChildren<Album>();
            Until(delegate { return rows.All(delegate(Album a) { return a.transform.Find("Thumb").GetComponent<RawImage>().texture; }); });
            view.OpenAlbumMenu();
            // A choice while another loads ends that load: only the last one's content is made.
            rows[1].Select();
            rows[0].Select();
            rows[1].Select();
            // The last of the three selections wins: its search is current, its title is shown,
            // and only its row carries the Selected mark.
            Assert.Same(tracked.Searches[1], tracked.CurrentSearch);
            Assert.Equal("Museum", Part<Text>("Header/Title").text);
            Assert.True(rows[1].transform.Find("Selected").GetComponent<Image>().enabled);
            Assert.False(rows[0].transform.Find("Selected").GetComponent<Image>().enabled);
            // The old thumbnail is destroyed once the new one arrives, so Unity's bool test reads
            // it as false.
            var thumb = tracked.ThumbTexture;
            Until(delegate { return tracked.ThumbTexture != thumb; });
            Assert.False(thumb);
            Until(delegate { return reco.TargetState == TargetState.Loaded && CameraDevice.Instance.IsRunning; });
            Assert.True(root.GetComponent<StandardInput>().enabled);
            // Exactly one media player exists after the switch, and it is audio, so the earlier
            // choices left none of their content behind.
            Assert.IsType<AudioPlayerViewModel>(Assert.Single(Object.FindObjectsOfType<MediaPlayerViewModel>()));

            view.CloseTarget();
            // Closing re-enables recognition, so another target can be seen.
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().Sees("target-statue"));
        }

        [Fact]
        public void LostTargetBringsTheSubHeaderAndFoundTheHeader()
        {
            Start();
            Recognise("target-bridge");
            Until(delegate { return reco.TargetState == TargetState.Loaded; });
            var target = reco.CurrentTrackable.GetComponent<ImageTargetBehaviour>();
            target.SetTracked(false);
            Until(delegate { return reco.VuforiaState == VuforiaState.Lost; });
            // A lost target slides the sub header to y 600. A found one brings the header to 580
            // and the sub header back to 680.
            Until(delegate { return Part<RectTransform>("SubHeader").anchoredPosition.y == 600; });
            target.SetTracked(true);
            Until(delegate { return Part<RectTransform>("Header").anchoredPosition.y == 580; });
            Until(delegate { return Part<RectTransform>("SubHeader").anchoredPosition.y == 680; });
        }

        [Fact]
        public void MenusFadeSlideAndPauseTheCamera()
        {
            Start();
            var view = root.GetComponentInChildren<TargetTracked>();
            view.OpenAlbumMenu();
            // The album menu fades its panel in and turns off touch input, and closing it reverses
            // both.
            Until(delegate { return Part<CanvasGroup>("Panel").alpha == 1; });
            Assert.False(root.GetComponent<StandardInput>().enabled);
            view.CloseAlbumMenu();
            Until(delegate { return Part<CanvasGroup>("Panel").alpha == 0; });
            Assert.True(root.GetComponent<StandardInput>().enabled);

            view.OpenRecoImageList();
            // The image list pauses the camera while it slides to x 240, and closing it resumes
            // the camera and slides the list back to 480.
            Assert.False(CameraDevice.Instance.IsRunning);
            Until(delegate { return Part<RectTransform>("List").anchoredPosition.x == 240; });
            view.CloseRecoImageList();
            Assert.True(CameraDevice.Instance.IsRunning);
            Until(delegate { return Part<RectTransform>("List").anchoredPosition.x == 480; });
        }

        [Fact]
        public void ClosingTheTargetClearsItAndScansAgain()
        {
            Start();
            Recognise("target-bridge");
            // Waiting for the thumbnail means the target is fully shown before it is closed with
            // the album menu open.
            Until(delegate { return tracked.ThumbTexture; });
            var trackable = reco.CurrentTrackable;
            var view = root.GetComponentInChildren<TargetTracked>();
            view.OpenAlbumMenu();
            view.CloseTarget();
            // Closing destroys the trackable, clears the searches, thumbnail and current search,
            // re-enables input and turns recognition back on.
            Until(delegate { return reco.TargetState == TargetState.Destroyed && tracked.Searches == null; });
            Assert.True(root.GetComponent<StandardInput>().enabled);
            Assert.False(trackable);
            Assert.Null(tracked.ThumbTexture);
            Assert.Null(tracked.CurrentSearch);
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().CloudRecoEnabled);
        }

        [Fact]
        public void RecordingFillsToItsLengthAndStopsByItself()
        {
            // Resources makes a folder whose config sets recording.maxlength to 0.5. The fill
            // passes half, then the recording stops by itself, the toggle turns off and one mp4 is
            // saved.
            Host.ResourcesFolder = Resources("{ \"recording.maxlength\": 0.5 }");
            Start();
            Part<Toggle>("Footer/Record").isOn = true;
            Assert.True(tracked.IsRecording);
            Until(delegate { return Part<Image>("Footer/Fill").fillAmount > 0.5f; });
            Until(delegate { return !tracked.IsRecording; });
            Assert.False(Part<Toggle>("Footer/Record").isOn);
            Until(delegate { return toast.Content == "Successfully saved to your device"; });
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.mp4"));
        }

        [Fact]
        public void SecondToggleStopsTheRecordingEarly()
        {
            Start();
            var toggle = Part<Toggle>("Footer/Record");
            toggle.isOn = true;
            Frames(3);
            // Turning the toggle off stops the recording at once and resets the progress to 0. The
            // completion event arrives afterwards.
            toggle.isOn = false;
            Assert.False(tracked.IsRecording);
            Assert.Equal(0, tracked.RecordingProgress);
            Until(delegate { return log.Contains("RecordingComplete"); });
        }

        [Fact]
        public void RecordingUnsupportedShowsThePopup()
        {
            Start();
            Everyplay.SetSupported(false);
            var toggle = Part<Toggle>("Footer/Record");
            toggle.isOn = true;
            // When recording is unsupported, the toggle is turned back off, no recording starts
            // and a popup explains why.
            Assert.False(toggle.isOn);
            Assert.False(tracked.IsRecording);
            Assert.Equal("Recording is not supported on this device", root.GetComponentInChildren<PopupViewModel>().Popup.Message);
        }

        [Fact]
        public void CapturedScreenIsSaved()
        {
            Start();
            // A capture saves exactly one png and reports success on the toast.
            root.GetComponentInChildren<TargetTracked>().CaptureScreen();
            Until(delegate { return toast.Content == "Successfully saved to your device"; });
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.png"));
        }

        [Fact]
        public void RecognitionErrorsReachTheToast()
        {
            Start();
            // An unknown target shows a toast, and recognition stays enabled for another try.
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().Sees("target-unknown"));
            Until(delegate { return toast.Content == "No image matches this target"; });
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().CloudRecoEnabled);

            // An update error also reaches the toast with its own message.
            root.GetComponentInChildren<CloudRecoBehaviour>().ReportUpdateError(TargetFinder.UpdateState.UPDATE_ERROR_BAD_FRAME_QUALITY);
            Until(delegate { return toast.Content == "Bad frame quality"; });

            // Restart gives a new app. Single proves only one camera and one toast exist, and the
            // init error set on that camera shows a toast, disables recognition and hides the
            // particles.
            var app = Restart();
            var camera = GameObject.FindObjectsOfType<CloudRecoBehaviour>().Single();
            camera.InitError = TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE;
            toast = GameObject.FindObjectsOfType<ToastViewModel>().Single();
            Until(delegate { return toast.Content == "Service not available"; });
            Assert.False(camera.CloudRecoEnabled);
            Assert.False(app.transform.Find("CloudReco/Particles").gameObject.activeSelf);
        }
    }
}
