using Newtonsoft.Json.Linq;

using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// The signed-in user's bookmarks.
    /// </summary>
    public sealed class GetBookmarks : ApiRequest
    {
        public GetBookmarks(string token) : base(UnityWebRequest.Get(Server + "/bookmarks"), token)
        { }

        public BookmarkData[] Bookmarks { get; private set; }

        protected override void OnAnswer(JToken answer)
        {
            Bookmarks = answer.ToObject<BookmarkData[]>();
        }
    } // GetBookmarks

    /// <summary>
    /// Bookmarks the image for the signed-in user; Bookmark holds the one the server made.
    /// </summary>
    public sealed class AddBookmark : ApiRequest
    {
        public AddBookmark(string token, int iuid)
            : base(JsonPost(Server + "/bookmarks", new JObject { { "iuid", iuid } }.ToString()), token)
        { }

        public BookmarkData Bookmark { get; private set; }

        protected override void OnAnswer(JToken answer)
        {
            Bookmark = answer.ToObject<BookmarkData>();
        }
    } // AddBookmark

    /// <summary>
    /// Removes one of the signed-in user's bookmarks.
    /// </summary>
    public sealed class RemoveBookmark : ApiRequest
    {
        public RemoveBookmark(string token, int buid)
            : base(UnityWebRequest.Delete(Server + "/bookmarks/" + buid), token)
        { }
    } // RemoveBookmark
} // Ixvalin.WebApi
