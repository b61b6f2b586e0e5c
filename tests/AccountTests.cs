using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Xunit;

namespace Tests
{
    /// <summary>Records the application events, an error as "Error: data".</summary>
    public class EventLog : ViewModel
    {
        public readonly List<string> Log = new List<string>();

        [EventCallback(typeof(ApplicationEvent))]
        private void OnEvent(EventArgs args)
        {
            // Error events carry an ErrorContext, logged as its Error and Data, so a failed
            // sign-in gives "SignInFailed: Wrong username or password"; any other event is logged
            // by its name, such as "SignInComplete".
            var error = args.Data as ErrorContext;
            Log.Add(error != null ? error.Error + ": " + error.Data : args.Event.ToString());
        }
    }

    public class AccountTests : AppTest
    {
        private GameObject root;
        private List<string> log;
        private ToastViewModel toast;
        private AccountViewModel account;

        private void Start(GameObject app)
        {
            root = app;
            // The log is taken before loading finishes, so events raised while the app starts are
            // recorded too.
            log = root.AddComponent<EventLog>().Log;
            toast = root.GetComponentInChildren<ToastViewModel>();
            account = root.GetComponentInChildren<AccountViewModel>();
            Until(delegate { return account.ApplicationState == ApplicationState.Loaded; });
            Frames(2);
        }

        private void Type(string path, string text)
        {
            // The path is a chain of child names under the app root, so "SignUp/email" is the
            // email field of the SignUp page.
            root.transform.Find(path).GetComponent<InputField>().text = text;
        }

        private SignInPopup SignIn(string name, string pwd)
        {
            var popup = root.GetComponentInChildren<SignInPopup>();
            // Setting SigningIn opens the popup; the next line checks that it is fully visible at
            // once, before any frame is stepped.
            popup.Context.SigningIn = true;
            Assert.Equal(1, popup.GetComponent<CanvasGroup>().alpha);
            Type("SignInPopup/Account", name);
            Type("SignInPopup/Password", pwd);
            popup.SendSignIn();
            return popup;
        }

        /// <summary>
        /// The password is always "pw", and repeat defaults to it, so the confirmation only
        /// mismatches when a test passes its own repeat, as "beta2" below.
        /// </summary>
        private void SignUp(string name, string email, string repeat = "pw")
        {
            Type("SignUp/userName", name);
            Type("SignUp/email", email);
            Type("SignUp/password", "pw");
            Type("SignUp/confirmPassword", repeat);
            root.GetComponentInChildren<SignUp>().SendSignUp();
        }

        private void Expect(string entry)
        {
            Until(delegate { return log.Contains(entry); });
        }

        [Fact]
        public void SignInSetsTheUserAndHidesThePopup()
        {
            Start(Example.Scene.Build());
            var popup = SignIn("alice", "secret");
            // Alice is user 1 on the server, and the popup closes on success and then fades out
            // over later frames, so its alpha is awaited rather than asserted.
            Expect("SignInComplete");
            Assert.Equal("Successfully signed in", toast.Content);
            Assert.Equal("alice@example.com", account.UserData.email);
            Assert.Equal(1, account.UserData.uuid);
            Assert.False(popup.Context.SigningIn);
            Until(delegate { return popup.GetComponent<CanvasGroup>().alpha == 0; });
        }

        [Fact]
        public void SignUpPageSignsUpAndASwipeGoesBack()
        {
            Start(Example.Scene.Build());
            SignUp("carol", "carol@example.com");
            Until(delegate { return account.SignedUp; });
            Assert.Equal("Successfully signed up", toast.Content);

            var page = root.GetComponentInChildren<SignUp>();
            page.Show();
            Assert.Equal(1, page.GetComponent<CanvasGroup>().alpha);
            // A drag pressed at x 100 and released at x 300 on the same height is a 200-pixel
            // swipe to the right, which sends the page back and fades it to alpha 0.
            page.OnEndDrag(new PointerEventData { pressPosition = new Vector2(100, 300), position = new Vector2(300, 300) });
            Until(delegate { return page.GetComponent<CanvasGroup>().alpha == 0; });
        }

        [Fact]
        public void ResetPasswordOfAKnownAndAnUnknownAddress()
        {
            Start(Example.Scene.Build());
            EventDispatcher.SendCommand(this, ApplicationCommand.ResetPassword, "alice@example.com");
            Until(delegate { return account.PasswordReset; });
            // The second address is unknown to the server, whose text comes back both as the
            // logged error and as the toast.
            EventDispatcher.SendCommand(this, ApplicationCommand.ResetPassword, "nobody@example.com");
            Expect("ResetPasswordFailed: E-mail address not found");
            Assert.Equal("E-mail address not found", toast.Content);
        }

        [Fact]
        public void SignedInUserIsRememberedUntilSignOut()
        {
            Start(Example.Scene.Build());
            SignIn("bob", "hunter2");
            Expect("SignInComplete");
            // A signed-in user is stored as .userdata in the persistent data folder; the file is
            // written some frames after SignInComplete, hence the wait.
            var file = Path.Combine(Application.persistentDataPath, ".userdata");
            Until(delegate { return File.Exists(file); });

            // Restart keeps the data folders and the server, so the new app instance reads bob
            // (user 2) back from the file without signing in.
            Start(Restart());
            Until(delegate { return account.UserData != null; });
            Assert.Equal("bob", account.UserData.name);
            Assert.Equal(2, account.UserData.uuid);

            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignOut);
            Expect("SignOutComplete");
            Assert.Null(account.UserData);
            Until(delegate { return !File.Exists(file); });
        }

        [Fact]
        public void WrongPasswordShowsTheServersText()
        {
            Start(Example.Scene.Build());
            var popup = SignIn("alice", "wrong");
            Expect("SignInFailed: Wrong username or password");
            Assert.Equal("Wrong username or password", toast.Content);
            Assert.Null(account.UserData);
            // A failed sign-in leaves the popup open so the user can try again.
            Assert.True(popup.Context.SigningIn);
        }

        [Fact]
        public void TakenNameShowsTheServersText()
        {
            Start(Example.Scene.Build());
            SignUp("bob", "bob2@example.com");
            Expect("SignUpFailed: Username already taken");
            Assert.Equal("Username already taken", toast.Content);
            Assert.False(account.SignedUp);
        }

        [Fact]
        public void EmptyFieldsAreRefusedWithoutARequest()
        {
            Start(Example.Scene.Build());
            // All four submissions are invalid and are refused in the app, each logged as a
            // failure in the order sent; the toast keeps only the last message.
            SignIn("", "secret");
            SignUp("dave", "");
            SignUp("frank", "frank@example.com", "beta2");
            EventDispatcher.SendCommand(this, ApplicationCommand.ResetPassword, "");
            Frames(3);
            Assert.Equal("E-mail address cannot be empty", toast.Content);
            Assert.Equal(new[]
            {
                "SignInFailed: Username cannot be empty",
                "SignUpFailed: E-mail address cannot be empty",
                "SignUpFailed: Passwords do not match",
                "ResetPasswordFailed: E-mail address cannot be empty",
            }, log.Where(delegate(string e) { return e.Contains(":"); }));
            // No event ending in "Begin" was logged, which shows no request reached the server for
            // any of the four.
            Assert.DoesNotContain(log, delegate(string e) { return e.EndsWith("Begin"); });
        }

        [Fact]
        public void ExpiredRememberedUserIsNotRestored()
        {
            // The file is written before the app starts, with an expiration one day in the past,
            // so loading must skip it and leave no user.
            RememberAlice(System.DateTime.Now.AddDays(-1), "token");
            Start(Example.Scene.Build());
            Frames(3);
            Assert.Null(account.UserData);
        }
    }
}
