/*
 * Shows each new message from the ToastViewModel and hides the panel after a fixed time,
 * restarting the timer when another message arrives before the time is up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(ToastViewModel))]
    public sealed class Toast : UIView<ToastViewModel>
    {
        #region Serialize
        [SerializeField]
        private Text    _text;
        [SerializeField]
        private float   _duration = 2f;
        #endregion

        private Coroutine   _hiding;

        [PropertyChangedCallback("Content")]
        private void OnContentChanged()
        {
            _text.text = Context.Content;
            // Show runs for every message, even while the toast is already visible.
            Show();

            // A newer message starts the time again.
            if (_hiding != null)
                StopCoroutine(_hiding);
            _hiding = StartCoroutine(HideLater());
        }

        private IEnumerator HideLater()
        {
            // Counts down by frame time: 2 s at 0.5 s frames waits four frames before hiding.
            for (var time = _duration; time > 0; time -= Time.deltaTime)
                yield return null;
            Hide();
        }
    }
}
