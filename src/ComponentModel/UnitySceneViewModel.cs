namespace Ixvalin.ComponentModel
{
    using Ixvalin.ComponentModel.Configuration;
    using FlexiFramework.Tween.EasingCurve;
    using UnityEngine;

    /// <summary>
    /// A view model of Unity scene
    /// </summary>
    public class UnitySceneViewModel : ThreeDSceneViewModel
    {
#pragma warning disable 414
        [Configurable("interaction.unity.enabled")]
        public bool interaction = true;
        [Configurable("interaction.unity.translate")]
        public bool translate = true;
        [Configurable("interaction.unity.zoom")]
        public bool zoom = true;
        [Configurable("interaction.unity.rotate")]
        public bool rotate = true;
        [Configurable("overlay.unity.enabled")]
        public bool overlay = true;
        [Configurable("overlay.unity.position")]
        public Vector3 overlayPosition;
        [Configurable("overlay.unity.rotation")]
        public Vector3 overlayRotation;
        [Configurable("overlay.unity.duration")]
        public float overlayDuration;
        [Configurable("overlay.unity.ease")]
        public EasingCurve.EaseType overlayEase;
        public bool autoMute = true;
        /// <summary>
        /// This is off by default, so child objects get OnPaused, OnResumed, OnReset, OnLost and
        /// OnTracked only when it is enabled.
        /// </summary>
        public bool broadcast;
#pragma warning restore 414

        /// <summary>
        /// Gets a value indicating whether a single tap to toggle interaction mode
        /// </summary>
        public override bool Interactable
        {
            get
            {
                return interaction;
            }
        }

        /// <summary>
        /// Gets a value indicating whether enable translation
        /// </summary>
        public override bool Translatable
        {
            get
            {
                return translate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether enable zooming
        /// </summary>
        public override bool Zoomable
        {
            get
            {
                return zoom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether enable rotating
        /// </summary>
        public override bool Rotatable
        {
            get
            {
                return rotate;
            }
        }

        /// <summary>
        /// Raises the paused event
        /// </summary>
        protected override void OnPausedInternal()
        {
            base.OnPausedInternal();

            // Turn off all sounds when autoMute is set
            var audioSources = GetComponentsInChildren<AudioSource>();
            // GetComponentsInChildren without includeInactive skips inactive objects, so their
            // AudioSources are not muted here.
            foreach (var audioSource in audioSources)
            {
                audioSource.mute |= autoMute;
            }

            if (broadcast)
            {
                // DontRequireReceiver lets children without a matching method ignore the message
                // instead of logging an error.
                BroadcastMessage("OnPaused", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Raises the resumed event
        /// </summary>
        protected override void OnResumedInternal()
        {
            base.OnResumedInternal();

            // Turn on all sounds
            var audioSources = GetComponentsInChildren<AudioSource>();
            foreach (var audioSource in audioSources)
            {
                // Every active source is unmuted, including any that were muted before the pause.
                // The earlier mute state is not restored.
                audioSource.mute = false;
            }

            if (broadcast)
            {
                BroadcastMessage("OnResumed", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Raises the reset event
        /// </summary>
        protected override void OnResetInternal()
        {
            // Reset only forwards the message and does not touch audio.
            base.OnResetInternal();

            if (broadcast)
            {
                BroadcastMessage("OnReset", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Gets a value indicating whether follow the marker or not after the content appeared
        /// </summary>
        protected override bool EnableOverlay
        {
            get
            {
                return overlay;
            }
        }

        /// <summary>
        /// Gets duration to follow the marker
        /// </summary>
        protected override float OverlayDuration
        {
            get
            {
                return overlayDuration;
            }
        }

        /// <summary>
        /// Gets the start position to follow the marker
        /// </summary>
        protected override Vector3 OverlayPosition
        {
            get
            {
                return overlayPosition;
            }
        }

        /// <summary>
        /// Gets the animating ease to follow the marker
        /// </summary>
        protected override EasingCurve.EaseType OverlayEase
        {
            get
            {
                return overlayEase;
            }
        }

        /// <summary>
        /// Gets the rotation to follow the marker
        /// </summary>
        protected override Vector3 OverlayRotation
        {
            get
            {
                return overlayRotation;
            }
        }

        /// <summary>
        /// Raises the lost event
        /// </summary>
        protected override void OnLostInternal()
        {
            base.OnLostInternal();

            if (broadcast)
            {
                BroadcastMessage("OnLost", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Raises the tracked event
        /// </summary>
        protected override void OnTrackedInternal()
        {
            // The base runs first, and then the children are told.
            base.OnTrackedInternal();

            if (broadcast)
            {
                BroadcastMessage("OnTracked", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
