/*
 * Shows and hides a sign-in popup based on the view model's SigningIn flag, and sends the two
 * typed fields as a UserSignIn command. Close does not hide the popup itself: it clears SigningIn,
 * and the property-changed callback then calls Hide, so the flag alone decides visibility. Each
 * showing starts with empty fields and slides the panel into place; hiding slides it off the other
 * way.
 */
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.ComponentModel.View {
    using Observable;
    using UnityEngine.UI;
    using FlexiFramework.Tween;
    using FlexiFramework.Tween.EasingCurve;

    [RequireComponent(typeof(SignInPopupViewModel))]
    public sealed class SignInPopup : UIView<SignInPopupViewModel> {

        [SerializeField]
        private InputField _account;

        [SerializeField]
        private InputField _password;

        #region ViewModel Changed Response
        
        [PropertyChangedCallback("SigningIn")]
        private void OnSigningIn() {
            if (Context.SigningIn) {
                Show();
            }
            else {
                Hide();
            }
        }

        #endregion
        
        public void Close() {
            Context.SigningIn = false;
        }

        public void SendSignIn() {
            // The text is sent exactly as typed under the keys "name" and "pwd". Nothing is
            // checked or trimmed here, so empty fields go out as empty strings.
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignIn, 
                new System.Collections.Generic.Dictionary<string, string> {
                    {"name", _account.text},
                    {"pwd", _password.text}
                });
        }

        protected override AlphaType AlphaTransition {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnShow(float duration, EaseType easeType) {
            // Both fields are cleared before the base show, so earlier input is never visible when
            // the popup opens again.
            _account.text = string.Empty;
            _password.text = string.Empty;
            base.OnShow(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.VerticalAlignment.TopOnTop)
                .SetDuration(duration).SetEase(easeType)
                .StartWith(this);
        }

        protected override void OnHide(float duration, EaseType easeType) {
            base.OnHide(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.VerticalAlignment.TopOnBottom)
                .SetDuration(duration).SetEase(easeType)
                .StartWith(this);
        }

    }
}
