using Ixvalin.WebApi;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The ViewModel of one row of the bookmark list.
    /// </summary>
    public sealed class BookmarkViewModel : ViewModel
    {
        private BookmarkData _bookmark;

        public BookmarkData Bookmark
        {
            get
            {
                return _bookmark;
            }
            set
            {
                if (_bookmark == value)
                {
                    return;
                }

                _bookmark = value;
                OnPropertyChanged("Bookmark");
            }
        }
    } // BookmarkViewModel
} // Ixvalin.ComponentModel
