/*
 * Turns application events and the show-toast command into one piece of text for bound views to
 * display. Two private handlers are routed by EventCallback attributes: one reacts to
 * ApplicationEvent notifications and one to the ShowToast command. Both write the Content
 * property, whose setter raises a property-changed notification every time it runs. An error event
 * carries an ErrorContext: its Error value picks the message, and its Data holds extra detail,
 * either a Vuforia state number or a localization key. Any case that has no branch leaves Content
 * unchanged, so the previous message stays.
 */
namespace Ixvalin.ComponentModel
{
    using Ixvalin.ComponentModel.EventSystem;
    using Ixvalin.Localization;
    using UnityEngine;

    /// <summary>
    /// A view model of toast
    /// </summary>
    public sealed class ToastViewModel : ViewModel, ICommander<ApplicationCommand>
    {
        #region Fields

        /// <summary>
        /// The content to be showed
        /// </summary>
        private string _content;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the content to be showed
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }

            private set
            {
                // The setter never compares the old and new values, so setting the same text twice
                // still sends two notifications to listeners.
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        #endregion Properties

        #region Event handlers

        /// <summary>
        /// The handler of <see cref="ApplicationEvent" />
        /// </summary>
        /// <param name="args">The event arguments</param>
        [EventCallback(typeof(ApplicationEvent))]
        private void OnApplicationEvent(EventArgs args)
        {
            // An event value with no case below is ignored, and Content keeps the text it had.
            switch (args.GetUnderlyingEvent<ApplicationEvent>())
            {
                case ApplicationEvent.SaveScreenshotOrRecordingComplete:
                    Content = Localizer.Default["Successfully saved to your device"];
                    break;
                case ApplicationEvent.SignUpComplete:
                    Content = Localizer.Default["Successfully signed up"];
                    break;
                case ApplicationEvent.SignInComplete:
                    Content = Localizer.Default["Successfully signed in"];
                    break;
                case ApplicationEvent.ApplicationErrorRaised:
                    // Data is cast directly to ErrorContext, so an error raised with any other
                    // payload type throws InvalidCastException here.
                    var context = (ErrorContext)args.Data;
                    switch (context.Error)
                    {
                        case ApplicationError.CloudRecoInitializeFailed:
                            // Data is unboxed as an int and then converted to the enum, so it must
                            // be a boxed int; a boxed long, for example, throws at the unboxing
                            // step.
                            var initState = (Vuforia.TargetFinder.InitState)(int)context.Data;
                            switch (initState)
                            {
                                // These three states are not failures, so they are only logged and
                                // no toast text is set.
                                case Vuforia.TargetFinder.InitState.INIT_DEFAULT:
                                case Vuforia.TargetFinder.InitState.INIT_RUNNING:
                                case Vuforia.TargetFinder.InitState.INIT_SUCCESS:
                                    Debug.Log(initState);
                                    break;
                                case Vuforia.TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION:
                                    Content = Localizer.Default["No network connection"];
                                    Debug.LogError(initState);
                                    break;
                                case Vuforia.TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE:
                                    Content = Localizer.Default["Service not available"];
                                    Debug.LogError(initState);
                                    break;
                                // Any other init state is logged as an error but leaves Content
                                // untouched, so no new message appears for it.
                                default:
                                    Debug.LogError(initState);
                                    break;
                            }
                            break;
                        case ApplicationError.CloudRecoUpdateFailed:
                            var updateState = (Vuforia.TargetFinder.UpdateState)(int)context.Data;
                            // Update states with no case here leave Content as it was.
                            switch (updateState)
                            {
                                case Vuforia.TargetFinder.UpdateState.UPDATE_NO_MATCH:
                                    Content = Localizer.Default["No match found"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_NO_REQUEST:
                                    Content = Localizer.Default["No request"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_AUTHORIZATION_FAILED:
                                    Content = Localizer.Default["The cloud recognition service access keys are incorrect or have expired"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_PROJECT_SUSPENDED:
                                    Content = Localizer.Default["The cloud recognition service has been suspended"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION:
                                    Content = Localizer.Default["Please check your internet connection and try again"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_SERVICE_NOT_AVAILABLE:
                                    Content = Localizer.Default["Service not available"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_BAD_FRAME_QUALITY:
                                    Content = Localizer.Default["Bad frame quality"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_UPDATE_SDK:
                                    Content = Localizer.Default["SDK outdated"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE:
                                    Content = Localizer.Default["Timestamp out of range"];
                                    break;
                                case Vuforia.TargetFinder.UpdateState.UPDATE_ERROR_REQUEST_TIMEOUT:
                                    Content = Localizer.Default["Request timeout"];
                                    break;
                            }

                            // This log runs for every update state that reaches this branch,
                            // whether or not a case above matched it.
                            Debug.LogError(updateState);
                            break;
                        case ApplicationError.RequestMatchesFailed:
                        case ApplicationError.SignInFailed:
                        case ApplicationError.SignUpFailed:
                        case ApplicationError.ResetPasswordFailed:
                        case ApplicationError.AddBookmarkFailed:
                        case ApplicationError.RemoveBookmarkFailed:
                        case ApplicationError.GetBookmarksFailed:
                        case ApplicationError.UploadVideoFailed:
                            // For these errors Data is cast to string and used as the localization
                            // key, so the wording comes from whoever raised the error; a
                            // non-string payload throws InvalidCastException.
                            Content = Localizer.Default[(string)context.Data];
                            break;
                        case ApplicationError.ShareFailed:
                            Content = Localizer.Default["Failed to share content"];
                            break;
                        case ApplicationError.DownloadScenesFailed:
                            Content = Localizer.Default["Failed to download resources"];
                            break;
                        default:
                            // Errors without their own case show the enum member's name, which is
                            // not passed through the localizer.
                            Content = context.Error.ToString();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The handler of <see cref="E:Toast" />
        /// </summary>
        /// <param name="content">The content to be showed</param>
        [EventCallback(ApplicationCommand.ShowToast)]
        private void OnToast(string content)
        {
            // Unlike the event handler, this passes the text through as given, without a Localizer
            // lookup, so the sender must supply the final wording.
            Content = content;
        }

        #endregion Event handlers
    }
}
