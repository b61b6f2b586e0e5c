/*
 * Base for view models that share one application state and one signed-in user across every
 * instance through static fields. They report errors and changes as queued ApplicationEvent events
 * rather than direct calls. Setting either property from any subclass queues
 * ApplicationStateChanged or UserStateChanged, and the handlers here turn each delivered event
 * into a property change on the receiving instance.
 */
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using JetBrains.Annotations;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Base class of apps to receive application event and raise ApplicationEvent.ApplicationErrorRaised.
    /// </summary>
    public abstract class ApplicationViewModel
        : ViewModel, IEventSource<ApplicationEvent> // Acceptor for ApplicationError
    {
        /// <summary>
        /// Static, so all view models read and write the same state; _lastApplicationState keeps
        /// the value that the latest change replaced.
        /// </summary>
        private static ApplicationState _applicationState;
        private static ApplicationState _lastApplicationState;

        private static PrivateUserData _userData;

        protected ApplicationViewModel()
        { }

        public static ApplicationState LastApplicationState
        {
            get
            {
                return _lastApplicationState;
            }
        }

        public ApplicationState ApplicationState
        {
            get
            {
                return _applicationState;
            }
            protected set
            {
                // Setting the current value again queues nothing and leaves LastApplicationState
                // unchanged. A real change, say from Loaded to another state, records Loaded as
                // the last state before queuing the event.
                if (_applicationState == value)
                {
                    return;
                }

                _lastApplicationState = _applicationState;
                _applicationState = value;

                EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationStateChanged, ApplicationState);
            }
        }

        public PrivateUserData UserData
        {
            get
            {
                return _userData;
            }
            protected set
            {
                if (_userData == value)
                {
                    return;
                }

                _userData = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.UserStateChanged, _userData);
            }
        }

        /// <summary>
        /// Overrides should call the base so the ApplicationState property change still fires, as
        /// AnalyticsViewModel does.
        /// </summary>
        [EventCallback(ApplicationEvent.ApplicationStateChanged)]
        protected virtual void OnApplicationStateChanged(ApplicationState state)
        {
            OnPropertyChanged("ApplicationState");
        }

        [EventCallback(ApplicationEvent.UserStateChanged)]
        protected virtual void OnUserStateChanged([CanBeNull]PrivateUserData user)
        {
            OnPropertyChanged("UserData");
        }

        /// <summary>
        /// Queues an ApplicationEvent.ApplicationErrorRaised event for the given ApplicationError.
        /// </summary>
        /// <param name="error">The caused ApplicationError.</param>
        /// <param name="data">Data sent with the error.</param>
        protected void RaiseError(ApplicationError error, object data)
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(error, data));
        }

        /// <summary>
        /// Same event without data, for errors that need no detail.
        /// </summary>
        protected void RaiseError(ApplicationError error)
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(error));
        }
    } // ApplicationViewModel
} // Ixvalin.ComponentModel
