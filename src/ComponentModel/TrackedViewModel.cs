namespace Ixvalin.ComponentModel
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using Ixvalin.ComponentModel.Configuration;
    using Ixvalin.ComponentModel.EventSystem;
    using Ixvalin.WebApi;
    using UnityEngine;

    /// <summary>
    /// A view model of tracked state
    /// </summary>
    public sealed class TrackedViewModel : TargetViewModel
    {
        #region Fields

        /// <summary>
        /// The flag indicates whether the current is bookmarked
        /// </summary>
        private bool _bookmarkState;

        /// <summary>
        /// The current search result
        /// </summary>
        private ImageSearchData _currentSearch;

        /// <summary>
        /// The coroutine of downloading album thumb
        /// </summary>
        private Coroutine _downloadCoroutine;

        [Configurable("recording.fps")]
        private int _fps;

        /// <summary>
        /// The flag indicates whether the recording is on going
        /// </summary>
        private bool _isRecording;

        /// <summary>
        /// The flag indicates whether the recording is supported
        /// </summary>
        private bool _isRecordingSupported;

        [Configurable("recording.motionfactor")]
        private int _motionFactor;

        /// <summary>
        /// The coroutine of recording
        /// </summary>
        private Coroutine _recordingCoroutine;

        /// <summary>
        /// The length is counted down in seconds using Time.deltaTime. A value of zero or less
        /// skips the loop, so recording stops on the first tick.
        /// </summary>
        [Configurable("recording.maxlength")]
        private float _recordingLength;

        /// <summary>
        /// The progress of recording
        /// </summary>
        private float _recordingProgress;

        /// <summary>
        /// The image search result
        /// </summary>
        private ImageSearchData[] _searches;

        /// <summary>
        /// The thumb image of album
        /// </summary>
        private Texture2D _thumbTexture;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the image search result
        /// </summary>
        public ImageSearchData[] Searches
        {
            get
            {
                return _searches;
            }

            private set
            {
                // This compares references, so assigning the same array after changing its
                // contents raises no change.
                if (_searches == value)
                {
                    return;
                }

                _searches = value;
                OnPropertyChanged("Searches");
            }
        }

        /// <summary>
        /// Gets or sets the current search result
        /// </summary>
        public ImageSearchData CurrentSearch
        {
            get
            {
                return _currentSearch;
            }

            private set
            {
                if (_currentSearch == value)
                {
                    return;
                }

                _currentSearch = value;
                OnPropertyChanged("CurrentSearch");

                // The previous download is stopped so a slow earlier thumbnail cannot overwrite
                // the one for the new search. The old ThumbTexture stays visible until the new one
                // arrives.
                if (_downloadCoroutine != null)
                {
                    StopCoroutine(_downloadCoroutine);
                }

                // Clearing the search starts no download and leaves ThumbTexture unchanged.
                if (value != null)
                {
                    _downloadCoroutine = StartCoroutine(DownloadAlbumThumb(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the thumb image of album
        /// </summary>
        public Texture2D ThumbTexture
        {
            get
            {
                return _thumbTexture;
            }

            private set
            {
                if (_thumbTexture == value)
                {
                    return;
                }

                _thumbTexture = value;
                OnPropertyChanged("ThumbTexture");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current is bookmarked
        /// </summary>
        public bool BookmarkState
        {
            get
            {
                return _bookmarkState;
            }

            private set
            {
                if (_bookmarkState == value)
                {
                    return;
                }

                _bookmarkState = value;
                OnPropertyChanged("BookmarkState");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the recording is supported
        /// </summary>
        public bool IsRecordingSupported
        {
            get
            {
                return _isRecordingSupported;
            }

            private set
            {
                _isRecordingSupported = value;
                OnPropertyChanged("IsRecordingSupported");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the recording is on going
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            
            private set
            {
                _isRecording = value;
                OnPropertyChanged("IsRecording");
            }
        }

        /// <summary>
        /// Gets or sets the progress of recording
        /// </summary>
        public float RecordingProgress
        {
            get
            {
                return _recordingProgress;
            }

            set
            {
                // With float.Epsilon this is effectively an exact match, so during recording
                // almost every frame raises both notifications.
                if (Math.Abs(_recordingProgress - value) < float.Epsilon)
                {
                    return;
                }

                _recordingProgress = value;
                OnPropertyChanged("RecordingProgress");
                // The event is queued, so its listeners run after this setter returns.
                EventDispatcher.QueueEvent(this, ApplicationEvent.RecordingProgressChanged, value);
            }
        }

        #endregion Properties

        #region Event handlers

        /// <summary>
        /// The handler of <see cref="E:AlbumSelected" />
        /// </summary>
        /// <param name="args">The event arguments</param>
        [EventCallback(ApplicationCommand.SwitchSearchResult)]
        [EventCallback(ApplicationEvent.SearchResultSelected)]
        private void OnAlbumSelected(EventArgs args)
        {
            CurrentSearch = (ImageSearchData)args.Data;
            // Resumed is queued after CurrentSearch is set, so its handlers see the new search.
            EventDispatcher.QueueEvent(this, ApplicationEvent.Resumed);
        }

        /// <summary>
        /// The handler of <see cref="E:CheckBookmarkStateComplete" />
        /// </summary>
        /// <param name="bookmark">The bookmark</param>
        [EventCallback(ApplicationEvent.CheckBookmarkStateComplete)]
        private void OnCheckBookmarkStateComplete(BookmarkData bookmark)
        {
            BookmarkState = bookmark != null;
        }

        /// <summary>
        /// The handler of <see cref="E:ToggleRecording" />
        /// </summary>
        [EventCallback(ApplicationCommand.ToggleRecording)]
        private void OnToggleRecording()
        {
            if (!Everyplay.IsSupported())
            {
                return;
            }

            // IsRecording changes only in the Everyplay RecordingStarted and RecordingStopped
            // callbacks, not here.
            if (IsRecording)
            {
                Everyplay.StopRecording();
            }
            else
            {
                Everyplay.StartRecording();
            }
        }

        /// <summary>
        /// The handler of <see cref="E:CaptureScreen" />
        /// </summary>
        [EventCallback(ApplicationCommand.CaptureScreen)]
        private void OnCaptureScreen()
        {
            var fileName = "Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png";
            Application.CaptureScreenshot(fileName);
            EventDispatcher.QueueEvent(this, ApplicationEvent.SaveScreenshotOrRecordingComplete, Path.Combine(Application.persistentDataPath, fileName));
        }

        /// <summary>
        /// The handler of <see cref="E:RecordingComplete" />: saves the recording beside the screenshots
        /// </summary>
        /// <param name="path">The recording in the temporary cache</param>
        [EventCallback(ApplicationEvent.RecordingComplete)]
        private void OnRecordingComplete(string path)
        {
            var saved = Path.Combine(Application.persistentDataPath, Path.GetFileName(path));
            File.Move(path, saved);
            EventDispatcher.QueueEvent(this, ApplicationEvent.SaveScreenshotOrRecordingComplete, saved);
        }

        /// <summary>
        /// The handler of <see cref="E:RequestMatchesComplete" />
        /// </summary>
        /// <param name="searches">The image search result</param>
        [EventCallback(ApplicationEvent.RequestMatchesComplete)]
        private void OnMatchesFound(ImageSearchData[] searches)
        {
            Searches = searches;
        }

        /// <summary>
        /// Raises the <see cref="E:RecordingStopped" /> event
        /// </summary>
        private void OnRecordingStopped()
        {
            Debug.Log("RecordingStopped");

            // This covers a stop that does not come from TickRecording, so the progress coroutine
            // does not keep ticking.
            if (_recordingCoroutine != null)
            {
                StopCoroutine(_recordingCoroutine);
            }

            _recordingCoroutine = null;
            RecordingProgress = 0;
            IsRecording = false;

            // The newest .mp4 anywhere under the temporary cache is taken as the recording. If
            // there is none, RecordingComplete is not queued.
            string cachePath = Application.temporaryCachePath;
            var directoryInfo = new DirectoryInfo(cachePath);
            var fileInfo = directoryInfo.GetFiles("*.mp4", SearchOption.AllDirectories);
            var last = fileInfo.OrderByDescending(f => f.CreationTime).FirstOrDefault();
            if (last == null)
            {
                return;
            }

            Debug.Log(last.FullName);
            EventDispatcher.QueueEvent(this, ApplicationEvent.RecordingComplete, last.FullName);
        }

        /// <summary>
        /// Raises the <see cref="E:RecordingStarted" /> event
        /// </summary>
        private void OnRecordingStarted()
        {
            Debug.Log("RecordingStarted");
            IsRecording = true;

            if (_recordingCoroutine != null)
            {
                StopCoroutine(_recordingCoroutine);
            }

            _recordingCoroutine = StartCoroutine(TickRecording());
            EventDispatcher.QueueEvent(this, ApplicationEvent.RecordingBegin);
        }

        /// <summary>
        /// Ticks the recording
        /// </summary>
        /// <returns>The coroutine</returns>
        private IEnumerator TickRecording()
        {
            var time = _recordingLength;
            while (time > 0)
            {
                // Progress is computed before time is subtracted, so the first frame reports 0.
                // For example, a 10-second length with 7.5 left gives 1 - 0.75 = 0.25.
                RecordingProgress = 1 - time / _recordingLength;
                yield return null;

                time -= Time.deltaTime;
            }

            // The loop exits before reaching exactly 1, so the final value is set here.
            RecordingProgress = 1;
            // This is cleared before StopRecording, so a RecordingStopped raised from that call
            // will not stop this coroutine.
            _recordingCoroutine = null;
            Everyplay.StopRecording();
        }

        /// <summary>
        /// Raises the <see cref="E:ReadyForRecording" /> event
        /// </summary>
        /// <param name="enabled">The flag indicates whether the recording is enabled</param>
        private void OnReadyForRecording(bool enabled)
        {
            Debug.Log("ReadyForRecording");
        }

        /// <summary>
        /// Downloads the thumb image of album
        /// </summary>
        /// <param name="search">The image search result</param>
        /// <returns>The coroutine</returns>
        private IEnumerator DownloadAlbumThumb(ImageSearchData search)
        {
            // With no thumb URL nothing is downloaded, and the previous ThumbTexture stays.
            if (string.IsNullOrEmpty(search.album.thumb))
            {
                yield break;
            }

            using (var www = new Networking.Policy.WWW(search.album.thumb, false))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    if (ThumbTexture)
                    {
                        Destroy(ThumbTexture);
                    }

                    ThumbTexture = www.texture;
                }
                else
                {
                    Debug.LogError(www.error);
                }
            }

            _downloadCoroutine = null;
        }

        #endregion Event handlers

        #region Methods

        /// <summary>
        /// Raises the <see cref="E:TargetStateChanged" /> event
        /// </summary>
        /// <param name="state">The state of target</param>
        protected override void OnTargetStateChanged(TargetState state)
        {
            base.OnTargetStateChanged(state);

            switch (state)
            {
                case TargetState.Destroyed:
                case TargetState.Error:
                    // Unity object truthiness is used here, so an already destroyed texture is
                    // skipped.
                    if (ThumbTexture)
                    {
                        // Textures are native Unity objects and need an explicit Destroy to free
                        // them.
                        Destroy(ThumbTexture);
                    }

                    ThumbTexture = null;
                    BookmarkState = false;
                    Searches = null;
                    // Setting this to null also stops any running thumbnail download.
                    CurrentSearch = null;
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ApplicationStateChanged" /> event
        /// </summary>
        /// <param name="state">The state of application</param>
        protected override void OnApplicationStateChanged(ApplicationState state)
        {
            base.OnApplicationStateChanged(state);
            switch (state)
            {
                case ApplicationState.Loaded:
                    // On unsupported devices no Everyplay settings are applied and no handlers are
                    // attached.
                    if (!Everyplay.IsSupported())
                    {
                        Debug.LogWarning("Screen recording is not supported on this device");
                        IsRecordingSupported = false;
                        break;
                    }

                    // Settings are applied before Initialize.
                    Everyplay.SetLowMemoryDevice(true);
                    Everyplay.SetMotionFactor(_motionFactor);
                    Everyplay.SetTargetFPS(_fps);

                    // Assigning events
                    Everyplay.ReadyForRecording += OnReadyForRecording;
                    Everyplay.RecordingStarted += OnRecordingStarted;
                    Everyplay.RecordingStopped += OnRecordingStopped;

                    // Initializing Everyplay
                    Everyplay.Initialize();
                    IsRecordingSupported = true;
                    break;
            }
        }

        #endregion Methods
    }
}
