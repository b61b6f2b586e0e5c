/*
 * Drives the overlay shown while an image target is tracked: a header, sub-header, reset menu,
 * footer, an album menu with its backing panel, and a sliding list of recognised images. Callbacks
 * on view-model properties either call Show and Hide or slide single parts on or off screen, and
 * OnShow chooses which parts come in based on IsPreview and TargetState. Button handlers mostly
 * send application commands, and the resulting view-model changes come back through the callbacks.
 * Toggles that mirror view-model flags are set with their inspector listeners muted. While the
 * album menu is open, the scene's StandardInput, found once loading ends, is disabled.
 */
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View {
    using Observable;
    using FlexiFramework.Tween;
    using FlexiFramework.Tween.EasingCurve;
    using TouchScript.InputSources;
    using WebApi;

    /// <summary>
    /// 识别物体追踪UI
    /// </summary>
    [RequireComponent(typeof(TrackedViewModel))]
    public sealed class TargetTracked : UIView<TrackedViewModel> {
        
        [SerializeField]
        private Text _albumTitle;
        [SerializeField]
        private Toggle _bookmarkToggle;
        /// <summary>
        /// Its fillAmount follows RecordingProgress.
        /// </summary>
        [SerializeField]
        private Image _fill;
        [SerializeField]
        private RectTransform _footer;
        [SerializeField]
        private LayoutGroup _group;
        [SerializeField]
        private RectTransform _header;
        /// <summary>
        /// Shown only when there is more than one search to choose from.
        /// </summary>
        [SerializeField]
        private Image _hint;
        /// <summary>
        /// Slid in by OpenRecoImageList, and out again by CloseRecoImageList, on TargetState
        /// Loading, and on hide.
        /// </summary>
        [SerializeField]
        private RectTransform _list;
        [SerializeField]
        private RectTransform _menu;
        /// <summary>
        /// Backing panel of the album menu. Its blocksRaycasts and alpha are set by OpenAlbumMenu
        /// and CloseAlbumMenu, and reset at once in OnHide.
        /// </summary>
        [SerializeField]
        private CanvasGroup _panel;
        
        /// <summary>
        /// 媒体图片元素 预制体
        /// </summary>
        private GameObject _prefab;

        /// <summary>
        /// UI录制组件
        /// </summary>
        [SerializeField]
        private Toggle _recodingToggle;

        [SerializeField]
        private RectTransform _resetMenu;
        [SerializeField]
        private RectTransform _subHeader;
        [SerializeField]
        private RawImage _thumb;
        [SerializeField]
        private GameObject _thumbMenu;

        /// <summary>
        /// Looked up on the root object when ApplicationState becomes Loaded. It stays null before
        /// that, so every use checks it first.
        /// </summary>
        private StandardInput _input;

        #region ViewModel Changed Response

        [PropertyChangedCallback("ApplicationState")]
        private void OnApplicationStateChanged() {
            switch (Context.ApplicationState) {
                    //没有应用状态或加载中
                case ApplicationState.None:
                case ApplicationState.Loading:
                    // Hidden while nothing is loaded. Loaded itself does not show the view; that
                    // waits for tracking or preview.
                    Hide();
                    break;
                    //已加载
                case ApplicationState.Loaded:
                    _input = transform.root.GetComponent<StandardInput>();
                    break;
            }
        }

        [PropertyChangedCallback("VuforiaMode")]
        private void OnVuforiaModeChanged() {
            // The thumbnail menu appears only in Cloud mode. Local and Remote hide it, and any
            // other mode leaves it as it was.
            switch (Context.VuforiaMode) {
                case VuforiaMode.Local:
                case VuforiaMode.Remote:
                    _thumbMenu.gameObject.SetActive(false);
                    break;
                case VuforiaMode.Cloud:
                    _thumbMenu.gameObject.SetActive(true);
                    break;
            }
        }

        [PropertyChangedCallback("VuforiaState")]
        private void OnVuforiaStateChanged() {
            switch (Context.VuforiaState) {
                    //没有识别或已初始化或已开始识别或处于闲置状态
                case VuforiaState.None:
                case VuforiaState.Initialized:
                case VuforiaState.Started:
                case VuforiaState.Idle:
                    Hide();
                    break;
                    //追踪状态
                case VuforiaState.Tracking:
                    //不是预览下
                    if (!Context.IsPreview) {
                        // During Tracking the overlay stays up only in preview.
                        Hide();
                    }
                    break;
                    //已追踪状态
                case VuforiaState.Tracked:
                    //之前不是失去追踪状态
                    if (Context.LastVuforiaState != VuforiaState.Lost) {
                        // A Tracked that follows any state other than Lost runs the full Show.
                        // Lost never hides the view, so regaining a target after Lost only brings
                        // the header back and sends the sub-header away.
                        Show();
                    }
                    else {
                        // Stops whatever is still running on this component before new tweens are
                        // started on it through StartWith(this).
                        StopAllCoroutines();

                        var tween = FlexiTween.TweenAlignmentTo(_header, FlexiTween.VerticalAlignment.TopOnTop)
                            .SetDuration(showDuration).SetEase(showEase) *
                                    FlexiTween.TweenAlignmentTo(_subHeader, FlexiTween.VerticalAlignment.BottomOnTop)
                            .SetDuration(hideDuration).SetEase(hideEase);
                        //画面入场渐入动画
                        tween.StartWith(this);
                    }
                    break;
                    //失去追踪状态
                case VuforiaState.Lost:
                    // Only a Lost that directly follows Tracked changes anything. While recording,
                    // the sub-header stays hidden; OnRecordingStateChanged brings it in once
                    // recording stops.
                    if (Context.LastVuforiaState == VuforiaState.Tracked) {
                        StopAllCoroutines();
                        //不在录制模式下
                        if (!Context.IsRecording) {
                            FlexiTween.TweenAlignmentTo(_subHeader, FlexiTween.VerticalAlignment.TopOnTop)
                                .SetDuration(showDuration).SetEase(showEase).StartWith(this);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 目标识别状态变更时，视图展示和隐藏
        /// </summary>
        [PropertyChangedCallback("TargetState")]
        private void OnTargetStateChanged() {
            switch (Context.TargetState) {
                    // 加载增强内容
                case TargetState.Loading:
                    // While augmented content loads, the list is withdrawn and the album menu closes:
                    // the panel stops catching taps at once and the scene's input returns.
                    FlexiTween.TweenAlignmentTo(_list, FlexiTween.HorizontalAlignment.LeftOnRight)
                             .SetDuration(hideDuration).SetEase(hideEase).StartWith(this);
                    CloseAlbumMenu();
                    break;
                    //已加载
                case TargetState.Loaded:
                    // The reset menu and footer move to the same on-screen places that OnShow uses
                    // for a Loaded target, so a view that is already showing catches up.
                    StopAllCoroutines();

                    //画面入场渐入动画
                    (FlexiTween.TweenAlignmentTo(_resetMenu, FlexiTween.VerticalAlignment.TopOnTop)
                        .SetDuration(showDuration).SetEase(showEase) *
                     FlexiTween.TweenAlignmentTo(_footer, FlexiTween.VerticalAlignment.BottomOnBottom)
                        .SetDuration(showDuration).SetEase(showEase)).StartWith(this);
                    break;
            }
        }

        [PropertyChangedCallback("IsPreview")]
        private void OnPreviewStateChanged() {
            // Only switching preview on shows the view. Switching it off leaves visibility to the
            // tracking-state callbacks.
            if (Context.IsPreview) {
                Show();
            }
        }

        [PropertyChangedCallback("ThumbTexture")]
        private void OnThumbTextureChanged() {
            _thumb.texture = Context.ThumbTexture;
        }

        [PropertyChangedCallback("IsRecording")]
        private void OnRecordingStateChanged() {
            // The toggle mirrors IsRecording with its persistent (inspector-wired) listeners
            // switched off, so setting isOn does not fire them and send a new command. They are
            // set back to RuntimeOnly afterwards, whatever state they had before; listeners added
            // from code still fire.
            var changed = _recodingToggle.onValueChanged;
            for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                changed.SetPersistentListenerState(i, UnityEventCallState.Off);
            }
            _recodingToggle.isOn = Context.IsRecording;
            for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                changed.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
            }
            
            // Only while tracking is lost does recording move the sub-header: it leaves while
            // recording and comes back when recording stops, matching the Lost branch of
            // OnVuforiaStateChanged.
            if (Context.VuforiaState == VuforiaState.Lost) {
                if (Context.IsRecording) {
                    FlexiTween.TweenAlignmentTo(_subHeader, FlexiTween.VerticalAlignment.BottomOnTop)
                        .SetDuration(hideDuration).SetEase(hideEase).StartWith(this);
                }
                else {
                    FlexiTween.TweenAlignmentTo(_subHeader, FlexiTween.VerticalAlignment.TopOnTop)
                        .SetDuration(showDuration).SetEase(showEase).StartWith(this);
                }
            }
        }

        [PropertyChangedCallback("RecordingProgress")]
        private void OnRecordingProgressChanged() {
            // The value is used directly as the fill fraction, so 0.25 fills a quarter of the
            // image.
            _fill.fillAmount = Context.RecordingProgress;
        }

        [PropertyChangedCallback("BookmarkState")]
        private void OnBookmarkStateChanged() {
            // Same muted mirroring as for the recording toggle, here for BookmarkState.
            var changed = _bookmarkToggle.onValueChanged;
            for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                changed.SetPersistentListenerState(i, UnityEventCallState.Off);
            }
            _bookmarkToggle.isOn = Context.BookmarkState;
            for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                changed.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
            }
        }

        [PropertyChangedCallback("Searches")]
        private IEnumerator OnAlbumsChanged() {
            var group = _group.transform;
            // Old items are removed first, so a null or empty Searches leaves the list empty.
            foreach (Transform child in group) {
                Destroy(child.gameObject);
            }
            if (Context.Searches != null
                && Context.Searches.Length > 0) {
                if (!_prefab) {
                    var request = Resources.LoadAsync<GameObject>("Views/Album");
                    yield return request;
                    _prefab = request.asset as GameObject;
                }
                if (_prefab) { 
                    foreach (var search in Context.Searches) {
                        var albumObject = Instantiate(_prefab);
                        // Passing false keeps the prefab's local position, rotation and scale
                        // under the group.
                        albumObject.transform.SetParent(group, false);
                        albumObject.GetComponent<AlbumViewModel>().Search = search;
                    }
                }
                // Each item is marked selected when its Search equals CurrentSearch, so the
                // current album stays highlighted after a rebuild.
                var albums = _group.GetComponentsInChildren<AlbumViewModel>();
                foreach (var album in albums) {
                    album.IsSelected = album.Search == Context.CurrentSearch;
                }
            }
            // With two or more searches the hint shows; with one, none or null it is hidden.
            _hint.gameObject.SetActive(Context.Searches != null && Context.Searches.Length > 1);
        }

        [PropertyChangedCallback("CurrentSearch")]
        private void OnCurrentAlbumChanged() {
            // The title is the current search's album name, or empty when there is none. The
            // selection pass that follows matches the one in OnAlbumsChanged.
            _albumTitle.text = Context.CurrentSearch != null ? Context.CurrentSearch.album.name : string.Empty;
            var albums = _group.GetComponentsInChildren<AlbumViewModel>();
            foreach (var album in albums) {
                album.IsSelected = album.Search == Context.CurrentSearch;
            }
        }

        #endregion

        public void CloseTarget() {
            EventDispatcher.SendCommand(this, ApplicationCommand.CloseTarget);
        }

        public void ResetTarget() {
            EventDispatcher.SendCommand(this, ApplicationCommand.ResetTarget);
        }

        public void CaptureScreen() {
            EventDispatcher.SendCommand(this, ApplicationCommand.CaptureScreen);
        }

        public void ToggleRecordScreen() {
            // When recording is not supported, a localized popup is shown instead, and the toggle
            // the user just turned on is switched back off without firing its inspector listeners.
            if (Everyplay.IsSupported()) {
                EventDispatcher.SendCommand(this, ApplicationCommand.ToggleRecording);
            }
            else {
                EventDispatcher.SendCommand(this, ApplicationCommand.ShowPopup, 
                    new PopupContext(Localization.Localizer.Default["Recording is not supported on this device"], 
                        Localization.Localizer.Default["OK"]));
                
                var changed = _recodingToggle.onValueChanged;
                for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                    changed.SetPersistentListenerState(i, UnityEventCallState.Off);
                }
                _recodingToggle.isOn = false;
                for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                    changed.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
                }

                _recodingToggle.isOn = false;
            }
        }

        public void BookmarkTarget(bool add) {
            // Without UserData the toggle is forced off quietly, but the bookmark command below is
            // sent in either case.
            if (Context.UserData == null) {
                var changed = _bookmarkToggle.onValueChanged;
                for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                    changed.SetPersistentListenerState(i, UnityEventCallState.Off);
                }
                _bookmarkToggle.isOn = false;
                for (var i = 0; i < changed.GetPersistentEventCount(); i++) {
                    changed.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
                }
            }
            
            EventDispatcher.SendCommand(this, add ? ApplicationCommand.BookmarkIn : ApplicationCommand.BookmarkOut);
        }

        public void OpenAlbumMenu() {
            // Raycasts are blocked at once, before the fade finishes, so the panel catches taps
            // from the first frame. Disabling StandardInput keeps touches from also reaching the
            // scene.
            _panel.blocksRaycasts = true;

            var tween = FlexiTween.TweenAlphaTo(_panel, 1).SetDuration(showDuration).SetEase(showEase) *
                        FlexiTween.TweenAlignmentTo(_menu, FlexiTween.VerticalAlignment.BottomOnBottom)
                                .SetDuration(showDuration).SetEase(showEase);
            //画面入场渐入动画
            tween.StartWith(this);

            if (_input) {
                _input.enabled = false;
            }
        }

        public void CloseAlbumMenu() {
            // Raycasts stop at once while the panel is still fading out, and scene input comes
            // back immediately.
            _panel.blocksRaycasts = false;

            var tween = FlexiTween.TweenAlphaTo(_panel, 0).SetDuration(hideDuration).SetEase(hideEase) *
                        FlexiTween.TweenAlignmentTo(_menu, FlexiTween.VerticalAlignment.TopOnBottom)
                                .SetDuration(hideDuration).SetEase(hideEase);
            //画面退场渐出动画
            tween.StartWith(this);

            if (_input) {
                _input.enabled = true;
            }
        }

        public void OpenRecoImageList() {
            // The camera pauses as the list opens; CloseRecoImageList sends the matching
            // ResumeCamera.
            EventDispatcher.SendCommand(this, ApplicationCommand.PauseCamera);
            
            FlexiTween.TweenAlignmentTo(_list, FlexiTween.HorizontalAlignment.RightOnRight)
                .SetDuration(showDuration).SetEase(showEase).StartWith(this);
        }

        public void CloseRecoImageList() {
            EventDispatcher.SendCommand(this, ApplicationCommand.ResumeCamera);
            
            FlexiTween.TweenAlignmentTo(_list, FlexiTween.HorizontalAlignment.LeftOnRight)
                .SetDuration(hideDuration).SetEase(hideEase).StartWith(this);
        }

        protected override void OnShow(float duration, EaseType easeType) {
            base.OnShow(duration, easeType);
            // The header always comes in. Outside preview the sub-header is sent away; in preview
            // it is not moved.
            FlexiTween.Tweenable tween = FlexiTween.TweenAlignmentTo(_header, FlexiTween.VerticalAlignment.TopOnTop)
                .SetDuration(duration).SetEase(easeType);
            if (!Context.IsPreview) {
                tween *= FlexiTween.TweenAlignmentTo(_subHeader, FlexiTween.VerticalAlignment.BottomOnTop)
                    .SetDuration(duration).SetEase(easeType);
            }

            //如果处于加载结束状态 
            if (Context.TargetState == TargetState.Loaded) {
                // With a Loaded target the reset menu and footer come on screen. Otherwise both
                // are parked off screen, so a target that is still Loading shows only the header.
                tween *= 
                    FlexiTween.TweenAlignmentTo(_resetMenu, FlexiTween.VerticalAlignment.TopOnTop)
                        .SetDuration(duration).SetEase(easeType) *
                    FlexiTween.TweenAlignmentTo(_footer, FlexiTween.VerticalAlignment.BottomOnBottom)
                        .SetDuration(duration).SetEase(easeType);
            }
            else {
                tween *= 
                    FlexiTween.TweenAlignmentTo(_footer, FlexiTween.VerticalAlignment.TopOnBottom)
                        .SetDuration(duration).SetEase(easeType) *
                    FlexiTween.TweenAlignmentTo(_resetMenu, FlexiTween.VerticalAlignment.BottomOnTop)
                        .SetDuration(duration).SetEase(easeType);
            }
            // All the parts combined with * are started in a single StartWith call.
            tween.StartWith(this);
        }

        protected override void OnHide(float duration, EaseType easeType) {
            base.OnHide(duration, easeType);
            // Album-menu state is undone at once rather than animated, so hiding with the menu
            // open does not leave the panel blocking taps or scene input disabled.
            _panel.blocksRaycasts = false;
            if (_input) {
                _input.enabled = true;
            }
            _panel.alpha = 0;
            // Each part, including the album menu and the recognised-image list, slides to its
            // off-screen place. The sub-header is not moved here.
            var tween = FlexiTween.TweenAlignmentTo(_header, FlexiTween.VerticalAlignment.BottomOnTop)
                        .SetDuration(duration).SetEase(easeType) *
                        FlexiTween.TweenAlignmentTo(_footer, FlexiTween.VerticalAlignment.TopOnBottom)
                        .SetDuration(duration).SetEase(easeType) *
                        FlexiTween.TweenAlignmentTo(_resetMenu, FlexiTween.VerticalAlignment.BottomOnTop)
                        .SetDuration(duration).SetEase(easeType) *
                        FlexiTween.TweenAlignmentTo(_menu, FlexiTween.VerticalAlignment.TopOnBottom)
                        .SetDuration(duration).SetEase(easeType) *
                        FlexiTween.TweenAlignmentTo(_list, FlexiTween.HorizontalAlignment.LeftOnRight)
                                  .SetDuration(duration).SetEase(easeType);
            //画面退场渐出动画
            tween.StartWith(this);
        }

    }
}
