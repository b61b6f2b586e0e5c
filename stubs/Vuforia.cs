// Stand-in of the Vuforia AR SDK (camera, tracking and cloud recognition): plain, no camera or service
// runs here; the host says what the camera sees. Not part of the app.
namespace Vuforia
{
    public class TargetFinder
    {
        public enum InitState
        {
            INIT_DEFAULT,
            INIT_RUNNING,
            INIT_SUCCESS,
            INIT_ERROR_NO_NETWORK_CONNECTION,
            INIT_ERROR_SERVICE_NOT_AVAILABLE,
        }

        public enum UpdateState
        {
            UPDATE_NO_MATCH,
            UPDATE_NO_REQUEST,
            UPDATE_ERROR_AUTHORIZATION_FAILED,
            UPDATE_ERROR_PROJECT_SUSPENDED,
            UPDATE_ERROR_NO_NETWORK_CONNECTION,
            UPDATE_ERROR_SERVICE_NOT_AVAILABLE,
            UPDATE_ERROR_BAD_FRAME_QUALITY,
            UPDATE_ERROR_UPDATE_SDK,
            UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE,
            UPDATE_ERROR_REQUEST_TIMEOUT,
        }
    }
}
