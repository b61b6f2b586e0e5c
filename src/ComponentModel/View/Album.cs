/*
 * Shows one album row: its thumbnail and a selection marker follow the bound AlbumViewModel, and
 * Select asks the application to switch to this row's search result.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(AlbumViewModel))]
    public sealed class Album : View<AlbumViewModel>
    {
        #region Serialize
        [SerializeField]
        private RawImage    _thumb;
        [SerializeField]
        private Graphic     _selected;
        #endregion

        [PropertyChangedCallback("ThumbTexture")]
        private void OnThumbTextureChanged()
        {
            _thumb.texture = Context.ThumbTexture;
        }

        // Search is set first on a new row, so the marker follows IsSelected from the start.
        [PropertyChangedCallback("Search")]
        [PropertyChangedCallback("IsSelected")]
        private void OnSelectedChanged()
        {
            _selected.enabled = Context.IsSelected;
        }

        public void Select()
        {
            // This only sends a command; the marker changes later, when the view model reports
            // IsSelected.
            EventDispatcher.SendCommand(this, ApplicationCommand.SwitchSearchResult, Context.Search);
        }
    }
}
