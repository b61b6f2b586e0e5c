using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Base class of view models that follow the content on the recognised target. The target state is
    /// static, shared by every instance, and each change is queued as an event that every instance turns
    /// into its own PropertyChanged.
    /// </summary>
    public abstract class TargetViewModel : VuforiaViewModel
    {
        private static TargetState _targetState;

        public TargetState TargetState
        {
            get
            {
                return _targetState;
            }
            protected set
            {
                if (_targetState == value)
                {
                    return;
                }

                _targetState = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.TargetStateChanged, value);
            }
        }

        /// <summary>
        /// Overrides must call the base method so the TargetState binding is refreshed.
        /// </summary>
        [EventCallback(ApplicationEvent.TargetStateChanged)]
        protected virtual void OnTargetStateChanged(TargetState state)
        {
            OnPropertyChanged("TargetState");
        }
    } // TargetViewModel
} // Ixvalin.ComponentModel
