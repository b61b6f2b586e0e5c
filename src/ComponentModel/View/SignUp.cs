/*
 * A swipeable sign-up page that clears its four fields each time it is shown and sends them
 * together as one UserSignUp command. A right swipe that ends inside the boundary counts as
 * pressing the back button.
 */
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View {
    using FlexiFramework.Tween;
    using FlexiFramework.Tween.EasingCurve;
    
    public class SignUp : UISwipeView {

        [SerializeField]
        private Button _back;

        [SerializeField]
        private InputField _confirmPassword;

        [SerializeField]
        private InputField _email;

        [SerializeField]
        private InputField _password;

        [SerializeField]
        private InputField _userName;
        
        protected override AlphaType AlphaTransition {
            get { return AlphaType.DirectBeforeShowDirectAfterHide; }
        }

        protected override void OnShow(float duration, EaseType easeType) {
            // All four fields are reset before the base show, so a reopened page starts blank.
            _userName.text = string.Empty;
            _password.text = string.Empty;
            _email.text = string.Empty;
            _confirmPassword.text = string.Empty;
            base.OnShow(duration, easeType);
        }

        protected override void OnSwipe(bool inBoundary, bool right) {
            if (inBoundary && right) {
                // Invoking the button's onClick runs whatever the back button is wired to, so
                // swiping and tapping cannot behave differently.
                _back.onClick.Invoke();
            }
        }

        public void SendSignUp() {
            // "repeat" is sent next to "pwd" without comparing them. The receiver refuses a mismatch.
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignUp, 
                new System.Collections.Generic.Dictionary<string, string> {
                    {"name", _userName.text},
                    {"email", _email.text},
                    {"pwd", _password.text},
                    {"repeat", _confirmPassword.text},
            });
        }

    }
}
