/*
 * Displays comment rows and a comments panel that has an input field, a count label and a cover
 * image. When Items changes, the input is cleared, old rows are destroyed, the count is updated
 * and one row is added per item, using the "Views/Comment" prefab, which is loaded from Resources
 * once and then cached. Cover downloads an image and fits its aspect ratio. Open and Close send
 * camera pause and resume commands through EventDispatcher around Show and Hide, and Submit sends
 * the input text as a SubmitComment command.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Ixvalin.Networking.Policy;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(CommentViewModel))]
    public sealed class Comment : View<CommentViewModel>
    {
        #region Serialize
        [SerializeField]
        private Text    _text;
        [SerializeField]
        private Text    _date;
        #endregion

        [PropertyChangedCallback("Item")]
        private void OnCommentChanged()
        {
            _text.text = Context.Item.content;
            // The date is shown in local time as year/month/day and 24-hour time; in .NET custom
            // formats the '/' is replaced by the current culture's date separator.
            _date.text = Context.Item.date.ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        }
    }

    [RequireComponent(typeof(CommentsViewModel))]
    public sealed class Comments : UIView<CommentsViewModel>
    {
        #region Serialize
        [SerializeField]
        private LayoutGroup     _list;
        [SerializeField]
        private InputField      _input;
        [SerializeField]
        private Text            _count;
        [SerializeField]
        private RawImage        _image; 
        #endregion

        /// <summary>
        /// Not serialized, so the first Items change always loads the prefab from Resources.
        /// </summary>
        private GameObject      _prefab;

        [PropertyChangedCallback("Items")]
        private IEnumerator OnItemsChanged()
        {
            _input.text = string.Empty;

            foreach (Transform child in _list.transform)
                Destroy(child.gameObject);

            // Null and empty lists both show a count of "0" and an empty list.
            if (Context.Items == null || Context.Items.Length == 0) {
                _count.text = "0";
                yield break;
            }
            _count.text = Context.Items.Length.ToString();

            if (!_prefab)
            {
                ResourceRequest request = Resources.LoadAsync<GameObject>("Views/Comment");
                yield return request;
                _prefab = request.asset as GameObject;
            }

            if (_prefab)
            {
                foreach (CommentData item in Context.Items)
                {
                    var comment = Instantiate(_prefab);
                    comment.transform.SetParent(_list.transform, false);
                    // Each new row is moved to the top, so the list shows items in reverse order:
                    // for items A, B, C it shows C, B, A.
                    comment.transform.SetAsFirstSibling();

                    comment.GetComponent<CommentViewModel>().Item = item;
                }
            }
        }

        [PropertyChangedCallback("Cover")]
        private IEnumerator OnCoverChanged()
        {
            if (!string.IsNullOrEmpty(Context.Cover))
            {
                // The using block disposes the request after the texture has been read.
                using (Ixvalin.Networking.Policy.WWW www = new Ixvalin.Networking.Policy.WWW( Context.Cover, true))
                {
                    yield return www;
                    if (!string.IsNullOrEmpty(www.error))
                        Debug.LogError(www.error);
                    else
                    { 
                        _image.texture = www.texture;
                        // Multiplying by 1.0f forces float division: an 800x600 image gives 1.333,
                        // where integer division would give 1.
                        _image.GetComponent<AspectRatioFitter>().aspectRatio = 1.0f * _image.texture.width / _image.texture.height;   
                    }
                }
            }
        }

        public void Open()
        {
            // The camera pause command is sent before the panel appears; Close sends resume before
            // hiding.
            EventDispatcher.SendCommand<ApplicationCommand>( this, ApplicationCommand.PauseCamera);
            Show();
        }

        public void Close()
        {
            EventDispatcher.SendCommand<ApplicationCommand>( this, ApplicationCommand.ResumeCamera);
            Hide();
        }

        public void Submit()
        {
            // Empty input sends nothing, and the field is not cleared here; the next Items change
            // clears it.
            if (!string.IsNullOrEmpty(_input.text))
                EventDispatcher.SendCommand<ApplicationCommand>( this, ApplicationCommand.SubmitComment, _input.text);
        }
    }
}
