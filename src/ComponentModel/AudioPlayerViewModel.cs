/*
 * Plays an audio clip through the AudioSource that RequireComponent guarantees on the same object,
 * mapping the base player's play, pause, stop and close hooks onto that source. Load sets the clip
 * and the autoplay and loop flags on the source. AutoPlay and Loop read those flags straight back,
 * so the two stay in step without separate fields. The remaining properties only hold display
 * values for bound views and raise a property change when a new value differs.
 */
using Ixvalin.ComponentModel.EventSystem;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel which handles the audio playback.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class AudioPlayerViewModel : MediaPlayerViewModel
    {
        /// <summary>
        /// Display values with no effect on playback; each setter skips the notification when the
        /// value is unchanged.
        /// </summary>
        private string _foreground;
        private Texture2D _background;
        private Color _backgroundColor;
        private Color _foregroundColor;
        private int _fontSize;

        /// <summary>
        /// Initializes a new instance of the AudioPlayerViewModel class.
        /// </summary>
        public AudioPlayerViewModel()
        { }

        public Texture2D Background
        {
            get
            {
                return _background;
            }
            set
            {
                if (_background == value)
                {
                    return;
                }

                _background = value;
                OnPropertyChanged("Background");
            }
        }

        public string Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                if (_foreground == value)
                {
                    return;
                }

                _foreground = value;
                OnPropertyChanged("Foreground");
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                if (_backgroundColor == value)
                {
                    return;
                }

                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public Color ForegroundColor
        {
            get
            {
                return _foregroundColor;
            }
            set
            {
                if (_foregroundColor == value)
                {
                    return;
                }

                _foregroundColor = value;
                OnPropertyChanged("ForegroundColor");
            }
        }

        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (_fontSize == value)
                {
                    return;
                }

                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Read from the source on every access, so it reports whatever the last Load, or any other
        /// script, set on playOnAwake.
        /// </summary>
        public override bool AutoPlay
        {
            get
            {
                return GetComponent<AudioSource>().playOnAwake;
            }
        }

        public override bool Loop
        {
            get
            {
                return GetComponent<AudioSource>().loop;
            }
        }

        protected override bool SupportDoubleTap
        {
            get
            {
                return false;
            }
        }

        protected override void OnPlay()
        {
            GetComponent<AudioSource>().Play();
        }

        protected override void OnPause()
        {
            GetComponent<AudioSource>().Pause();
        }

        protected override void OnStop()
        {
            GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// Closing stops the source the same way as OnStop; the clip stays assigned until the next
        /// Load.
        /// </summary>
        protected override void OnClose()
        {
            GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// Only configures the source and does not start playback; the playOnAwake value set here
        /// is what AutoPlay later reports.
        /// </summary>
        public void Load(AudioClip audio, bool autoplay, bool loop)
        {
            var source = GetComponent<AudioSource>();
            source.clip = audio;
            source.playOnAwake = autoplay;
            source.loop = loop;
        }

        /// <summary>
        /// On the PlayInFullScreen command, a playing clip is paused; a paused or stopped clip is
        /// left as it is.
        /// </summary>
        [EventCallback(ApplicationCommand.PlayInFullScreen)]
        private void OnPlayInFullScreen()
        {
            if (IsPlaying)
            {
                Pause();
            }
        }
    } // AudioPlayerViewModel
} // Ixvalin.ComponentModel
