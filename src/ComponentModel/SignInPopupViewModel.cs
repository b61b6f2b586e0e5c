using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The sign-in popup's state: SigningIn is set by a user action that needs a signed-in user and
    /// cleared once a sign-in completes.
    /// </summary>
    public sealed class SignInPopupViewModel : ViewModel
    {
        private bool _signingIn;

        public bool SigningIn
        {
            get { return _signingIn; }
            set
            {
                if (_signingIn == value)
                {
                    return;
                }
                _signingIn = value;
                OnPropertyChanged("SigningIn");
            }
        }

        /// <summary>
        /// Opens every sign-in popup: what an action that needs a signed-in user does without one.
        /// </summary>
        public static void AskForSignIn()
        {
            foreach (var popup in FindObjectsOfType<SignInPopupViewModel>())
            {
                popup.SigningIn = true;
            }
        }

        [EventCallback(ApplicationEvent.SignInComplete)]
        private void OnSignInComplete()
        {
            SigningIn = false;
        }
    } // SignInPopupViewModel
} // Ixvalin.ComponentModel
