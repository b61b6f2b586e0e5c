using System.Collections;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using UnityEngine;

using Vuforia;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel of cloud recognition: follows the recognition service and the tracked target, asks
    /// the server for the images matching a recognised target, and loads the selected image's content on
    /// the target.
    /// </summary>
    public sealed class CloudRecoViewModel : TargetViewModel, ICloudRecoEventHandler, ITrackableEventHandler
    {
        [SerializeField]
        private CloudRecoBehaviour _cloudReco;

        /// <summary>
        /// The template each recognised target is tracked as.
        /// </summary>
        [SerializeField]
        private ImageTargetBehaviour _imageTarget;

        private bool _initialized;
        private GameObject _currentTrackable;

        /// <summary>
        /// Gets a value indicating whether the recognition service is ready
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                _initialized = value;
                OnPropertyChanged("Initialized");
            }
        }

        /// <summary>
        /// Gets the tracked target the content is shown on
        /// </summary>
        public GameObject CurrentTrackable
        {
            get
            {
                return _currentTrackable;
            }
            private set
            {
                _currentTrackable = value;
                OnPropertyChanged("CurrentTrackable");
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _cloudReco.RegisterEventHandler(this);
        }

        public void OnInitialized()
        {
            Initialized = true;
            VuforiaState = VuforiaState.Initialized;
        }

        public void OnInitError(TargetFinder.InitState initError)
        {
            RaiseError(ApplicationError.CloudRecoInitializeFailed, (int)initError);
        }

        public void OnUpdateError(TargetFinder.UpdateState updateError)
        {
            RaiseError(ApplicationError.CloudRecoUpdateFailed, (int)updateError);
        }

        public void OnStateChanged(bool scanning)
        {
            VuforiaState = scanning ? VuforiaState.Tracking : VuforiaState.Idle;
        }

        public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult)
        {
            // One target at a time: scanning stops until the target is closed.
            _cloudReco.CloudRecoEnabled = false;
            var target = _cloudReco.EnableTracking(targetSearchResult, _imageTarget);
            target.RegisterTrackableEventHandler(this);
            CurrentTrackable = target.gameObject;
            StartCoroutine(RequestMatches(targetSearchResult.UniqueTargetId));
        }

        public void OnTrackableStateChanged(bool tracked)
        {
            VuforiaState = tracked ? VuforiaState.Tracked : VuforiaState.Lost;
        }

        private IEnumerator RequestMatches(string vuid)
        {
            using (var request = new RequestMatches(vuid))
            {
                yield return request;

                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.RequestMatchesFailed, request.ErrorString);
                    OnCloseTarget();
                    yield break;
                }

                EventDispatcher.QueueEvent(this, ApplicationEvent.RequestMatchesComplete, request.Searches);
                EventDispatcher.QueueEvent(this, ApplicationEvent.SearchResultSelected, request.Searches[0]);
            }
        }

        [EventCallback(ApplicationEvent.SearchResultSelected)]
        [EventCallback(ApplicationCommand.SwitchSearchResult)]
        private IEnumerator OnSearchResultSelected(ImageSearchData search)
        {
            if (!CurrentTrackable)
            {
                yield break;
            }

            TargetState = TargetState.Loading;
            EventDispatcher.QueueEvent(this, ApplicationEvent.CurrentImageChanged, search.image);
            yield return null;
            TargetState = TargetState.Loaded;
        }

        [EventCallback(ApplicationCommand.PauseCamera)]
        private void OnPauseCamera()
        {
            CameraDevice.Instance.Stop();
        }

        [EventCallback(ApplicationCommand.ResumeCamera)]
        private void OnResumeCamera()
        {
            CameraDevice.Instance.Start();
        }

        /// <summary>
        /// Destroys the target with the content on it and scans again.
        /// </summary>
        [EventCallback(ApplicationCommand.CloseTarget)]
        private void OnCloseTarget()
        {
            if (CurrentTrackable)
            {
                Destroy(CurrentTrackable);
            }

            CurrentTrackable = null;
            TargetState = TargetState.Destroyed;
            _cloudReco.CloudRecoEnabled = true;
        }
    } // CloudRecoViewModel
} // Ixvalin.ComponentModel
