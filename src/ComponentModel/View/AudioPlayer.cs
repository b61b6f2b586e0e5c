/*
 * Copies the AudioPlayerViewModel's background image and colours, text and font size onto a
 * RawImage and a Text.
 */
namespace Ixvalin.ComponentModel.View {
    using UnityEngine;
    using UnityEngine.UI;
    using Observable;

    [RequireComponent(typeof(AudioPlayerViewModel))]
    public sealed class AudioPlayer : View<AudioPlayerViewModel> {
        [SerializeField]
        private RawImage _background;

        [SerializeField]
        private Text _foreground;

        /// <summary>
        /// Either property reapplies both, so the image and its tint stay in step whichever one
        /// changed.
        /// </summary>
        [PropertyChangedCallback("Background")]
        [PropertyChangedCallback("BackgroundColor")]
        private void OnBackgroundChanged() {
            _background.texture = Context.Background;
            _background.color = Context.BackgroundColor;
        }

        /// <summary>
        /// Any of the three reapplies text, colour and size together; nothing is applied until one
        /// of them is notified.
        /// </summary>
        [PropertyChangedCallback("Foreground")]
        [PropertyChangedCallback("ForegroundColor")]
        [PropertyChangedCallback("FontSize")]
        private void OnForegroundChanged() {
            _foreground.text = Context.Foreground;
            _foreground.color = Context.ForegroundColor;
            _foreground.fontSize = Context.FontSize;
        }
    }
}
