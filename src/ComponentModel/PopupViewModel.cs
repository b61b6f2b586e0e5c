using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// A view model of the message popup.
    /// </summary>
    public sealed class PopupViewModel : ViewModel
    {
        private PopupContext _popup;

        /// <summary>
        /// Gets the message and button shown
        /// </summary>
        public PopupContext Popup
        {
            get
            {
                return _popup;
            }
            private set
            {
                _popup = value;
                OnPropertyChanged("Popup");
            }
        }

        [EventCallback(ApplicationCommand.ShowPopup)]
        private void OnShowPopup(PopupContext popup)
        {
            Popup = popup;
        }
    } // PopupViewModel
} // Ixvalin.ComponentModel
