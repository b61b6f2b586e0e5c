using System;

using Newtonsoft.Json.Linq;

using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// A comment on an image.
    /// </summary>
    public class CommentData
    {
        public string content;
        public DateTime date;
    }

    /// <summary>
    /// The comments on an image, oldest first.
    /// </summary>
    public sealed class GetComments : ApiRequest
    {
        public GetComments(int iuid) : base(UnityWebRequest.Get(Server + "/artools/images/" + iuid + "/comments"))
        { }

        public CommentData[] Comments { get; private set; }

        protected override void OnAnswer(JToken answer)
        {
            Comments = answer.ToObject<CommentData[]>();
        }
    } // GetComments

    /// <summary>
    /// Posts a comment on an image as the signed-in user.
    /// </summary>
    public sealed class PostComment : ApiRequest
    {
        public PostComment(int iuid, string content, string token)
            : base(JsonPost(Server + "/artools/images/" + iuid + "/comments", new JObject { { "content", content } }.ToString()), token)
        { }
    } // PostComment
} // Ixvalin.WebApi
