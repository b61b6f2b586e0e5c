using System.Collections;
using System.Collections.ObjectModel;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel of the bookmark list: the signed-in user's bookmarks, loaded on sign-in and emptied
    /// on sign-out. It adds and removes the current image's bookmark and answers each change of the
    /// current image or of the bookmarks with CheckBookmarkStateComplete.
    /// </summary>
    public sealed class BookmarkListViewModel : VuforiaViewModel
    {
        private ObservableCollection<BookmarkData> _bookmarks;
        private PublicImageData _currentImage;

        /// <summary>
        /// Gets the bookmarks; null with no user. A new collection replaces the old one, which is never
        /// cleared, as the view handles only adds and removals.
        /// </summary>
        public ObservableCollection<BookmarkData> Bookmarks
        {
            get
            {
                return _bookmarks;
            }
            private set
            {
                if (_bookmarks != null)
                {
                    _bookmarks.CollectionChanged -= OnBookmarksChanged;
                }

                _bookmarks = value;
                if (_bookmarks != null)
                {
                    _bookmarks.CollectionChanged += OnBookmarksChanged;
                }

                OnPropertyChanged("Bookmarks");
                CheckBookmarkState();
            }
        }

        protected override void OnUserStateChanged(PrivateUserData user)
        {
            base.OnUserStateChanged(user);

            if (user == null)
            {
                Bookmarks = null;
                return;
            }

            StartCoroutine(LoadBookmarks(user.token));
        }

        [EventCallback(ApplicationEvent.CurrentImageChanged)]
        private void OnCurrentImageChanged(PublicImageData image)
        {
            _currentImage = image;
            CheckBookmarkState();
        }

        /// <summary>
        /// Bookmarks the current image; with no user it opens the sign-in popup instead.
        /// </summary>
        [EventCallback(ApplicationCommand.BookmarkIn)]
        private IEnumerator OnBookmarkIn()
        {
            if (UserData == null)
            {
                SignInPopupViewModel.AskForSignIn();
                yield break;
            }

            using (var request = new AddBookmark(UserData.token, _currentImage.iuid))
            {
                yield return request;

                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.AddBookmarkFailed, request.ErrorString);
                    yield break;
                }

                Bookmarks.Add(request.Bookmark);
            }
        }

        [EventCallback(ApplicationCommand.BookmarkOut)]
        private IEnumerator OnBookmarkOut()
        {
            var bookmark = FindBookmark();
            if (bookmark == null)
            {
                yield break;
            }

            using (var request = new RemoveBookmark(UserData.token, bookmark.buid))
            {
                yield return request;

                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.RemoveBookmarkFailed, request.ErrorString);
                    yield break;
                }

                Bookmarks.Remove(bookmark);
            }
        }

        private IEnumerator LoadBookmarks(string token)
        {
            using (var request = new GetBookmarks(token))
            {
                yield return request;

                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.GetBookmarksFailed, request.ErrorString);
                    yield break;
                }

                Bookmarks = new ObservableCollection<BookmarkData>(request.Bookmarks);
            }
        }

        private void OnBookmarksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CheckBookmarkState();
        }

        private void CheckBookmarkState()
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.CheckBookmarkStateComplete, FindBookmark());
        }

        /// <summary>
        /// The current image's bookmark, or null.
        /// </summary>
        private BookmarkData FindBookmark()
        {
            if (_bookmarks != null && _currentImage != null)
            {
                foreach (var bookmark in _bookmarks)
                {
                    if (bookmark.iuid == _currentImage.iuid)
                    {
                        return bookmark;
                    }
                }
            }
            return null;
        }
    } // BookmarkListViewModel
} // Ixvalin.ComponentModel
