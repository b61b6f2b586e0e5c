/*
 * Handles the sign-in, sign-up and password-reset commands as coroutines. Each one checks its
 * input and, on the first failed check, raises an error through RaiseError; otherwise it runs a
 * web request between queued Begin and Complete events. Each request's using block disposes it on
 * every exit, including the early yield break paths. A successful sign-in stores the returned user
 * data in the shared UserData before queuing SignInComplete. Sign-up and reset completion events
 * come back to this class's own handlers, which set the SignedUp and PasswordReset flags that
 * bound views observe.
 */
using System.Collections;
using System.Collections.Generic;

using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel representing the account such as sign in or sign up.
    /// </summary>
    public sealed class AccountViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Backing fields for flags that only the completion event handlers below set; nothing in
        /// this class sets them back to false.
        /// </summary>
        private bool _passwordReset;
        private bool _signedUp;

        /// <summary>
        /// Initializes a new instance of the AccountViewModel class.
        /// </summary>
        public AccountViewModel()
        { }

        /// <summary>
        /// Account sign up done
        /// </summary>
        public bool SignedUp
        {
            get { return _signedUp; }
            private set
            {
                _signedUp = value;
                OnPropertyChanged("SignedUp");
            }
        }

        /// <summary>
        /// Password reset email sent
        /// </summary>
        public bool PasswordReset
        {
            get { return _passwordReset; }
            private set
            {
                _passwordReset = value;
                OnPropertyChanged("PasswordReset");
            }
        }

        /// <summary>
        /// The dictionary must hold "name" and "pwd" keys, because the indexer throws on a missing
        /// key. An empty value is reported as SignInFailed and ends the coroutine before any
        /// request is made.
        /// </summary>
        [EventCallback(ApplicationCommand.UserSignIn)]
        private IEnumerator OnSignIn(Dictionary<string, string> credential)
        {
            if (string.IsNullOrEmpty(credential["name"]))
            {
                RaiseError(ApplicationError.SignInFailed, "Username cannot be empty");
                yield break;
            }

            if (string.IsNullOrEmpty(credential["pwd"]))
            {
                RaiseError(ApplicationError.SignInFailed, "Password cannot be empty");
                yield break;
            }

            using (var request = new SignIn(credential["name"], credential["pwd"]))
            {
                EventDispatcher.QueueEvent(this, ApplicationEvent.SignInBegin);
                // Yielding the request suspends the coroutine until it finishes. Complete being
                // false is treated as a transport failure, and a completed request with an Error
                // other than NoError as a refusal. Both end as SignInFailed carrying the request's
                // ErrorString.
                yield return request;

                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignInFailed, request.ErrorString);
                    yield break;
                }

                if (request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignInFailed, request.ErrorString);
                    yield break;
                }

                // Setting UserData queues UserStateChanged, when the value differs, before
                // SignInComplete is queued, so listeners of the completion can already read the
                // new user.
                UserData = request.UserData;
                EventDispatcher.QueueEvent(this, ApplicationEvent.SignInComplete, request.UserData);
            }
        }

        /// <summary>
        /// Needs "name", "email", "pwd" and "repeat" keys; a "repeat" that differs from "pwd" is refused
        /// before any request. Unlike sign-in, success carries no user data and leaves UserData untouched.
        /// </summary>
        [EventCallback(ApplicationCommand.UserSignUp)]
        private IEnumerator OnSignUp(Dictionary<string, string> credential)
        {
            if (string.IsNullOrEmpty(credential["name"]))
            {
                RaiseError(ApplicationError.SignUpFailed, "Username cannot be empty");
                yield break;
            }

            if (string.IsNullOrEmpty(credential["email"]))
            {
                RaiseError(ApplicationError.SignUpFailed, "E-mail address cannot be empty");
                yield break;
            }

            if (string.IsNullOrEmpty(credential["pwd"]))
            {
                RaiseError(ApplicationError.SignUpFailed, "Password cannot be empty");
                yield break;
            }

            // Plain ordinal comparison, so "Secret" and "secret" count as different; this check
            // runs last, after name, email and password are known to be non-empty.
            if (credential["pwd"] != credential["repeat"])
            {
                RaiseError(ApplicationError.SignUpFailed, "Passwords do not match");
                yield break;
            }

            using (var request = new SignUp(credential["name"], credential["email"], credential["pwd"]))
            {
                EventDispatcher.QueueEvent(this, ApplicationEvent.SignUpBegin);
                yield return request;

                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignUpFailed, request.ErrorString);
                    yield break;
                }

                if (request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SignUpFailed, request.ErrorString);
                    yield break;
                }

                EventDispatcher.QueueEvent(this, ApplicationEvent.SignUpComplete);
            }
        }

        /// <summary>
        /// Takes the address alone rather than a dictionary. A null or empty address is refused
        /// before any request. The outcome is checked in the same two stages as sign-in and
        /// reported as ResetPasswordFailed.
        /// </summary>
        [EventCallback(ApplicationCommand.ResetPassword)]
        private IEnumerator OnResetPassword(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                RaiseError(ApplicationError.ResetPasswordFailed, "E-mail address cannot be empty");
                yield break;
            }

            using (var request = new ResetPassword(email))
            {
                EventDispatcher.QueueEvent(this, ApplicationEvent.ResetPasswordBegin);
                yield return request;

                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.ResetPasswordFailed, request.ErrorString);
                    yield break;
                }

                if (request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.ResetPasswordFailed, request.ErrorString);
                    yield break;
                }

                EventDispatcher.QueueEvent(this, ApplicationEvent.ResetPasswordComplete);
            }
        }

        /// <summary>
        /// Reacts to the SignUpComplete event queued by OnSignUp rather than setting the flag
        /// inline, so SignedUp changes when the dispatcher delivers the event, raising a property
        /// change for bound views.
        /// </summary>
        [EventCallback(ApplicationEvent.SignUpComplete)]
        private void OnSignUpComplete()
        {
            SignedUp = true;
        }

        [EventCallback(ApplicationEvent.ResetPasswordComplete)]
        private void OnResetPasswordComplete()
        {
            PasswordReset = true;
        }
    } // AccountViewModel
} // Ixvalin.ComponentModel
