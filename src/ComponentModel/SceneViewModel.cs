/*
 * Maps event-bus messages to empty virtual hooks that subclasses override. A camera pause, a
 * camera or application resume, a target reset, and the target being lost or tracked each call one
 * hook.
 */
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// A view model of content shown on the recognised target: turns the camera and target events into
    /// the hooks subclasses override.
    /// </summary>
    public class SceneViewModel : ViewModel
    {
        [EventCallback(ApplicationCommand.PauseCamera)]
        private void OnPauseCamera()
        {
            OnPausedInternal();
        }

        /// <summary>
        /// Both the camera command and the application's resumed event lead to the same hook, so a
        /// subclass cannot tell them apart.
        /// </summary>
        [EventCallback(ApplicationCommand.ResumeCamera)]
        [EventCallback(ApplicationEvent.Resumed)]
        private void OnResumeCamera()
        {
            OnResumedInternal();
        }

        [EventCallback(ApplicationCommand.ResetTarget)]
        private void OnResetTarget()
        {
            OnResetInternal();
        }

        [EventCallback(ApplicationEvent.VuforiaStateChanged)]
        private void OnVuforiaStateChanged(VuforiaState state)
        {
            // Only Lost and Tracked reach a hook; any other state is ignored here.
            if (state == VuforiaState.Lost)
            {
                OnLostInternal();
            }
            else if (state == VuforiaState.Tracked)
            {
                OnTrackedInternal();
            }
        }

        protected virtual void OnPausedInternal()
        { }

        protected virtual void OnResumedInternal()
        { }

        protected virtual void OnResetInternal()
        { }

        protected virtual void OnLostInternal()
        { }

        protected virtual void OnTrackedInternal()
        { }
    } // SceneViewModel
} // Ixvalin.ComponentModel
