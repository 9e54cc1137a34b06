/*
 * Sends each batch as a UTF-8 JSON POST through UnityWebRequest and reports the outcome to a
 * callback, with null meaning success. The latest request's operation is kept so RequestPending
 * can tell callers to wait.
 */
using System;
using System.Text;
using UnityEngine.Networking;

namespace RentaLia.BI.Endpoints
{
    /// <summary>
    /// Posts each batch as JSON to one URL, one request at a time. An empty URL sends nothing and
    /// reports an error instead.
    /// </summary>
    public class HTTPMetricsEndpoint : IMetricsEndpoint
    {
        readonly string url;
        UnityWebRequestAsyncOperation operation;

        public HTTPMetricsEndpoint(string url)
        {
            this.url = url;
        }

        public bool RequestPending
        {
            get { return operation != null && !operation.isDone; }
        }

        public int MaximumDataSize
        {
            get { return 64 * 1024; }
        }

        public void send(string data, Action<Exception> callback)
        {
            if (string.IsNullOrEmpty(url))
            {
                callback?.Invoke(new InvalidOperationException("No metrics endpoint URL"));
                return;
            }
            var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(data)));
            request.SetRequestHeader("Content-Type", "application/json");
            UnityWebRequestAsyncOperation sending = request.SendWebRequest();
            operation = sending;
            sending.completed += op =>
            {
                // Clears the field only if no newer send has replaced it, so RequestPending stays
                // true for that newer request.
                if (operation == sending)
                {
                    operation = null;
                }
                // Network and HTTP errors become an Exception carrying the request's error text.
                // The request is disposed before the callback runs, so the callback cannot read
                // the response.
                Exception error = request.isNetworkError || request.isHttpError ? new Exception(request.error) : null;
                request.Dispose();
                callback?.Invoke(error);
            };
        }
    }
}
