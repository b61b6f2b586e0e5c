/*
 * Lets the user move, scale and turn 3D content once a tap has switched interaction on. Awake
 * records the starting local pose, which a reset restores. With the overlay enabled, losing the
 * target eases the content to a fixed pose in a coroutine, and tracking eases it back. A reset,
 * and each new move, first stops any running move, so two moves never fight over the transform.
 */
using System.Collections;

using FlexiFramework.Tween.EasingCurve;

using TouchScript.Gestures;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// A view model of 3D content: a tap toggles interaction, in which drag, pinch and twist move, scale
    /// and turn it; lost with the overlay on it moves to the overlay pose, and back when tracked.
    /// </summary>
    [RequireComponent(typeof(TapGesture), typeof(TransformGesture))]
    public abstract class ThreeDSceneViewModel : SceneViewModel
    {
        private Vector3 _position;
        private Vector3 _scale;
        private Quaternion _rotation;

        public abstract bool Interactable { get; }

        public abstract bool Translatable { get; }

        public abstract bool Zoomable { get; }

        public abstract bool Rotatable { get; }

        /// <summary>
        /// Gets a value indicating whether taps, drags, pinches and twists now act on the content
        /// </summary>
        public bool Interacting { get; private set; }

        protected abstract bool EnableOverlay { get; }

        protected abstract float OverlayDuration { get; }

        protected abstract Vector3 OverlayPosition { get; }

        protected abstract Vector3 OverlayRotation { get; }

        protected abstract EaseType OverlayEase { get; }

        protected override void Awake()
        {
            base.Awake();
            // Captured once, before any gesture or overlay move, so this is the pose that reset
            // and tracking return to; only a reset also restores the scale.
            _position = transform.localPosition;
            _scale = transform.localScale;
            _rotation = transform.localRotation;
            GetComponent<TapGesture>().Tapped += OnTapped;
            GetComponent<TransformGesture>().Transformed += OnTransformed;
        }

        private void OnTapped(object sender, System.EventArgs e)
        {
            if (Interactable)
            {
                Interacting = !Interacting;
            }
        }

        private void OnTransformed(object sender, System.EventArgs e)
        {
            if (!Interacting)
            {
                return;
            }

            var gesture = (TransformGesture)sender;
            if (Translatable)
            {
                transform.localPosition += gesture.DeltaPosition;
            }
            if (Zoomable)
            {
                // DeltaScale is a factor, so 1 leaves the size alone and 1.1 on a scale of 2 gives
                // 2.2.
                transform.localScale *= gesture.DeltaScale;
            }
            if (Rotatable)
            {
                // The twist turns only about the local Y axis and is added to the current Euler
                // angles.
                transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + new Vector3(0, gesture.DeltaRotation, 0));
            }
        }

        /// <summary>
        /// Puts the content back as it came.
        /// </summary>
        protected override void OnResetInternal()
        {
            base.OnResetInternal();
            // Stops any overlay move still running, which would otherwise overwrite the restored
            // pose on its next frame.
            StopAllCoroutines();
            Interacting = false;
            transform.localPosition = _position;
            transform.localScale = _scale;
            transform.localRotation = _rotation;
        }

        protected override void OnLostInternal()
        {
            base.OnLostInternal();
            if (EnableOverlay)
            {
                StopAllCoroutines();
                StartCoroutine(MoveTo(OverlayPosition, Quaternion.Euler(OverlayRotation)));
            }
        }

        protected override void OnTrackedInternal()
        {
            base.OnTrackedInternal();
            if (EnableOverlay)
            {
                StopAllCoroutines();
                // Returns to the Awake pose, not to where the user had moved the content before
                // the target was lost.
                StartCoroutine(MoveTo(_position, _rotation));
            }
        }

        private IEnumerator MoveTo(Vector3 position, Quaternion rotation)
        {
            var fromPosition = transform.localPosition;
            var fromRotation = transform.localRotation;
            // The loop never reaches t = 1, so the last two lines snap to the target, and with
            // OverlayDuration at 0 or less the content jumps at once. For 1 s at 0.25 s frames,
            // the fractions eased are 0, 0.25, 0.5 and 0.75, then the content snaps. The move
            // starts from the current pose, so an interrupted move carries on from where it
            // stopped.
            for (var elapsed = 0f; elapsed < OverlayDuration; elapsed += Time.deltaTime)
            {
                var t = Easing.Evaluate(OverlayEase, elapsed / OverlayDuration);
                transform.localPosition = Vector3.Lerp(fromPosition, position, t);
                transform.localRotation = Quaternion.Lerp(fromRotation, rotation, t);
                yield return null;
            }
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
    } // ThreeDSceneViewModel
} // Ixvalin.ComponentModel
