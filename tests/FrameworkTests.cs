/*
 * Exercises the component framework under the example app: the toast, queued events against
 * immediate commands, configurable fields and property-change callbacks on views. Probe is a view
 * model that logs each SignInBegin event and ShowToast command it receives as "name:data", and
 * raises a change notice when Name is set. ProbeView binds to a Probe and records Name changes
 * twice: at once through a plain callback, and a frame later through a coroutine callback. The
 * tests assert when and in what order these records appear.
 */
using System.Collections;
using System.Collections.Generic;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;

using UnityEngine;
using UnityEngine.UI;

using Xunit;

namespace Tests
{
    public class Probe : ViewModel
    {
        public readonly List<string> Log = new List<string>();

        /// <summary>
        /// This key is read from the config file, which gives 30.
        /// </summary>
        [Configurable("recording.fps")]
        public int fromFile;
        /// <summary>
        /// The key is absent, so the attribute's default of 7 replaces the field's 1.
        /// </summary>
        [Configurable("no.such.key", 7)]
        public int fromDefault = 1;
        /// <summary>
        /// The key is absent and the attribute gives no default, so the field keeps 3.
        /// </summary>
        [Configurable("no.other.key")]
        public int fromInitial = 3;

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Both attributes route to OnOne, so one log holds the event and the command side by side.
        /// </summary>
        [EventCallback(ApplicationEvent.SignInBegin)]
        [EventCallback(ApplicationCommand.ShowToast)]
        private void OnOne(EventArgs args)
        {
            Log.Add(args.Event + ":" + args.Data);
        }
    }

    /// <summary>
    /// The view's Context is the Probe on the same object, which RequireComponent guarantees.
    /// </summary>
    [RequireComponent(typeof(Probe))]
    public class ProbeView : View<Probe>
    {
        public readonly List<string> Seen = new List<string>();

        [PropertyChangedCallback("Name")]
        private void OnName()
        {
            Seen.Add(Context.Name);
        }

        /// <summary>
        /// A callback that returns IEnumerator runs as a coroutine, so the part after the yield
        /// runs on the next frame.
        /// </summary>
        [PropertyChangedCallback("Name")]
        private IEnumerator OnNameLater()
        {
            yield return null;
            Seen.Add("later " + Context.Name);
        }
    }

    public class FrameworkTests : AppTest
    {
        [Fact]
        public void ToastShowsCommandsEventsAndErrors()
        {
            var toast = Example.Scene.Build().GetComponentInChildren<ToastViewModel>();
            var group = toast.GetComponent<CanvasGroup>();
            EventDispatcher.SendCommand(this, ApplicationCommand.ShowToast, "as given");
            Assert.Equal("as given", toast.transform.Find("Text").GetComponent<Text>().text);
            // After 45 frames the toast is still fully shown. Sending the same text again restarts
            // its time, so it is still shown 45 frames later before it fades to 0.
            Frames(45);
            Assert.Equal(1, group.alpha);
            // The same text again shows again and starts the time again.
            EventDispatcher.SendCommand(this, ApplicationCommand.ShowToast, "as given");
            Frames(45);
            Assert.Equal(1, group.alpha);
            Until(delegate { return group.alpha == 0; });

            // A failed init with a network code shows its message, an init error carrying the
            // success code leaves the toast as it was, and an error without a message shows the
            // enum's name.
            var noNetwork = (int)Vuforia.TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION;
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(ApplicationError.CloudRecoInitializeFailed, noNetwork));
            Frames(1);
            Assert.Equal("No network connection", toast.Content);

            var success = (int)Vuforia.TargetFinder.InitState.INIT_SUCCESS;
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(ApplicationError.CloudRecoInitializeFailed, success));
            Frames(1);
            Assert.Equal("No network connection", toast.Content);

            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(ApplicationError.SubmitCommentFailed));
            Frames(1);
            Assert.Equal("SubmitCommentFailed", toast.Content);
        }

        [Fact]
        public void EventsWaitForTheFrameInOrderWhileCommandsArriveAtOnce()
        {
            var probe = new GameObject("probe").AddComponent<Probe>();
            // The two events wait for the next frame and then arrive in queue order, while the
            // command arrives at once. That is why ShowToast:3 comes first.
            EventDispatcher.QueueEvent(this, ApplicationEvent.SignInBegin, 1);
            EventDispatcher.QueueEvent(this, ApplicationEvent.SignInBegin, 2);
            EventDispatcher.SendCommand(this, ApplicationCommand.ShowToast, 3);
            Assert.Equal(new[] { "ShowToast:3" }, probe.Log);
            Frames(1);
            Assert.Equal(new[] { "ShowToast:3", "SignInBegin:1", "SignInBegin:2" }, probe.Log);

            // Once the probe is destroyed and a frame has passed, the command no longer reaches
            // it, so the log stays at 3.
            Object.Destroy(probe.gameObject);
            Frames(1);
            EventDispatcher.SendCommand(this, ApplicationCommand.ShowToast, 4);
            Assert.Equal(3, probe.Log.Count);
        }

        [Fact]
        public void ConfigurableFieldTakesFileThenDefaultThenInitialValue()
        {
            var probe = new GameObject("probe").AddComponent<Probe>();
            Assert.Equal(30, probe.fromFile);
            Assert.Equal(7, probe.fromDefault);
            Assert.Equal(3, probe.fromInitial);
        }

        [Fact]
        public void ViewCallbackRunsOnChangeNotAtBind()
        {
            var gameObject = new GameObject("view");
            // The object is inactive so the view binds on activation, with Name already "before".
            // Binding itself runs no callback.
            gameObject.SetActive(false);
            var view = gameObject.AddComponent<ProbeView>();
            view.Context.Name = "before";
            gameObject.SetActive(true);
            Assert.Empty(view.Seen);

            // The plain callback runs during the set, and the coroutine adds its entry one frame
            // later.
            view.Context.Name = "after";
            Assert.Equal(new[] { "after" }, view.Seen);
            Frames(1);
            Assert.Equal(new[] { "after", "later after" }, view.Seen);
        }
    }
}
