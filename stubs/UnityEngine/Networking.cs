// Stand-in of the Unity engine (UnityEngine.Networking): UnityWebRequest over real HTTP (HttpClient).
// Host.MapHost points a host name at a local address; requests to any other host that is not on this
// machine fail as a network error, so nothing leaves the machine. Not part of the app.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Delete(string url)
        {
            return new UnityWebRequest(url, "DELETE") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public AsyncOperation Send()
        {
            var operation = new AsyncOperation();
            // A thread of its own (LongRunning): the blocking waits below on pool threads starved the pool
            // the replacement server answers on, delaying answers by a second or more.
            Task.Factory.StartNew(delegate
            {
                try
                {
                    var uri = new Uri(url);
                    string address;
                    if (Host.addresses.TryGetValue(uri.Host, out address))
                    {
                        uri = new Uri("http://" + address + uri.PathAndQuery);
                    }
                    else if (!uri.IsLoopback)
                    {
                        throw new HttpRequestException("Cannot resolve destination host");
                    }
                    var message = new HttpRequestMessage(new HttpMethod(method), uri);
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    var response = client.SendAsync(message).Result;
                    var body = response.Content.ReadAsByteArrayAsync().Result;
                    if (downloadHandler != null)
                    {
                        downloadHandler.data = body;
                    }
                    responseCode = (long)response.StatusCode;
                }
                catch (Exception e)
                {
                    var inner = e is AggregateException ? e.InnerException : e;
                    isError = true;
                    error = inner.Message;
                }
                operation.isDone = true;
            }, TaskCreationOptions.LongRunning);
            return operation;
        }

        public void Dispose()
        { }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
