using Newtonsoft.Json.Linq;

using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// The images whose recognition target is the one seen, each with its album.
    /// </summary>
    public sealed class RequestMatches : ApiRequest
    {
        public RequestMatches(string vuid) : base(UnityWebRequest.Get(Server + "/artools/matches/" + vuid))
        { }

        public ImageSearchData[] Searches { get; private set; }

        protected override void OnAnswer(JToken answer)
        {
            Searches = answer.ToObject<ImageSearchData[]>();
        }
    } // RequestMatches
} // Ixvalin.WebApi
