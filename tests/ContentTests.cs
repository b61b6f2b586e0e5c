/*
 * Checks the content placed on a recognised target: a Unity scene, a keyed video and an audio
 * player. Content starts the app, recognises a target and waits until the target state leaves both
 * None and Loading. It then requires Loaded and returns the first component of the asked type
 * under the current trackable. The tests drive the content through dispatcher commands, gestures
 * and tracking changes, then read back transforms, material values, playback state and the
 * callback names that SceneContent records in Received. Album switching goes through
 * tracked.Searches, which the base class's Start fills.
 */
using System.Linq;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;

using TouchScript.Gestures;

using UnityEngine;
using UnityEngine.UI;

using Vuforia;

using Xunit;

namespace Tests
{
    public class ContentTests : TargetTest
    {
        /// <summary>
        /// The wait ends on any settled state, so an Error fails at the Equal below and shows the
        /// actual state, rather than timing out.
        /// </summary>
        private T Content<T>(string target)
        {
            Start();
            Recognise(target);
            Until(delegate { return reco.TargetState != TargetState.Loading && reco.TargetState != TargetState.None; });
            Assert.Equal(TargetState.Loaded, reco.TargetState);
            return reco.CurrentTrackable.GetComponentInChildren<T>();
        }

        [Fact]
        public void UnitySceneFollowsTheCameraAndTheTouches()
        {
            var scene = Content<UnitySceneViewModel>("target-statue");
            // The footer and reset menu are let settle at their end positions before any input is
            // given.
            Until(delegate { return Part<RectTransform>("Footer").anchoredPosition.y == -560 && Part<RectTransform>("ResetMenu").anchoredPosition.y == 590; });
            var figure = scene.GetComponentInChildren<SceneContent>();
            var music = scene.GetComponentInChildren<AudioSource>();

            // Pausing the camera mutes the scene's audio, and resuming unmutes it.
            EventDispatcher.SendCommand(this, ApplicationCommand.PauseCamera);
            Assert.True(music.mute);
            EventDispatcher.SendCommand(this, ApplicationCommand.ResumeCamera);
            Assert.False(music.mute);

            scene.GetComponent<TapGesture>().Tap();
            var gesture = scene.GetComponent<TransformGesture>();
            // The arguments are translation, scale and angle: the scene moves to (1,0,0), scales
            // by 2 on every axis and turns 90 degrees about y.
            gesture.Transform(new Vector3(1, 0, 0), 2, 90);
            Assert.Equal(new Vector3(1, 0, 0), scene.transform.localPosition);
            Assert.Equal(new Vector3(2, 2, 2), scene.transform.localScale);
            Assert.Equal(new Vector3(0, 90, 0), scene.transform.localRotation.eulerAngles);

            // After the reset the scene is back at zero position and unit scale, and the same
            // gesture no longer moves it.
            root.GetComponentInChildren<Ixvalin.ComponentModel.View.TargetTracked>().ResetTarget();
            Assert.Equal(Vector3.zero, scene.transform.localPosition);
            Assert.Equal(Vector3.one, scene.transform.localScale);
            gesture.Transform(new Vector3(1, 0, 0), 2, 90);
            Assert.Equal(Vector3.zero, scene.transform.localPosition);
            // Skipping up to OnPaused drops the callbacks from loading and tracking, which leaves
            // exactly these three, in order.
            Assert.Equal(new[] { "OnPaused", "OnResumed", "OnReset" }, figure.Received.Skip(figure.Received.IndexOf("OnPaused")));
        }

        [Fact]
        public void LostSceneMovesToTheOverlayAndBackWhenFound()
        {
            var scene = Content<UnitySceneViewModel>("target-statue");
            var figure = scene.GetComponentInChildren<SceneContent>();
            // Clearing first means only callbacks from this tracking change are seen.
            figure.Received.Clear();
            var target = reco.CurrentTrackable.GetComponent<ImageTargetBehaviour>();
            target.SetTracked(false);
            Until(delegate { return figure.Received.Contains("OnLost"); });
            // Three frames after the loss the scene is already off the origin. Fifteen more bring
            // it to rest at (0,0,0.5), turned -90 degrees about x.
            Frames(3);
            Assert.NotEqual(Vector3.zero, scene.transform.localPosition);
            Frames(15);
            Assert.Equal(new Vector3(0, 0, 0.5f), scene.transform.localPosition);
            Assert.Equal(new Vector3(-90, 0, 0), scene.transform.localRotation.eulerAngles);

            target.SetTracked(true);
            Until(delegate { return figure.Received.Contains("OnTracked"); });
            // Once tracking is found again, 16 frames bring the scene back to the origin.
            Frames(16);
            Assert.Equal(Vector3.zero, scene.transform.localPosition);
        }

        [Fact]
        public void VideoPlaysKeyedAndDoubleTapPausesTheOthers()
        {
            var video = Content<VideoPlayerViewModel>("target-bridge");
            // Both conditions are needed, so playback has actually advanced.
            Until(delegate { return video.IsPlaying && video.Progress > 0; });
            // The toggle's image is hidden while the video plays.
            Assert.False(video.transform.Find("Toggle").GetComponent<Image>().enabled);
            var material = video.transform.Find("Player").GetComponent<RawImage>().material;
            // The keying material gets a pure green key, a threshold of 0.4 and a slope of 0.1.
            Assert.Equal(new Color(0, 1, 0, 1), material.GetColor("_keyingColor"));
            Assert.Equal(0.4f, material.GetFloat("_thresh"));
            Assert.Equal(0.1f, material.GetFloat("_slope"));

            // A second player is made from the "Views/Audio" prefab and started, so the tap on the
            // video has another player to pause.
            var other = Object.Instantiate(UnityEngine.Resources.Load<GameObject>("Views/Audio")).GetComponent<AudioPlayerViewModel>();
            other.Play();
            video.GetComponent<TapGesture>().Tap();
            Assert.False(other.IsPlaying);
            Assert.True(video.IsPlaying);
        }

        [Fact]
        public void AudioTakesItsClipAndLooksAndPausesForFullScreen()
        {
            Content<VideoPlayerViewModel>("target-bridge");
            // Switching to the second search result replaces the video with an audio player.
            EventDispatcher.SendCommand(this, ApplicationCommand.SwitchSearchResult, tracked.Searches[1]);
            Until(delegate { return reco.TargetState == TargetState.Loaded && reco.CurrentTrackable.GetComponentInChildren<AudioPlayerViewModel>(); });
            var audio = reco.CurrentTrackable.GetComponentInChildren<AudioPlayerViewModel>();
            Assert.Null(reco.CurrentTrackable.GetComponentInChildren<VideoPlayerViewModel>());
            // The audio takes a 2-second clip, plays by itself without looping, and shows a black
            // background 480 high under white 24-point text.
            Assert.Equal(2f, audio.GetComponent<AudioSource>().clip.length);
            Assert.True(audio.AutoPlay);
            Assert.False(audio.Loop);
            var background = audio.transform.Find("Background").GetComponent<RawImage>();
            Assert.Equal(480, background.texture.height);
            Assert.Equal(new Color(0, 0, 0, 1), background.color);
            var text = audio.transform.Find("Foreground").GetComponent<Text>();
            Assert.Equal("Night sounds", text.text);
            Assert.Equal(new Color(1, 1, 1, 1), text.color);
            Assert.Equal(24, text.fontSize);
            Until(delegate { return audio.IsPlaying; });

            // A full-screen request, even with no player given, pauses the audio.
            EventDispatcher.SendCommand(this, ApplicationCommand.PlayInFullScreen, (IVideoPlayer)null);
            Assert.False(audio.IsPlaying);
        }

        [Fact]
        public void PauseKeepsThePositionWhereStopRewinds()
        {
            Content<VideoPlayerViewModel>("target-bridge");
            EventDispatcher.SendCommand(this, ApplicationCommand.SwitchSearchResult, tracked.Searches[1]);
            Until(delegate { return reco.CurrentTrackable.GetComponentInChildren<AudioPlayerViewModel>(); });
            var audio = reco.CurrentTrackable.GetComponentInChildren<AudioPlayerViewModel>();
            var source = audio.GetComponent<AudioSource>();
            audio.Play();
            Frames(6);
            audio.Pause();
            var position = source.time;
            Frames(3);
            // Six frames of play give a position above zero. Three paused frames leave it
            // unchanged, while Stop sets it back to 0.
            Assert.True(position > 0);
            Assert.Equal(position, source.time);
            audio.Stop();
            Assert.Equal(0, source.time);
        }

        [Fact]
        public void FailedDownloadEndsInError()
        {
            Start();
            Recognise("target-fountain");
            // This target's resources fail to download. The state becomes Error and the toast
            // shows the failure.
            Until(delegate { return reco.TargetState == TargetState.Error; });
            Until(delegate { return toast.Content == "Failed to download resources"; });
            // Either the trackable has been destroyed, which Unity's bool test reads as false, or
            // it no longer holds a SceneViewModel.
            Until(delegate { return !reco.CurrentTrackable || !reco.CurrentTrackable.GetComponentInChildren<SceneViewModel>(); });
        }
    }
}
