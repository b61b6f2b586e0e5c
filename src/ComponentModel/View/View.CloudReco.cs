/*
 * Shows a loading indicator on the current trackable while its target content loads, and turns a
 * particle object on or off with tracking and initialization state. On Loading, a prefab named by
 * _style is loaded asynchronously from "Views/", instantiated, placed under the trackable and
 * shown one frame later through its UIView. Loaded, Destroyed and Error all go through
 * HideIndicator, which destroys the indicator.
 */
using UnityEngine;
using System.Collections;
using Ixvalin.ComponentModel.Observable;
using System.Collections.Generic;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(CloudRecoViewModel))]
    public sealed class CloudReco : View<CloudRecoViewModel>
    {
        /// <summary>
        /// Holds the indicator instance currently alive; it tests false when there is none or after
        /// it has been destroyed.
        /// </summary>
        private GameObject  _loading;

        #region Serialize
        [SerializeField]
        private GameObject  _particles;
        /// <summary>
        /// The name of the prefab under Resources/Views, so the default loads "Views/ProgressPie".
        /// </summary>
        [SerializeField]
        private string      _style = "ProgressPie";
        #endregion

        [PropertyChangedCallback("TargetState")]
        private IEnumerator  OnTargetStateChanged()
        {
            // Without a current trackable, every state is ignored, including the ones that would
            // hide the indicator.
            if (!Context.CurrentTrackable)
                yield break;

            switch (Context.TargetState)
            {
                case TargetState.Loading:
                    // Only one indicator exists at a time. A repeated Loading is ignored until
                    // HideIndicator destroys it.
                    if (_loading)
                        yield break;
                    
                    ResourceRequest request = Resources.LoadAsync<GameObject> ("Views/" + _style);
                    yield return request;

                    // Loading may have ended while the indicator was loading.
                    if (Context.TargetState != TargetState.Loading)
                        yield break;

                    // If the asset is missing or is not a GameObject, no indicator appears.
                    if (request.asset is GameObject)
                    {
                        _loading = Instantiate(request.asset as GameObject);

                        if (_loading)
                        {
                            var viewmodel = _loading.GetComponent<SceneViewModel>();
                            // The indicator is placed on the target only when it carries a
                            // SceneViewModel; otherwise it stays at the scene root with its prefab
                            // transform.
                            if (viewmodel) 
                            {
                                _loading.transform.SetParent( Context.CurrentTrackable.transform, false);
                                // A scale of 0.001 on each axis makes 1000 canvas units span one
                                // local unit of the trackable. A 90 degree turn about X lays the
                                // canvas in the trackable's XZ plane.
                                _loading.transform.localScale = Vector3.one / 1000f; 
                                _loading.transform.localRotation = Quaternion.Euler( 90f, 0f, 0f);
								// The prefab is expected to have a Canvas; it is given the main
								// camera.
								_loading.GetComponent<Canvas>().worldCamera = Camera.main;
                            }
                            // Show is called on the next frame, after the placement above.
                            yield return null;

                            var uiview = _loading.GetComponent<UIView>();
                            if (uiview)
                                uiview.Show();
                        }
                    }
                    break;
                case TargetState.Loaded:
                case TargetState.Destroyed:
                    HideIndicator();
                    break;
                case TargetState.Error:
                    HideIndicator();
                    break;
            }
        }

		[PropertyChangedCallback("VuforiaState")]
		private void OnVuforiaStateChanged ()
		{
            switch (Context.VuforiaState)
            {
                case VuforiaState.Tracking:
                    // In Tracking, the particles turn on only after initialization.
                    if (_particles && Context.Initialized)
                        _particles.SetActive(true);
                    break;
                default:
                    if (_particles)
                        _particles.SetActive(false);
                    break;
            }
		}

        [PropertyChangedCallback("Initialized")]
        private void OnInitializeChanged()
        {
            // This follows Initialized alone, so it can turn the particles on while the state is
            // not Tracking.
            if (_particles)
                _particles.SetActive(Context.Initialized);
        }

        private void HideIndicator()
        {
            if (_loading)
            {
                var loadingView = _loading.GetComponent<UIView>();
                if (loadingView) {
                    loadingView.Hide();
                    // The half-second delay lets Hide run before the object is destroyed. During
                    // that window _loading still tests true, so a new Loading state is skipped.
                    Destroy( _loading, 0.5f);
                }
                else
                    Destroy( _loading);
            }
        }
    }
}
