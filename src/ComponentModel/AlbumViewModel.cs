using Ixvalin.WebApi;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel which represents the album data model.
    /// </summary>
    public sealed class AlbumViewModel : ViewModel
    {
        // Data Bindings
        private ImageSearchData _search;
        private Texture2D _thumbTexture;
        private bool _isSelected;

        /// <summary>
        /// Initializes a new instance of the AlbumViewModel class.
        /// </summary>
        public AlbumViewModel()
        { }

        /// <summary>
        /// Gets or sets the album data.
        /// </summary>
        /// <value>The album data.</value>
        public ImageSearchData Search
        {
            get
            {
                return _search;
            }
            set
            {
                // Past this check, value and value.album must be non-null. An empty thumb skips
                // the download and leaves ThumbTexture as it was, which may be the previous
                // album's image.
                if (_search == value)
                {
                    return;
                }

                _search = value;
                OnPropertyChanged("Search");

                if (!string.IsNullOrEmpty(value.album.thumb))
                {
                    UpdateTexture();
                }
            }
        }

        /// <summary>
        /// Gets the album thumb texture.
        /// </summary>
        /// <value>The texture.</value>
        public Texture2D ThumbTexture
        {
            get
            {
                return _thumbTexture;
            }
            private set
            {
                if (_thumbTexture == value)
                {
                    return;
                }

                _thumbTexture = value;
                OnPropertyChanged("ThumbTexture");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the album is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private void UpdateTexture()
        {
            // Cancels any download still running for an earlier album, so a late response cannot
            // overwrite the newer thumbnail. This stops every coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(DownloadTexture());
        }

        private System.Collections.IEnumerator DownloadTexture()
        {
            // The URL is taken from Search when the coroutine first runs.
            using (var www = new Networking.Policy.WWW(Search.album.thumb, true))
            {
                yield return www;
                // On error ThumbTexture keeps its old value, and only the log records the failure.
                if (string.IsNullOrEmpty(www.error))
                {
                    ThumbTexture = www.texture;
                }
                else
                {
                    Debug.LogError(www.error);
                }
            }
        }
    } // AlbumViewModel
} // Ixvalin.ComponentModel
