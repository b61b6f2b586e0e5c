/*
 * Drives a media player on the recognised target through the subclass hooks OnPlay, OnPause,
 * OnStop and OnClose. Play, Pause and Stop each call their hook first and then set IsPlaying,
 * which raises PropertyChanged only when the flag actually changes. A camera pause and a lost
 * target both lead to Pause. Resuming and tracking play again only when AutoPlay is set, and a
 * reset stops and then replays the same way. A double tap on the same object goes to
 * OnDoubleTapped when the subclass supports it.
 */
using System;

using TouchScript.Gestures;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// A player the full-screen command pauses.
    /// </summary>
    public interface IVideoPlayer
    {
        bool IsPlaying { get; }

        event Action<float> ProgressChanged;

        void Play();

        void Pause();
    } // IVideoPlayer

    /// <summary>
    /// A view model of a media player shown on the target: plays on start when AutoPlay, pauses while the
    /// camera is paused or the target lost, and reports a double tap where supported.
    /// </summary>
    public abstract class MediaPlayerViewModel : SceneViewModel
    {
        private bool _isPlaying;
        private float _progress;

        public event Action<float> ProgressChanged;

        public abstract bool AutoPlay { get; }

        public abstract bool Loop { get; }

        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            private set
            {
                // Repeated Play or Pause calls leave listeners silent, since an unchanged flag
                // returns before notifying.
                if (_isPlaying == value)
                {
                    return;
                }

                _isPlaying = value;
                OnPropertyChanged("IsPlaying");
            }
        }

        /// <summary>
        /// Gets the part played, from 0 to 1
        /// </summary>
        public float Progress
        {
            get
            {
                return _progress;
            }
            protected set
            {
                // Unlike IsPlaying, every set notifies both PropertyChanged and ProgressChanged,
                // even when the value is the same.
                _progress = value;
                OnPropertyChanged("Progress");
                if (ProgressChanged != null)
                {
                    ProgressChanged(value);
                }
            }
        }

        protected abstract bool SupportDoubleTap { get; }

        public void Play()
        {
            OnPlay();
            IsPlaying = true;
        }

        public void Pause()
        {
            OnPause();
            IsPlaying = false;
        }

        public void Stop()
        {
            OnStop();
            IsPlaying = false;
        }

        protected abstract void OnPlay();

        protected abstract void OnPause();

        protected abstract void OnStop();

        protected abstract void OnClose();

        protected virtual void OnDoubleTapped(object sender, EventArgs e)
        { }

        protected override void Awake()
        {
            base.Awake();
            var tap = GetComponent<TapGesture>();
            // The tap gesture is optional here: without one, no taps are handled and
            // OnDoubleTapped never runs.
            if (tap != null)
            {
                tap.Tapped += OnTapped;
            }
        }

        private void Start()
        {
            if (AutoPlay)
            {
                Play();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The base unregisters the event callbacks first, then the subclass closes its player.
            OnClose();
        }

        private void OnTapped(object sender, System.EventArgs e)
        {
            // Only a gesture set up for two taps counts; a single-tap gesture on the same object
            // also reaches here but is ignored.
            if (SupportDoubleTap && ((TapGesture)sender).NumberOfTapsRequired == 2)
            {
                OnDoubleTapped(sender, new EventArgs(sender, null, null));
            }
        }

        protected override void OnPausedInternal()
        {
            base.OnPausedInternal();
            // Pause runs even when already paused, so OnPause can be called repeatedly while
            // IsPlaying stays false without a new notification.
            Pause();
        }

        protected override void OnLostInternal()
        {
            base.OnLostInternal();
            Pause();
        }

        protected override void OnResumedInternal()
        {
            base.OnResumedInternal();
            if (AutoPlay)
            {
                Play();
            }
        }

        protected override void OnTrackedInternal()
        {
            base.OnTrackedInternal();
            if (AutoPlay)
            {
                Play();
            }
        }

        protected override void OnResetInternal()
        {
            base.OnResetInternal();
            // Stop comes before Play, so an AutoPlay player starts again after OnStop rather than
            // carrying on.
            Stop();
            if (AutoPlay)
            {
                Play();
            }
        }
    } // MediaPlayerViewModel
} // Ixvalin.ComponentModel
