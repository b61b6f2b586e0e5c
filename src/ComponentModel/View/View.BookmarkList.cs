/*
 * Builds a scrolling list of bookmark rows from the view model's observable bookmark collection,
 * one prefab instance per item, each bound by setting that row's BookmarkViewModel.Bookmark. When
 * Bookmarks is replaced, every child of the list is destroyed, the change handler moves from the
 * old collection to the new one, and the rows are rebuilt; the row prefab is loaded from Resources
 * if none was assigned. After that, adds and removes are applied one row at a time by
 * BookmarksOnCollectionChanged. A placeholder instance fills the list while the application is
 * loading or while there are no bookmarks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(BookmarkViewModel))]
    public sealed class Bookmark : View<BookmarkViewModel>
    {
        #region Serialize
        [SerializeField]
        private Text    _name;
        #endregion

        [PropertyChangedCallback("Bookmark")]
        private void OnBookmarkChanged()
        {
            _name.text = Context.Bookmark.name;
        }
    }

    [RequireComponent(typeof(BookmarkListViewModel))]
    public sealed class BookmarkList : UISwipeView<BookmarkListViewModel>
    {
        #region Serialize
        [SerializeField]
        private Content         _content;
        [SerializeField]
        private LayoutGroup     _list;
        [SerializeField]
        private GameObject      _prefab;
        [SerializeField]
        private GameObject      _placeholderPrefab;
        #endregion

        /// <summary>
        /// Unity's bool test reports a destroyed object as false, so the !_placeholder checks below
        /// still work after Destroy, even though the field is never set to null.
        /// </summary>
        private GameObject   _placeholder;
        /// <summary>
        /// Keeps the collection the handler was attached to, so it can be detached from that same
        /// collection when Bookmarks is replaced.
        /// </summary>
        private INotifyCollectionChanged _bookmarks;

        protected override void OnSwipe( bool inBoundary, bool right)
        {
            // The content hides only when both flags are true; any other swipe leaves it as it is.
            if (inBoundary && right)
                _content.Hide();
        }

        [PropertyChangedCallback("ApplicationState")]
        private void OnApplicationStateChanged()
        {
            switch (Context.ApplicationState)
            {
                case ApplicationState.Loading:
                    // The !_placeholder test stops repeated Loading states from stacking
                    // placeholders. Passing false to SetParent keeps the prefab's local layout
                    // instead of its world position.
                    if (_placeholderPrefab && !_placeholder) {
                        _placeholder = Instantiate(_placeholderPrefab);
                        _placeholder.transform.SetParent(_list.transform, false);
                    }
                    break;
            }
        }

        [PropertyChangedCallback("VuforiaState")]
        private void OnVuforiaStateChanged()
        {
            switch (Context.VuforiaState)
            {
                // Idle shows the list only in preview mode. States that are not listed here leave
                // visibility unchanged.
                case VuforiaState.Idle:
                    if (Context.IsPreview)
                        Show();
                    return;
                case VuforiaState.Tracking:
                case VuforiaState.Tracked:
                    Hide();
                    return;
            }
        }

        [PropertyChangedCallback("Bookmarks")]
        private IEnumerator OnBookmarksChanged()
        {
            // This also destroys the placeholder, if there is one. Destroy takes effect at the end
            // of the frame, so the old children still exist while this coroutine runs.
            foreach (Transform child in _list.transform)
                Destroy(child.gameObject);

            if (_bookmarks != null)
                _bookmarks.CollectionChanged -= BookmarksOnCollectionChanged;
            // This is stored even when it is null, so the next replacement has nothing to detach.
            _bookmarks = Context.Bookmarks;
            if (Context.Bookmarks != null)
            {
                Context.Bookmarks.CollectionChanged += BookmarksOnCollectionChanged;

                // An empty collection shows only the placeholder and skips loading the prefab.
                if (Context.Bookmarks.Count == 0) {
                    if (_placeholderPrefab) {
                        _placeholder = Instantiate(_placeholderPrefab);
                        _placeholder.transform.SetParent(_list.transform, false);
                    }
                    yield break;
                }

                if (!_prefab)
                {
                    // Yielding the ResourceRequest suspends the coroutine until the load finishes.
                    // If "Views/Bookmark" is missing, _prefab stays null and neither rows nor a
                    // placeholder appear.
                    ResourceRequest request = Resources.LoadAsync<GameObject>("Views/Bookmark");
                    yield return request;

                    _prefab = request.asset as GameObject;
                }

                if (_prefab)
                {
                    // Rows are added in collection order.
                    foreach (BookmarkData bookmark in Context.Bookmarks)
                    {
                        var bookmarkObject = Instantiate(_prefab);
                        bookmarkObject.transform.SetParent(_list.transform, false);
                    
                        // The row prefab must carry a BookmarkViewModel, or GetComponent returns
                        // null here.
                        bookmarkObject.GetComponent<BookmarkViewModel>().Bookmark = bookmark;
                    }
                }
            }
            else
            {
                if (_placeholderPrefab) {
                    _placeholder = Instantiate(_placeholderPrefab);
                    _placeholder.transform.SetParent(_list.transform, false);
                }
            }
        }
            
        private void BookmarksOnCollectionChanged( object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (!_prefab) {
                        // This is a synchronous load because an event handler cannot yield like
                        // the coroutine above.
                        _prefab = Resources.Load<GameObject>("Views/Bookmark");
                    }

                    foreach (BookmarkData bookmark in args.NewItems)
                    {
                        var bookmarkObject = Instantiate(_prefab);
                        bookmarkObject.transform.SetParent(_list.transform, false);
                    
                        bookmarkObject.GetComponent<BookmarkViewModel>().Bookmark = bookmark;
                    }

                    // The placeholder goes away as soon as the collection holds at least one
                    // bookmark.
                    if (Context.Bookmarks.Count > 0 && _placeholder) {
                        Destroy(_placeholder);
                    }
                    return;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Transform child in _list.transform)
                    {
                        // A row is removed when its Bookmark is one of the removed items, as
                        // matched by Contains; the placeholder has no Bookmark.
                        var row = child.GetComponent<BookmarkViewModel>();
                        if (row && args.OldItems.Contains(row.Bookmark))
                            Destroy(child.gameObject);
                    }
                    // Removing the last bookmark brings the placeholder back, unless one already
                    // exists.
                    if (Context.Bookmarks.Count == 0) {
                        if (_placeholderPrefab && !_placeholder) {
                            _placeholder = Instantiate(_placeholderPrefab);
                            _placeholder.transform.SetParent(_list.transform, false);
                        }
                    }
                    return;
                default:
                    // Replace, Move and Reset are not handled; each of them throws.
                    throw new System.InvalidOperationException();
            }
        }
    }
}
