using System;
using System.Collections;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// Codes of the error answers of the account, bookmark and comment endpoints.
    /// </summary>
    public enum WebErrorCode
    {
        NoError = 0,
    }

    /// <summary>
    /// A request to the app's server, yielded from a coroutine: the first step sends it, the next reads
    /// the answer through OnComplete. Disposed by `using`.
    /// </summary>
    public abstract class WebRequest : IEnumerator, IDisposable
    {
        protected readonly UnityWebRequest request;
        private AsyncOperation _operation;
        private bool _finished;

        protected WebRequest(UnityWebRequest request) : this(request, null)
        { }

        /// <param name="query">Appended to the URL, such as "token=..."</param>
        protected WebRequest(UnityWebRequest request, string query)
        {
            if (!string.IsNullOrEmpty(query))
            {
                request.url += (request.url.Contains("?") ? "&" : "?") + query;
            }
            this.request = request;
        }

        /// <summary>The server answered in a form the request could read.</summary>
        public bool Complete { get; protected set; }

        public string ErrorString { get; protected set; }

        public object Current
        {
            get { return _operation; }
        }

        public static UnityWebRequest JsonPost(string url, string json)
        {
            return new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)) { contentType = "application/json" },
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        protected abstract void OnComplete();

        public bool MoveNext()
        {
            if (_operation == null)
            {
                _operation = request.Send();
                return true;
            }
            if (!_finished)
            {
                _finished = true;
                OnComplete();
            }
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            request.Dispose();
        }
    } // WebRequest
} // Ixvalin.WebApi
