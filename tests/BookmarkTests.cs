/*
 * Tests of bookmarks: the footer toggle of a recognised image, the bookmark list view and the
 * bookmark collection. Each test builds the example scene and waits until the app is loaded and
 * cloud recognition reports tracking. Images are recognised by telling the cloud recognition
 * behaviour what the camera sees and then marking the tracked copy as in view. Results are checked
 * three ways: through the rows the list shows, through a separate GetBookmarks request against the
 * server, and through events in the EventLog.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.View;
using Ixvalin.WebApi;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Vuforia;

using Xunit;

namespace Tests
{
    public class BookmarkTests : AppTest
    {
        private GameObject root;
        private List<string> log;
        private BookmarkListViewModel list;

        private void Start()
        {
            root = Example.Scene.Build();
            log = root.AddComponent<EventLog>().Log;
            list = root.GetComponentInChildren<BookmarkListViewModel>();
            // Recognition initialises and starts scanning on its own Start, so both states are
            // reached only after some frames.
            Until(delegate { return list.ApplicationState == ApplicationState.Loaded && list.VuforiaState == VuforiaState.Tracking; });
            Frames(2);
        }

        private void SignIn(string name, string pwd, string shown)
        {
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignIn, new Dictionary<string, string> { { "name", name }, { "pwd", pwd } });
            // The wait covers both the collection being fetched and the list rebuilding its rows,
            // e.g. "Statue" for alice and "-" for bob, who has none.
            Until(delegate { return list.Bookmarks != null && Shown() == shown; });
        }

        private void Recognise(string target)
        {
            // Sees succeeds only while scanning with the camera running, so a false here means
            // recognition was paused, for example while a target is open.
            Assert.True(root.GetComponentInChildren<CloudRecoBehaviour>().Sees(target));
            root.GetComponentInChildren<CloudRecoViewModel>().CurrentTrackable.GetComponent<ImageTargetBehaviour>().SetTracked(true);
            // Bringing the tracked copy into view is what makes the app raise CurrentImageChanged;
            // being recognised alone is not awaited.
            Until(delegate { return log.Contains("CurrentImageChanged"); });
        }

        private Toggle Toggle
        {
            // Looked up on each use, since the footer may be rebuilt when the current image
            // changes.
            get { return root.transform.Find("TargetTracked/Footer/Bookmark").GetComponent<Toggle>(); }
        }

        /// <summary>The list's rows by the name they show, "-" for the placeholder.</summary>
        private string Shown()
        {
            var shown = new List<string>();
            foreach (Transform child in root.transform.Find("BookmarkList/Content/List"))
            {
                var row = child.Find("Name");
                // A child without a Name child is the empty-list placeholder, so alice's list
                // reads "Statue" and an empty list reads "-".
                shown.Add(row ? row.GetComponent<Text>().text : "-");
            }
            return string.Join(",", shown);
        }

        /// <summary>The user's bookmarks as the server holds them.</summary>
        private string Stored()
        {
            // A new request with the user's token, run to completion outside the app, so the
            // result reflects the server and not the app's own copy.
            var request = new GetBookmarks(list.UserData.token);
            Runner.Await(request);
            return string.Join(",", request.Bookmarks.Select(delegate(BookmarkData b) { return b.name; }));
        }

        private float Alpha(string path)
        {
            return root.transform.Find(path).GetComponent<CanvasGroup>().alpha;
        }

        [Fact]
        public void ToggleRemovesAndAddsTheCurrentImagesBookmark()
        {
            Start();
            SignIn("alice", "secret", "Statue");
            Recognise("target-statue");
            Until(delegate { return Toggle.isOn; });

            // Switching the toggle off removes the bookmark both from the list and from the
            // server, which then holds no names.
            Toggle.isOn = false;
            Until(delegate { return Shown() == "-"; });
            Assert.Equal("", Stored());

            Toggle.isOn = true;
            Until(delegate { return Shown() == "Statue"; });
            Assert.Equal("Statue", Stored());
            // The toggle must still be on after the add completes, so the app does not switch it
            // back when the list changes.
            Frames(2);
            Assert.True(Toggle.isOn);
        }

        [Fact]
        public void BookmarkWithoutUserAsksForSignIn()
        {
            Start();
            Recognise("target-bridge");
            Toggle.isOn = true;
            // Without a user the toggle is set back to off within the same call, before any frame
            // runs, and the sign-in popup opens afterwards.
            Assert.False(Toggle.isOn);
            Until(delegate { return root.GetComponentInChildren<SignInPopupViewModel>().SigningIn; });
            Until(delegate { return Alpha("SignInPopup") == 1; });
        }

        [Fact]
        public void ListFollowsTheUserSwipesAndHides()
        {
            Start();
            SignIn("alice", "secret", "Statue");
            EventDispatcher.SendCommand(this, ApplicationCommand.UserSignOut);
            // Signing out sets Bookmarks to null, while bob's sign-in below gives an empty
            // collection rather than null.
            Until(delegate { return list.Bookmarks == null && Shown() == "-"; });
            SignIn("bob", "hunter2", "-");
            Assert.Empty(list.Bookmarks);

            var view = root.GetComponentInChildren<BookmarkList>();
            view.Show();
            Until(delegate { return Alpha("BookmarkList") == 1; });
            // A rightward swipe of 200 pixels hides only the list's Content; the list itself stays
            // shown and its Open button brings the content back.
            view.OnEndDrag(new PointerEventData { pressPosition = new Vector2(100, 300), position = new Vector2(300, 300) });
            Until(delegate { return Alpha("BookmarkList/Content") == 0; });
            root.transform.Find("BookmarkList/Open").GetComponent<Button>().onClick.Invoke();
            Until(delegate { return Alpha("BookmarkList/Content") == 1 && Shown() == "-"; });

            Recognise("target-bridge");
            // Recognising an image hides the list, and closing the target returns to tracking with
            // the list still hidden.
            Until(delegate { return Alpha("BookmarkList") == 0; });
            view.Show();
            Until(delegate { return Alpha("BookmarkList") == 1; });
            root.GetComponentInChildren<TargetTracked>().CloseTarget();
            Until(delegate { return list.VuforiaState == VuforiaState.Tracking && Alpha("BookmarkList") == 0; });
        }

        [Fact]
        public void ServerErrorsShowTheServersText()
        {
            // Alice is user 1; her token already expired a day ago while the stored file claims a
            // day ahead, so the app restores her but the server rejects the token.
            var expired = Server.IssueToken(1, System.DateTime.Now.AddDays(-1));
            RememberAlice(System.DateTime.Now.AddDays(1), expired);
            Start();
            Until(delegate { return log.Contains("GetBookmarksFailed: Token expired"); });

            SignIn("alice", "secret", "Statue");
            // The fresh token from sign-in is swapped for the expired one, so only the remove and
            // add requests below fail.
            list.UserData.token = expired;
            Recognise("target-statue");
            Until(delegate { return Toggle.isOn; });
            Toggle.isOn = false;
            Until(delegate { return log.Contains("RemoveBookmarkFailed: Token expired"); });
            Toggle.isOn = true;
            Until(delegate { return log.Contains("AddBookmarkFailed: Token expired"); });
            Assert.Equal("Token expired", root.GetComponentInChildren<ToastViewModel>().Content);
            // After both failures the list still shows the bookmark from the sign-in, unchanged by
            // the rejected requests.
            Assert.Equal("Statue", Shown());
        }

        [Fact]
        public void CollectionNotifiesAddsAndRemovesAsTheListShowsThem()
        {
            Start();
            SignIn("alice", "secret", "Statue");
            var changes = new List<string>();
            list.Bookmarks.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs args)
            {
                // Add events carry the item in NewItems and Remove events in OldItems; only the
                // first item is recorded.
                var items = args.Action == NotifyCollectionChangedAction.Add ? args.NewItems : args.OldItems;
                changes.Add(args.Action + " " + ((BookmarkData)items[0]).name);
            };
            Recognise("target-bridge");

            Toggle.isOn = true;
            Until(delegate { return Shown() == "Statue,Bridge"; });
            Toggle.isOn = false;
            Until(delegate { return Shown() == "Statue"; });
            // The collection raised exactly one add and one remove, and was not cleared and
            // refilled, ending with Statue as its one item.
            Assert.Equal(new[] { "Add Bridge", "Remove Bridge" }, changes);
            Assert.Single(list.Bookmarks);
        }
    }
}
