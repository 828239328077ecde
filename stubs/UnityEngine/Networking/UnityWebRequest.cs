// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers, Caching, WWW, Network.player): real HTTP
// through System.Net.Http.HttpClient. SendWebRequest sends at once (synchronously) and hands back an operation that is
// already done; a refused connection or a timeout is a network error, an HTTP status of 400 or more an HTTP error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data { get { return _data; } }
        public string text { get { return _data == null ? null : System.Text.Encoding.UTF8.GetString(_data); } }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    // no bundle can be built from downloaded bytes here (a bundle is a folder of Assets/StreamingAssets)
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return null;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data { get { return _data; } }

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { _data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        bool _sent;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(), null);
        }

        /// <summary>
        /// The cache entry and the CRC are ignored here, unlike Unity, which looks the bundle up in
        /// the cache and checks the CRC.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            return GetAssetBundle(uri);
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Unity throws InvalidOperationException when a request is sent a second time; this stub
        /// sends once and returns another operation that is already complete.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            if (!_sent)
            {
                _sent = true;
                Send();
            }
            op.Complete();
            return op;
        }

        void Send()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null || method == kHttpVerbPOST || method == kHttpVerbPUT)
                    {
                        message.Content = new ByteArrayContent(uploadHandler != null && uploadHandler.data != null ? uploadHandler.data : new byte[0]);
                    }
                    foreach (KeyValuePair<string, string> header in _headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var cancel = new CancellationTokenSource())
                    {
                        if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                        using (HttpResponseMessage response = s_client.Send(message, cancel.Token))
                        {
                            responseCode = (long)response.StatusCode;
                            byte[] body = response.Content.ReadAsByteArrayAsync(cancel.Token).GetAwaiter().GetResult();
                            if (downloadHandler != null) downloadHandler._data = body;
                            if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = "Cannot connect to destination host (" + e.Message + ")";
            }
            catch (Exception e) when (e is InvalidOperationException || e is UriFormatException)
            {
                isNetworkError = true;
                error = e.Message;
            }
            isDone = true;
        }

        public void Dispose()
        {
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }
    }
}
