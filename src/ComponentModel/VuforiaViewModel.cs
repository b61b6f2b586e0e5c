using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Base class of view models that follow the AR camera. Like the application state, the Vuforia
    /// state and mode are static, shared by every instance, and each change is queued as an
    /// event that every instance turns into its own PropertyChanged.
    /// </summary>
    public abstract class VuforiaViewModel : ApplicationViewModel
    {
        private static VuforiaState _vuforiaState;
        private static VuforiaState _lastVuforiaState;
        private static VuforiaMode _vuforiaMode;

        [Configurable("vuforia.mode")]
        private VuforiaMode _mode = VuforiaMode.Cloud;

        public VuforiaState VuforiaState
        {
            get
            {
                return _vuforiaState;
            }
            protected set
            {
                if (_vuforiaState == value)
                {
                    return;
                }

                _lastVuforiaState = _vuforiaState;
                _vuforiaState = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.VuforiaStateChanged, value);
            }
        }

        public VuforiaState LastVuforiaState
        {
            get
            {
                return _lastVuforiaState;
            }
        }

        public VuforiaMode VuforiaMode
        {
            get
            {
                return _vuforiaMode;
            }
            protected set
            {
                if (_vuforiaMode == value)
                {
                    return;
                }

                _vuforiaMode = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.VuforiaModeChanged, value);
            }
        }

        /// <summary>Nothing sets it: the camera never previews.</summary>
        public bool IsPreview
        {
            get
            {
                return false;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            VuforiaMode = _mode;
        }

        [EventCallback(ApplicationEvent.VuforiaStateChanged)]
        protected virtual void OnVuforiaStateChanged(VuforiaState state)
        {
            OnPropertyChanged("VuforiaState");
        }

        [EventCallback(ApplicationEvent.VuforiaModeChanged)]
        protected virtual void OnVuforiaModeChanged(VuforiaMode mode)
        {
            OnPropertyChanged("VuforiaMode");
        }
    } // VuforiaViewModel
} // Ixvalin.ComponentModel
