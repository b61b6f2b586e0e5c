/*
 * Tracks Vuforia cloud recognition through its handler callbacks: on each recognised target it
 * stops scanning, tracks the target as a copy of the image-target template, and asks the server
 * for matching images. RequestMatches queues the list of matches and then selects the first one.
 * Each selection or switch stops any running load and starts Load, which queues
 * CurrentImageChanged, builds the content from the image's json and parents it under the tracked
 * target. _content, _loading and CurrentTrackable are shared by Load, StopLoading and
 * OnCloseTarget, and OnCloseTarget clears all three before it turns scanning back on.
 */
using System.Collections;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Networking.Policy;
using Ixvalin.WebApi;

using Newtonsoft.Json.Linq;

using UnityEngine;

using Vuforia;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel of cloud recognition: follows the recognition service and the tracked target, asks
    /// the server for the images matching a recognised target, and loads the selected image's content on
    /// the target.
    /// </summary>
    public sealed class CloudRecoViewModel : TargetViewModel, ICloudRecoEventHandler, ITrackableEventHandler
    {
        /// <summary>
        /// Must be wired before Awake, which registers this object as its handler; its
        /// CloudRecoEnabled switch is turned off per target and back on by OnCloseTarget.
        /// </summary>
        [SerializeField]
        private CloudRecoBehaviour _cloudReco;

        /// <summary>
        /// The template each recognised target is tracked as.
        /// </summary>
        [SerializeField]
        private ImageTargetBehaviour _imageTarget;

        private bool _initialized;
        private GameObject _currentTrackable;

        /// <summary>
        /// The content loaded on the current target
        /// </summary>
        private GameObject _content;

        /// <summary>
        /// The running load of the content
        /// </summary>
        private Coroutine _loading;

        /// <summary>
        /// Gets a value indicating whether the recognition service is ready
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                _initialized = value;
                // Raises PropertyChanged on each set, even when the value is unchanged.
                OnPropertyChanged("Initialized");
            }
        }

        /// <summary>
        /// Gets the tracked target the content is shown on
        /// </summary>
        public GameObject CurrentTrackable
        {
            get
            {
                return _currentTrackable;
            }
            private set
            {
                _currentTrackable = value;
                OnPropertyChanged("CurrentTrackable");
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // From here on, _cloudReco calls the ICloudRecoEventHandler methods below.
            _cloudReco.RegisterEventHandler(this);
        }

        public void OnInitialized()
        {
            Initialized = true;
            VuforiaState = VuforiaState.Initialized;
        }

        public void OnInitError(TargetFinder.InitState initError)
        {
            // The init state enum is passed as its int value in the error's data.
            RaiseError(ApplicationError.CloudRecoInitializeFailed, (int)initError);
        }

        public void OnUpdateError(TargetFinder.UpdateState updateError)
        {
            RaiseError(ApplicationError.CloudRecoUpdateFailed, (int)updateError);
        }

        public void OnStateChanged(bool scanning)
        {
            // Scanning maps to Tracking and not scanning maps to Idle; the tracked and lost states
            // come from OnTrackableStateChanged instead.
            VuforiaState = scanning ? VuforiaState.Tracking : VuforiaState.Idle;
        }

        public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult)
        {
            // One target at a time: scanning stops until the target is closed.
            _cloudReco.CloudRecoEnabled = false;
            // EnableTracking makes the tracked target from the template; registering on it routes
            // its tracked and lost changes to OnTrackableStateChanged.
            var target = _cloudReco.EnableTracking(targetSearchResult, _imageTarget);
            target.RegisterTrackableEventHandler(this);
            CurrentTrackable = target.gameObject;
            // The target's UniqueTargetId is the id the server looks matches up by.
            StartCoroutine(RequestMatches(targetSearchResult.UniqueTargetId));
        }

        public void OnTrackableStateChanged(bool tracked)
        {
            VuforiaState = tracked ? VuforiaState.Tracked : VuforiaState.Lost;
        }

        private IEnumerator RequestMatches(string vuid)
        {
            using (var request = new RequestMatches(vuid))
            {
                yield return request;

                // A failed or unfinished request closes the target, so scanning resumes instead of
                // staying off with nothing loaded.
                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.RequestMatchesFailed, request.ErrorString);
                    OnCloseTarget();
                    yield break;
                }

                EventDispatcher.QueueEvent(this, ApplicationEvent.RequestMatchesComplete, request.Searches);
                // The first match is selected straight away, queued after the full list.
                EventDispatcher.QueueEvent(this, ApplicationEvent.SearchResultSelected, request.Searches[0]);
            }
        }

        /// <summary>
        /// Loads the selected image's content on the target, in place of the content there.
        /// </summary>
        [EventCallback(ApplicationEvent.SearchResultSelected)]
        [EventCallback(ApplicationCommand.SwitchSearchResult)]
        private void OnSearchResultSelected(ImageSearchData search)
        {
            // Old content goes even when there is no target; Unity's bool test counts a destroyed
            // target as absent, so nothing new loads then.
            StopLoading();
            if (CurrentTrackable)
            {
                _loading = StartCoroutine(Load(search));
            }
        }

        /// <summary>
        /// Ends the running load and destroys the content, whether it has loaded or not.
        /// </summary>
        private void StopLoading()
        {
            if (_loading != null)
            {
                StopCoroutine(_loading);
            }

            // Unity's bool test is false for a destroyed object, so content already gone is not
            // destroyed twice.
            if (_content)
            {
                Destroy(_content);
            }

            // Clearing _content lets Load tell a failed download apart from content left by an
            // earlier load.
            _content = null;
        }

        private IEnumerator Load(ImageSearchData search)
        {
            TargetState = TargetState.Loading;
            // Queued before the download, so the current image changes even if its content then
            // fails to load.
            EventDispatcher.QueueEvent(this, ApplicationEvent.CurrentImageChanged, search.image);
            yield return LoadContent(JObject.Parse(search.image.json));

            // Covers a failed download, a json type matching no case, and a target closed while
            // loading.
            if (!_content || !CurrentTrackable)
            {
                TargetState = TargetState.Error;
                RaiseError(ApplicationError.DownloadScenesFailed);
                yield break;
            }

            // worldPositionStays false keeps the content's local placement relative to the target.
            _content.transform.SetParent(CurrentTrackable.transform, false);
            TargetState = TargetState.Loaded;
        }

        /// <summary>
        /// Builds the content the json names in _content: a video, an audio clip or a Unity scene (an asset
        /// bundle); leaves _content empty when a download fails.
        /// </summary>
        private IEnumerator LoadContent(JObject json)
        {
            // A type with no case leaves _content null, which Load reports as an error.
            switch ((string)json["type"])
            {
                case "video":
                    // _content is set before the video is ready, so StopLoading during the wait
                    // below destroys the player.
                    _content = Instantiate(Resources.Load<GameObject>("Views/Video"));
                    var player = _content.GetComponent<VideoPlayerViewModel>();
                    player.Load((string)json["url"], (bool)json["autoplay"], (bool)json["loop"]);
                    if (json["key"] != null)
                    {
                        var key = json["key"].ToObject<float[]>();
                        // key holds four floats, used in order as r, g, b, a.
                        player.SetSubtraction(new Color(key[0], key[1], key[2], key[3]), (float)json["threshold"], (float)json["slope"]);
                    }

                    // Loaded once the video's first frame is there.
                    while (!player.Texture)
                    {
                        yield return null;
                    }

                    break;
                case "audio":
                    AudioClip clip;
                    using (var www = new WWW((string)json["clip"], true))
                    {
                        yield return www;
                        clip = www.audioClip;
                    }

                    Texture2D background = null;
                    if (json["background"] != null)
                    {
                        using (var www = new WWW((string)json["background"], true))
                        {
                            yield return www;
                            background = www.texture;
                        }
                    }

                    // The background is optional, but once the json names it, a failed background
                    // download fails the whole load, like a missing clip.
                    if (clip == null || (json["background"] != null && background == null))
                    {
                        yield break;
                    }

                    // The audio object is only assigned to _content once it is fully set up.
                    var audio = Instantiate(Resources.Load<GameObject>("Views/Audio"));
                    var audioPlayer = audio.GetComponent<AudioPlayerViewModel>();
                    audioPlayer.Load(clip, (bool)json["autoplay"], (bool)json["loop"]);
                    audioPlayer.Background = background;
                    audioPlayer.Foreground = (string)json["foreground"];
                    audioPlayer.BackgroundColor = ToColor(json["backgroundColor"]);
                    audioPlayer.ForegroundColor = ToColor(json["foregroundColor"]);
                    // A missing fontSize gives 0.
                    audioPlayer.FontSize = json["fontSize"] != null ? (int)json["fontSize"] : 0;
                    _content = audio;
                    break;
                case "unity":
                    using (var www = new WWW((string)json["bundle"], true))
                    {
                        yield return www;
                        // On a download error no bundle is loaded and _content stays null.
                        var bundle = www.error == null ? AssetBundle.LoadFromMemory(www.bytes) : null;
                        if (bundle != null)
                        {
                            // Only the bundle's first GameObject is instantiated; Unload(false)
                            // frees the bundle and keeps the instance.
                            _content = Instantiate(bundle.LoadAllAssets<GameObject>()[0]);
                            bundle.Unload(false);
                        }
                    }
                    break;
            }
        }

        private static Color ToColor(JToken value)
        {
            if (value == null)
            {
                // A missing colour is opaque white; [1, 0, 0, 0.5] gives half-transparent red.
                return new Color(1, 1, 1, 1);
            }

            var rgba = value.ToObject<float[]>();
            return new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
        }

        [EventCallback(ApplicationCommand.PauseCamera)]
        private void OnPauseCamera()
        {
            CameraDevice.Instance.Stop();
        }

        [EventCallback(ApplicationCommand.ResumeCamera)]
        [EventCallback(ApplicationEvent.Resumed)]
        private void OnResumeCamera()
        {
            // Also runs on ApplicationEvent.Resumed, so the camera restarts when the app resumes.
            CameraDevice.Instance.Start();
        }

        /// <summary>
        /// Ends the running load, destroys the target with the content on it and scans again.
        /// </summary>
        [EventCallback(ApplicationCommand.CloseTarget)]
        private void OnCloseTarget()
        {
            // Content still loading is not yet parented to the target, so destroying the target
            // alone would not remove it.
            StopLoading();
            if (CurrentTrackable)
            {
                Destroy(CurrentTrackable);
            }

            CurrentTrackable = null;
            TargetState = TargetState.Destroyed;
            // With scanning back on, OnNewSearchResult can fire for the next target.
            _cloudReco.CloudRecoEnabled = true;
        }
    } // CloudRecoViewModel
} // Ixvalin.ComponentModel
