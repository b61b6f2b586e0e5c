/*
 * Binds a UI view to its VideoPlayerViewModel. The toggle graphic is hidden during playback, and a
 * chroma-key material on the player graphic follows the model's key colour, threshold and slope.
 */
namespace Ixvalin.ComponentModel.View {
    using UnityEngine;
    using UnityEngine.UI;
    using Observable;

    [RequireComponent(typeof(VideoPlayerViewModel))]
    public sealed class VideoPlayer : View<VideoPlayerViewModel> {
        [SerializeField]
        private Graphic _toggle;

        [SerializeField]
        private Graphic _player;

        [SerializeField]
        private Shader _shader;

        [PropertyChangedCallback("IsPlaying")]
        private void OnPlayStateChanged() {
            if (_toggle) {
                // The toggle is visible only while playback is stopped.
                _toggle.enabled = !Context.IsPlaying;
            }
        }

        [PropertyChangedCallback("ChromaKey")]
        private void OnChromaKeyChanged() {
            // The new material starts from the shader's defaults, so the current threshold and
            // slope are written into it again.
            _player.material = new Material(_shader);
            _player.material.SetColor("_keyingColor", Context.ChromaKey);
            OnThresholdChanged();
            OnSlopeChanged();
        }

        [PropertyChangedCallback("Threshold")]
        private void OnThresholdChanged() {
            // This updates the current material in place. A later ChromaKey change builds a fresh
            // material and applies this value to it again.
            _player.material.SetFloat("_thresh", Context.Threshold);
        }

        [PropertyChangedCallback("Slope")]
        private void OnSlopeChanged() {
            _player.material.SetFloat("_slope", Context.Slope);
        }
    }
}
