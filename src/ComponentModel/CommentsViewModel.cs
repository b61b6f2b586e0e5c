/*
 * Holds the current image's cover URL and its comment list for the comments page. On each
 * CurrentImageChanged event it records the image id, sets the cover and loads the comments. A
 * SubmitComment command posts a comment for that id and then reloads, so Items is only ever set
 * from a server answer. Both handlers return IEnumerator, so the dispatcher runs them as
 * coroutines of this view model.
 */
using System.Collections;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The comments on the current image: its cover and its comments, oldest first as the server answers.
    /// </summary>
    public sealed class CommentsViewModel : ApplicationViewModel
    {
        private CommentData[] _items;
        private string _cover;
        private int _iuid;

        public CommentData[] Items
        {
            get
            {
                return _items;
            }
            private set
            {
                // Unlike Cover, Items raises PropertyChanged even when the same array is set
                // again, so every load notifies the view.
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Gets the URL of the current image.
        /// </summary>
        public string Cover
        {
            get
            {
                return _cover;
            }
            private set
            {
                if (_cover == value)
                {
                    return;
                }

                _cover = value;
                OnPropertyChanged("Cover");
            }
        }

        [EventCallback(ApplicationEvent.CurrentImageChanged)]
        private IEnumerator OnCurrentImageChanged(PublicImageData image)
        {
            // _iuid is set before Load, which reads it for its request; a later submit also posts
            // to this id.
            _iuid = image.iuid;
            Cover = image.src;
            yield return Load();
        }

        /// <summary>
        /// Posts the comment and reloads; with no user it opens the sign-in popup instead.
        /// </summary>
        [EventCallback(ApplicationCommand.SubmitComment)]
        private IEnumerator OnSubmitComment(string content)
        {
            if (UserData == null)
            {
                SignInPopupViewModel.AskForSignIn();
                yield break;
            }

            using (var request = new PostComment(_iuid, content, UserData.token))
            {
                yield return request;

                // A request that did not complete or that returned an error raises
                // SubmitCommentFailed and skips the reload.
                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.SubmitCommentFailed, request.ErrorString);
                    yield break;
                }
            }

            yield return Load();
        }

        private IEnumerator Load()
        {
            using (var request = new GetComments(_iuid))
            {
                yield return request;

                // A failed load only logs: Items keeps its previous comments and no application
                // error is raised.
                if (!request.Complete || request.Error != WebErrorCode.NoError)
                {
                    Debug.LogError(request.ErrorString);
                    yield break;
                }

                Items = request.Comments;
            }
        }
    } // CommentsViewModel

    /// <summary>
    /// One comment of the list.
    /// </summary>
    public sealed class CommentViewModel : ViewModel
    {
        private CommentData _item;

        public CommentData Item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
                OnPropertyChanged("Item");
            }
        }
    } // CommentViewModel
} // Ixvalin.ComponentModel
