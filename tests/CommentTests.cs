/*
 * Drives the comments screen of the built example scene end to end. Open builds the scene, waits
 * until the app has loaded and is tracking, points the cloud-recognition camera at a named target
 * and waits until the comments view model holds a list. Part finds a component by its path under
 * the "Comments" node, and Rows reads each shown row as its text and its date joined by " | ". The
 * tests check the order and format of the rows, the cover image, the camera pausing while the view
 * is open, the sign-in detour on submit and an image with no comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.UI;

using Vuforia;

using Xunit;

namespace Tests
{
    public class CommentTests : AppTest
    {
        /// <summary>
        /// Open sets root, and Part and Rows read it, so each test must call Open before using
        /// either.
        /// </summary>
        private GameObject root;
        private CommentsViewModel comments;

        /// <summary>Starts the app and recognises the target; its image's comments load.</summary>
        private void Open(string target)
        {
            root = Example.Scene.Build();
            var reco = root.GetComponentInChildren<CloudRecoViewModel>();
            comments = root.GetComponentInChildren<CommentsViewModel>();
            // Both states are required before the camera is pointed at the target.
            Until(delegate { return reco.ApplicationState == ApplicationState.Loaded && reco.VuforiaState == VuforiaState.Tracking; });
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().Sees(target));
            // Items stays null until the target's comments arrive. An image with none gets an
            // empty list, not null, as the last test checks.
            Until(delegate { return comments.Items != null; });
        }

        private T Part<T>(string path)
        {
            // Transform.Find returns null for a wrong path, so a mistyped path fails with a null
            // reference rather than an assertion.
            return root.transform.Find("Comments/" + path).GetComponent<T>();
        }

        /// <summary>The rows as shown, each "content | date".</summary>
        private string[] Rows()
        {
            // The rows come in child order, which is the order shown, so index 0 is the top row.
            return Part<LayoutGroup>("List").GetComponentsInChildren<Comment>().Select(delegate(Comment c)
            {
                return c.transform.Find("Text").GetComponent<Text>().text + " | " + c.transform.Find("Date").GetComponent<Text>().text;
            }).ToArray();
        }

        [Fact]
        public void OpenShowsTheCommentsNewestFirstOverTheCover()
        {
            // The server's UTC times read as the phone's local time, on the 24-hour clock.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // The zone is kept until both rows are shown, so the dates are formatted in it.
            // Restoring it and clearing the cached zone data keeps later tests unaffected.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            Open("target-bridge");
            var view = root.GetComponentInChildren<Comments>();
            view.Open();
            Until(delegate { return Rows().Length == 2; });
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            // The camera is paused while the view is open, and Close below resumes it.
            Assert.False(CameraDevice.Instance.IsRunning);
            Until(delegate { return view.GetComponent<CanvasGroup>().alpha == 1; });
            // Newest first: 19:40 sits above 17:15 on the same day.
            Assert.Equal(new[] { "Thanks, it was a sunny day. | 2017/03/02 19:40", "Lovely view from the bridge! | 2017/03/02 17:15" }, Rows());
            Assert.Equal("2", Part<Text>("Count").text);
            Until(delegate { return Part<RawImage>("Cover").texture; });
            Assert.Equal(640, Part<RawImage>("Cover").texture.width);
            Assert.Equal(480, Part<RawImage>("Cover").texture.height);
            // The fitter takes its ratio from the cover's size: 640 / 480 = 1.333.
            Assert.Equal(640f / 480f, Part<AspectRatioFitter>("Cover").aspectRatio);
            view.Close();
            Assert.True(CameraDevice.Instance.IsRunning);
            Until(delegate { return view.GetComponent<CanvasGroup>().alpha == 0; });
        }

        [Fact]
        public void SignedOutSubmitAsksForSignInThenPostsAndAnEmptyInputSendsNothing()
        {
            Open("target-bridge");
            var view = root.GetComponentInChildren<Comments>();
            Until(delegate { return Rows().Length == 2; });
            Part<InputField>("Input").text = "Great shot";
            view.Submit();
            // A signed-out submit opens the sign-in popup instead of posting.
            Assert.True(root.GetComponentInChildren<SignInPopupViewModel>().SigningIn);
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignIn, new Dictionary<string, string> { { "name", "alice" }, { "pwd", "secret" } });
            // The sign-in command leads to UserData being set, and the typed text survives the
            // detour.
            Until(delegate { return comments.UserData != null; });
            Assert.Equal("Great shot", Part<InputField>("Input").text);

            // The empty submit comes first, so a post of it would land before the real one.
            Part<InputField>("Input").text = "";
            view.Submit();
            Part<InputField>("Input").text = "Great shot";
            view.Submit();
            // Only the real post adds a row. It goes to the top, the count rises to 3 and the
            // input is cleared.
            Until(delegate { return Rows().Length == 3; });
            Assert.StartsWith("Great shot | ", Rows()[0]);
            Assert.Equal("3", Part<Text>("Count").text);
            Assert.Equal("", Part<InputField>("Input").text);
            // The empty input posted nothing: a post of it would have failed and reached the toast.
            Assert.Equal("Successfully signed in", root.GetComponentInChildren<ToastViewModel>().Content);
        }

        [Fact]
        public void ImageWithoutCommentsShowsNone()
        {
            Open("target-statue");
            // A few frames give any late load time to land before the list is checked.
            Frames(3);
            Assert.Empty(comments.Items);
            Assert.Equal("0", Part<Text>("Count").text);
            Assert.Empty(Rows());
        }
    }
}
