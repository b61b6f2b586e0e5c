// Stand-in of the Vuforia AR SDK (camera, tracking and cloud recognition): plain, no camera or service
// runs here. The host says what the camera sees (CloudRecoBehaviour.Sees, ReportInitError,
// ReportUpdateError) and whether a target is in view (ImageTargetBehaviour.SetTracked). Not part of the app.
using System.Collections.Generic;

using UnityEngine;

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

        public struct TargetSearchResult
        {
            public string TargetName;
            public string UniqueTargetId;
        }
    }

    public interface ICloudRecoEventHandler
    {
        void OnInitialized();

        void OnInitError(TargetFinder.InitState initError);

        void OnUpdateError(TargetFinder.UpdateState updateError);

        void OnStateChanged(bool scanning);

        void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(bool tracked);
    }

    /// <summary>The device camera: recognition sees nothing while it is stopped.</summary>
    public sealed class CameraDevice
    {
        private static CameraDevice _instance = new CameraDevice();

        public static CameraDevice Instance
        {
            get { return _instance; }
        }

        public bool IsRunning { get; private set; }

        public bool Start()
        {
            IsRunning = true;
            return true;
        }

        public bool Stop()
        {
            IsRunning = false;
            return true;
        }

        internal static void Reset()
        {
            _instance = new CameraDevice();
        }
    }

    /// <summary>Cloud recognition: initialises on Start, then reports what the camera sees while scanning.</summary>
    public class CloudRecoBehaviour : MonoBehaviour
    {
        private readonly List<ICloudRecoEventHandler> _handlers = new List<ICloudRecoEventHandler>();
        private bool _scanning;
        private bool _initialized;

        /// <summary>Set by the host before the start to make initialisation fail.</summary>
        public TargetFinder.InitState InitError = TargetFinder.InitState.INIT_SUCCESS;

        public bool CloudRecoEnabled
        {
            get
            {
                return _scanning;
            }
            set
            {
                if (_scanning == value || !_initialized)
                {
                    return;
                }
                _scanning = value;
                foreach (var handler in _handlers.ToArray())
                {
                    handler.OnStateChanged(value);
                }
            }
        }

        public void RegisterEventHandler(ICloudRecoEventHandler handler)
        {
            _handlers.Add(handler);
        }

        private void Start()
        {
            CameraDevice.Instance.Start();
            if (InitError != TargetFinder.InitState.INIT_SUCCESS)
            {
                foreach (var handler in _handlers.ToArray())
                {
                    handler.OnInitError(InitError);
                }
                return;
            }
            _initialized = true;
            foreach (var handler in _handlers.ToArray())
            {
                handler.OnInitialized();
            }
            CloudRecoEnabled = true;
        }

        /// <summary>The camera sees a target of the cloud database; reported while scanning with the camera on.</summary>
        public bool Sees(string targetId)
        {
            if (!_scanning || !CameraDevice.Instance.IsRunning)
            {
                return false;
            }
            var result = new TargetFinder.TargetSearchResult { TargetName = targetId, UniqueTargetId = targetId };
            foreach (var handler in _handlers.ToArray())
            {
                handler.OnNewSearchResult(result);
            }
            return true;
        }

        public void ReportUpdateError(TargetFinder.UpdateState state)
        {
            foreach (var handler in _handlers.ToArray())
            {
                handler.OnUpdateError(state);
            }
        }

        /// <summary>Tracks a result as a copy of the image target template, named after the target.</summary>
        public ImageTargetBehaviour EnableTracking(TargetFinder.TargetSearchResult result, ImageTargetBehaviour template)
        {
            var target = Instantiate(template);
            target.gameObject.name = result.TargetName;
            target.gameObject.SetActive(true);
            return target;
        }
    }

    /// <summary>A tracked image in the scene; content shown on it goes under its transform.</summary>
    public class ImageTargetBehaviour : MonoBehaviour
    {
        private readonly List<ITrackableEventHandler> _handlers = new List<ITrackableEventHandler>();

        public bool Tracked { get; private set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            _handlers.Add(handler);
        }

        /// <summary>The host: the target comes into view or leaves it.</summary>
        public void SetTracked(bool tracked)
        {
            if (Tracked == tracked)
            {
                return;
            }
            Tracked = tracked;
            foreach (var handler in _handlers.ToArray())
            {
                handler.OnTrackableStateChanged(tracked);
            }
        }
    }
}
