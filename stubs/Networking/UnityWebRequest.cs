// Stands in for UnityEngine.Networking's UnityWebRequest and its handlers: real HTTP through one shared HttpClient, run on the thread pool.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data => received;
        /// <summary>"" when nothing was received.</summary>
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    /// <summary>Done once the request has finished (isDone is read on the main thread, where completed is raised).</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }

        public override bool isDone
        {
            get
            {
                if (!webRequest.isDone) return false;
                SetDone();
                return true;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource cancel;
        volatile bool done, aborted;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        /// <summary>The string is sent URL-encoded as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Never read in this stub, which sends the body as a ByteArrayContent of known length,
        /// whereas Unity uses chunked transfer encoding when this is true.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public bool isDone => done;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => done && !isNetworkError && responseCode >= 400;

        /// <summary>"" when the header has not been set.</summary>
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : "";

        public void SetRequestHeader(string name, string value)
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var message = BuildMessage();
            Task.Run(() => Execute(message, cancel.Token));
            return operation;
        }

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            aborted = true;
            cancel?.Cancel();
        }

        public void Dispose()
        {
            if (!done) Abort();
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), new Uri(url));
            string contentType = null;
            foreach (var h in requestHeaders)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (uploadHandler?.data != null && method != kHttpVerbGET)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                string type = contentType ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            return message;
        }

        async Task Execute(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (var response = await client.SendAsync(message, token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    responseCode = (long)response.StatusCode;
                    if (responseCode >= 400)
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    if (downloadHandler != null)
                    {
                        downloadHandler.received = body;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is OperationCanceledException ? (aborted ? "Request aborted" : "Request timeout") : Describe(e);
            }
            finally
            {
                message.Dispose();
                done = true;
            }
        }

        static string Describe(Exception e)
        {
            switch ((e.InnerException as SocketException)?.SocketErrorCode)
            {
                case SocketError.HostNotFound: return "Cannot resolve destination host";
                case SocketError.ConnectionRefused: return "Cannot connect to destination host";
            }
            return e.Message;
        }
    }
}
