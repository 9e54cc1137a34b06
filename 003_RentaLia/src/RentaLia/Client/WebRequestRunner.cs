/*
 * Runs UnityWebRequests as coroutines on a singleton behaviour and reports them through RSG
 * promises. Static default headers are merged into each request before it is sent. A network error
 * rejects with UnityWebRequestException; any completed request, HTTP error statuses included,
 * resolves with a UnityWebResponse, so callers check responseCode themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityCommon.Singleton;
using RSG;
using UnityEngine.Networking;

namespace RentaLia.Client
{
    // for some unknown reason unity doesn't allow you to set a request header that has a given name if it is already defined, but if this runs as a coroutine it doesn't have this issue. wtf.
    public class WebRequestRunner : SingletonBehaviour<WebRequestRunner>
    {
        public static void SetDefaultRequestHeader(string name, IConvertible value)
        {
            // Null removes the default; other values are stored by their ToString text.
            if (value == null)
            {
                defaultHeaders.Remove(name);
            }else{
                defaultHeaders[name] = value.ToString ();
            }
        }

        public IPromise<UnityWebResponse> Run(UnityWebRequest request)
        {
            var promise = new Promise<UnityWebResponse>();
            StartCoroutine(executeRequest(request, (UnityWebRequest response) => {
                // Only network-level failure rejects; a 401 or 500 reply still resolves.
                if(request.isNetworkError)
                {
                    promise.Reject(new UnityWebRequestException(request.responseCode, request.error));
                }else{
                    promise.Resolve(new UnityWebResponse(response));
                }
            }));
            return promise;
        }

        static Dictionary<string, string> defaultHeaders = new Dictionary<string, string>();

        IEnumerator executeRequest(UnityWebRequest request, Action<UnityWebRequest> callback)
        {
            using (request)
            {
                foreach (var header in defaultHeaders) 
                {
                    // A default is written only when the request's value for that name equals the
                    // empty string, so a non-empty header already set is kept.
                    if (request.GetRequestHeader(header.Key) == string.Empty) 
                    {
                        request.SetRequestHeader(header.Key, header.Value);
                    }
                }

                yield return request.Send();
                NetworkActivityLog.Log(request);
                // The callback runs inside the using block, so the UnityWebResponse is built
                // before the request is disposed.
                callback(request);
            }
        }
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(long responseCode, string message) : base(message)
        {
            this.responseCode = responseCode;
        }

        public long responseCode { get; private set; }

        /// <summary>
        /// E.g. code 404 puts [404] and a space before the base exception text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] {1}", responseCode, base.ToString());
        }
    }
}
