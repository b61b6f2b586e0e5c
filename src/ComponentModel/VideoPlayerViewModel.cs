namespace Ixvalin.ComponentModel
{
    using System;
    using Ixvalin.ComponentModel.EventSystem;
    using UnityEngine;

    /// <summary>
    /// A view model of video player
    /// </summary>
    [RequireComponent(typeof(MediaPlayerCtrl))]
    
    public sealed class VideoPlayerViewModel : MediaPlayerViewModel, IVideoPlayer, ICommander<ApplicationCommand>
    {
        /// <summary>
        /// The color of chroma key
        /// </summary>
        private Color _chromaKey;

        /// <summary>
        /// The threshold of chroma key
        /// </summary>
        private float _threshold;

        /// <summary>
        /// The slope of chroma key
        /// </summary>
        private float _slope;

        /// <summary>
        /// The flag indicates whether enable rotating to landscape to play in full screen
        /// </summary>
        [SerializeField]
        private bool _supportFullscreen = true;

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the source has been loaded
        /// </summary>
        public bool Loaded
        {
            // This is set by Load, cleared by Unload and Close, and it gates every playback call below.
            get;
            private set;
        }

        /// <summary>
        /// Gets the texture of video
        /// </summary>
        public Texture Texture
        {
            get
            {
                return GetComponent<MediaPlayerCtrl>().GetVideoTexture();
            }
        }

        /// <summary>
        /// Gets or sets the color of chroma key
        /// </summary>
        public Color ChromaKey
        {
            get
            {
                return _chromaKey;
            }

            private set
            {
                _chromaKey = value;
                OnPropertyChanged("ChromaKey");
            }
        }

        /// <summary>
        /// Gets or sets the threshold of chroma key
        /// </summary>
        public float Threshold
        {
            get
            {
                return _threshold;
            }

            private set
            {
                _threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        /// <summary>
        /// Gets or sets the slope of chroma key
        /// </summary>
        public float Slope
        {
            get
            {
                return _slope;
            }

            private set
            {
                _slope = value;
                OnPropertyChanged("Slope");
            }
        }

        /// <summary>
        /// Gets a value indicating whether play automatically
        /// </summary>
        public override bool AutoPlay
        {
            get
            {
                // This reads the player control's field, so it reflects the last Load call or the
                // inspector value.
                return GetComponent<MediaPlayerCtrl>().m_bAutoPlay;
            }
        }

        /// <summary>
        /// Gets a value indicating whether play in loop
        /// </summary>
        public override bool Loop
        {
            get
            {
                return GetComponent<MediaPlayerCtrl>().m_bLoop;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device support double tap to play in fullscreen
        /// </summary>
        protected override bool SupportDoubleTap
        {
            get
            {
                return _supportFullscreen;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The implementation of play
        /// </summary>
        protected override void OnPlay()
        {
            // Play, pause, stop and close are ignored until Load has run.
            if (!Loaded)
            {
                return;
            }

            GetComponent<MediaPlayerCtrl>().Play();
        }

        /// <summary>
        /// The implementation of pause
        /// </summary>
        protected override void OnPause()
        {
            if (!Loaded)
            {
                return;
            }

            GetComponent<MediaPlayerCtrl>().Pause();
        }

        /// <summary>
        /// The implementation of stop
        /// </summary>
        protected override void OnStop()
        {
            if (!Loaded)
            {
                return;
            }

            GetComponent<MediaPlayerCtrl>().Stop();
        }

        /// <summary>
        /// The implementation of close
        /// </summary>
        protected override void OnClose()
        {
            if (!Loaded)
            {
                return;
            }

            // The player is stopped before its source is unloaded.
            GetComponent<MediaPlayerCtrl>().Stop();
            GetComponent<MediaPlayerCtrl>().UnLoad();
            Loaded = false;
        }

        /// <summary>
        /// Raises the double tapped event
        /// </summary>
        protected override void OnDoubleTapped(object sender, EventArgs e)
        {
            // This sends itself as the source, so every other player pauses and this one keeps
            // playing.
            EventDispatcher.SendCommand(this, ApplicationCommand.PlayInFullScreen, this);
        }

        /// <summary>
        /// Unloads
        /// </summary>
        public void Unload()
        {
            if (!Loaded)
            {
                return;
            }

            GetComponent<MediaPlayerCtrl>().UnLoad();
            Loaded = false;
        }

        private void Update()
        {
            // Progress updates only while playing, so a paused player keeps its last value.
            if (IsPlaying)
            {
                var mpc = GetComponent<MediaPlayerCtrl>();
                // 1f forces float division. For example, 15000 / 60000 gives 0.25. A duration of 0
                // gives NaN or Infinity.
                Progress = 1f * mpc.GetSeekPosition() / mpc.GetDuration();
            }
        }

        /// <summary>
        /// Set the parameters of subtraction
        /// </summary>
        /// <param name="chromaKey">The color of chroma key</param>
        /// <param name="threshold">The threshold of chroma key</param>
        /// <param name="slope">The slope of chroma key</param>
        public void SetSubtraction(Color chromaKey, float threshold, float slope)
        {
            // Each setter raises its own change, in this order.
            ChromaKey = chromaKey;
            Threshold = threshold;
            Slope = slope;
        }

        /// <summary>
        /// Loads the source
        /// </summary>
        /// <param name="url">The url of source</param>
        /// <param name="autoplay">The flag indicates whether play automatically</param>
        /// <param name="loop">The flag indicates whether play in loop</param>
        public void Load(string url, bool autoplay, bool loop)
        {
            var mpc = GetComponent<MediaPlayerCtrl>();
            // These fields are set before mpc.Load so the control uses them. Fullscreen is kept
            // off so the video renders in the scene.
            mpc.m_strFileName = url;
            mpc.m_bAutoPlay = autoplay;
            mpc.m_bLoop = loop;
            mpc.m_bFullScreen = false;

            mpc.Load(url);
            // This is set only after mpc.Load returns, so if that call throws, the player stays
            // unloaded.
            Loaded = true;
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// The handler of <see cref="E:PlayInFullScreen" />
        /// </summary>
        /// <param name="player">The source</param>
        [EventCallback(ApplicationCommand.PlayInFullScreen)]
        private void OnPlayInFullScreen(IVideoPlayer player)
        {
            // This ignores the player's own fullscreen request, because otherwise it would pause
            // itself.
            if (ReferenceEquals(player, this))
            {
                return;
            }

            if (IsPlaying)
            {
                Pause();
            }
        }

        /// <summary>
        /// These explicit IVideoPlayer members forward to the base class members of the same name.
        /// </summary>
        void IVideoPlayer.Play()
        {
            Play();
        }

        void IVideoPlayer.Pause()
        {
            Pause();
        }

        bool IVideoPlayer.IsPlaying
        {
            get
            {
                return IsPlaying;
            }
        }

        /// <summary>
        /// Subscriptions go to the base ProgressChanged event, so interface and class listeners
        /// share one list.
        /// </summary>
        event Action<float> IVideoPlayer.ProgressChanged
        {
            add
            {
                ProgressChanged += value;
            }

            remove
            {
                ProgressChanged -= value;
            }
        }

        #endregion Event handlers
    }
}
