/*
 * Declares the values naming the application's states, bus events, commands and errors, and the
 * recognition modes, recognition states and target states. The event bus keys its callbacks by
 * these boxed values. A boxed enum equals only a value of its own type, so a handler for one enum
 * never receives another enum's value that has the same number.
 */
namespace Ixvalin.ComponentModel
{
    public enum ApplicationState
    {
        None,
        Loading,
        Loaded,
    }

    public enum ApplicationEvent
    {
        ApplicationStateChanged,
        UserStateChanged,
        ApplicationErrorRaised,
        SignInBegin,
        SignInComplete,
        SignUpBegin,
        SignUpComplete,
        ResetPasswordBegin,
        ResetPasswordComplete,
        SignOutComplete,
        SharingComplete,
        CurrentImageChanged,
        SaveScreenshotOrRecordingComplete,
        SearchResultSelected,
        Resumed,
        CheckBookmarkStateComplete,
        RequestMatchesComplete,
        RecordingBegin,
        RecordingProgressChanged,
        RecordingComplete,
        VuforiaStateChanged,
        VuforiaModeChanged,
        TargetStateChanged,
    }

    public enum ApplicationCommand
    {
        UserSignIn,
        UserSignUp,
        UserSignOut,
        ResetPassword,
        ShowToast,
        ShowPopup,
        AddAnalyticsEvent,
        AddAnalyticsEventWithData,
        PlayInFullScreen,
        SwitchSearchResult,
        ToggleRecording,
        CaptureScreen,
        CloseTarget,
        ResetTarget,
        BookmarkIn,
        BookmarkOut,
        PauseCamera,
        ResumeCamera,
        SubmitComment,
    }

    public enum ApplicationError
    {
        /// <summary>
        /// These are raised through RaiseError; CommentsViewModel, for example, passes
        /// SubmitCommentFailed with the request's error string.
        /// </summary>
        SignInFailed,
        SignUpFailed,
        ResetPasswordFailed,
        CloudRecoInitializeFailed,
        CloudRecoUpdateFailed,
        RequestMatchesFailed,
        AddBookmarkFailed,
        RemoveBookmarkFailed,
        GetBookmarksFailed,
        UploadVideoFailed,
        ShareFailed,
        DownloadScenesFailed,
        SubmitCommentFailed,
    }

    public enum VuforiaMode
    {
        Local,
        Remote,
        Cloud,
    }

    public enum VuforiaState
    {
        /// <summary>
        /// The example host watches VuforiaState under the label "camera" and TargetState under the
        /// label "content".
        /// </summary>
        None,
        Initialized,
        Started,
        Idle,
        Tracking,
        Tracked,
        Lost,
    }

    public enum TargetState
    {
        None,
        Loading,
        Loaded,
        Destroyed,
        Error,
    }

    /// <summary>
    /// Sent as its integer value; the codes match the upload's platform codes.
    /// </summary>
    public enum AnalyticsPlatform
    {
        /// <summary>
        /// The numbers are explicit because the value is sent as an integer, so renumbering would
        /// change what the upload receives.
        /// </summary>
        WeChat = 1,
        Other = 2,
    }
} // Ixvalin.ComponentModel
