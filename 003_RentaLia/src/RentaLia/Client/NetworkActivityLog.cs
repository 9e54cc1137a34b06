using UnityEngine;
using UnityEngine.Networking;

namespace RentaLia.Client
{
    /// <summary>
    /// Debug trace of finished web requests: verb, url, status and error.
    /// </summary>
    public static class NetworkActivityLog
    {
        public static void Log(UnityWebRequest request)
        {
            Debug.Log(string.Format("network: {0} {1} -> {2}{3}", request.method, request.url, request.responseCode,
                string.IsNullOrEmpty(request.error) ? string.Empty : " (" + request.error + ")"));
        }
    }
}
