/*
 * Maps the finished request to a result. A transport error only sets ErrorString. Status 200
 * passes the parsed body to the subclass's OnAnswer, 400 and 403 read the error code and info from
 * the body, and any other status throws out of MoveNext. Complete becomes true only when the body
 * parsed and was handled.
 */
using System;

using Newtonsoft.Json.Linq;

using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// A request to the account, bookmark and comment endpoints: a 200 answer goes to OnAnswer, a
    /// 400 / 403 error answer sets Error and ErrorString; both count as Complete.
    /// </summary>
    public abstract class ApiRequest : WebRequest
    {
        public const string Server = "https://api.arservice.example";

        protected ApiRequest(UnityWebRequest request) : base(request)
        { }

        /// <summary>
        /// The token travels in the query string, not in a header.
        /// </summary>
        protected ApiRequest(UnityWebRequest request, string token) : base(request, "token=" + token)
        { }

        public WebErrorCode Error { get; private set; }

        protected virtual void OnAnswer(JToken answer)
        { }

        protected override void OnComplete()
        {
            if (request.isError)
            {
                ErrorString = request.error;
                return;
            }
            if (request.responseCode != 200 && request.responseCode != 400 && request.responseCode != 403)
            {
                throw new NotImplementedException("Invalid status code: " + request.responseCode);
            }
            try
            {
                var answer = JToken.Parse(request.downloadHandler.text);
                if (request.responseCode == 200)
                {
                    OnAnswer(answer);
                }
                else
                {
                    Error = answer["error"].ToObject<WebErrorCode>();
                    ErrorString = answer["info"].Value<string>();
                }
                Complete = true;
            }
            catch (Exception e)
            {
                // This catches a body that is not JSON, a missing error or info key, and any
                // exception OnAnswer throws; Complete stays false.
                Debug.LogException(e);
                ErrorString = "Invalid response";
            }
        }
    } // ApiRequest
} // Ixvalin.WebApi
