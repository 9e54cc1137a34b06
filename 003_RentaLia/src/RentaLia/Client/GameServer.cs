/*
 * Sends HTTP requests to one base URL and tags each with a bearer token, a request counter, a
 * cohort ID and the client version. Get and Post send once through RunInternal and
 * WebRequestRunner. The AuthRetry variants first get a token by silent login when none is held,
 * and on a 401 they renew it and send once more. The counter advances only after a response below
 * 300, so it counts accepted requests; the token, counter and cohort ID are shared by every
 * request this instance makes.
 */
using UnityEngine;
using UnityEngine.Networking;
using RSG;
using System;
using System.Text;

namespace RentaLia.Client
{
    public class GameServer
    {
        public GameServer(string url, string clientVersion)
        {
            this.url = url;
            this.clientVersion = clientVersion;
        }

        /// <summary>
        /// Sent as the RequestNumber header of each request; public so callers can read or set it.
        /// </summary>
        public ulong requestNumber { get; set; }

        /// <summary>
        /// Only requests built after this call carry the new value.
        /// </summary>
        public void SetCohortID(ulong cohortID)
        {
            this.cohortID = cohortID;
        }

        private IPromise RenewAuthToken()
        {
            var promise = new Promise();
            // Stays null unless the error or cancel callback fires; finishFunc uses it to choose
            // between resolve and reject.
            string errorMsg = null;

            // make a delegate so it can be unloaded later
            AuthClientPlugin.OnLoginSuccessDelegate successFunc = (AuthClientLoginData loginData) =>
            {
                // Stored with its Bearer prefix, ready to be sent as-is in the Authorization
                // header.
                authorizationToken = "Bearer " + loginData.token;
            };
            AuthClientPlugin.OnLoginErrorDelegate failFunc = (int errorCode, string errorMessage) =>
            {
                errorMsg = errorMessage;
            };
            AuthClientPlugin.OnLoginCancelledDelegate cancelFunc = () =>
            {
                errorMsg = "user cancelled";
            };
            AuthClientPlugin.OnFinishedDelegate finishFunc = () =>
            {
                if (errorMsg == null)
                {
                    promise.Resolve();
                }else{
                    promise.Reject(new Exception (errorMsg));
                }
            };

            // Register callbacks
            AuthClientPlugin.Instance.OnLoginSuccess += successFunc;
            AuthClientPlugin.Instance.OnLoginError += failFunc;
            AuthClientPlugin.Instance.OnLoginCancelled += cancelFunc;
            AuthClientPlugin.Instance.OnFinished += finishFunc;
            Debug.Log("QQQQQQQQ GAME SERVER SilentLogin");
            AuthClientPlugin.Instance.SilentLogin ();

            // Handlers are removed on both paths so repeated renewals don't pile up handlers on
            // the plugin singleton. A failed login is passed on to the caller.
            return promise.Then(() =>
            {
                //remove events here
                AuthClientPlugin.Instance.OnLoginSuccess -= successFunc;
                AuthClientPlugin.Instance.OnLoginError -= failFunc;
                AuthClientPlugin.Instance.OnLoginCancelled -= cancelFunc;
                AuthClientPlugin.Instance.OnFinished -= finishFunc;
            }).Catch((Exception e) =>
            {
                //remove events here
                AuthClientPlugin.Instance.OnLoginSuccess -= successFunc;
                AuthClientPlugin.Instance.OnLoginError -= failFunc;
                AuthClientPlugin.Instance.OnLoginCancelled -= cancelFunc;
                AuthClientPlugin.Instance.OnFinished -= finishFunc;
                throw e;
            });
        }

        public IPromise<UnityWebResponse> GetWithAuthRetry(string endpoint)
        {
            // try get once, if it returns error code then try getting a new token and trying again, otherwise pass all of this on through
            IPromise<UnityWebResponse> initalAttempt;

            // With no token yet, renew first so the first attempt is already authorized.
            if (string.IsNullOrEmpty(authorizationToken))
            {
                initalAttempt =  RenewAuthToken().Then(() => Get(endpoint));
            }
            else
            {
                initalAttempt =  Get(endpoint);
            }

            // Only a 401 triggers a renewal, and only once: if the second attempt also gets 401 it
            // is passed to the caller like any other status. A rejected promise (network failure
            // or failed login) skips this and propagates.
            return initalAttempt.Then<UnityWebResponse>((response) =>
            {
                if (response.responseCode == 401)
                {// auth token not valid, let's renew it and try again

                    return RenewAuthToken().Then(() => Get(endpoint));
                }
                return Promise<UnityWebResponse>.Resolved(response);
            });
        }

        public IPromise<UnityWebResponse> PostWithAuthRetry(string endpoint, string data = "")
        {
            // An empty string encodes to zero bytes, which RunInternal sends with no body.
            return PostWithAuthRetry(endpoint, Encoding.UTF8.GetBytes(data));
        }

        public IPromise<UnityWebResponse> PostWithAuthRetry(string endpoint, byte[] data)
        {
            // try post once, if it returns error code then try getting a new token and trying again, otherwise pass all of this on through
            IPromise<UnityWebResponse> initalAttempt;
            if (string.IsNullOrEmpty(authorizationToken))
            {
                initalAttempt = RenewAuthToken().Then(() => Post (endpoint, data));
            }
            else
            {
                initalAttempt = Post(endpoint, data);
            }
            return initalAttempt.Then<UnityWebResponse>((response) =>
            {
                if (response.responseCode == 401)
                {// auth token not valid, let's renew it and try again

                    return RenewAuthToken().Then(() => Post(endpoint, data));
                }
                return Promise<UnityWebResponse>.Resolved(response);
            });
        }

        public IPromise<UnityWebResponse> Get(string endpoint, string data = "")
        {
            return Get(endpoint, Encoding.UTF8.GetBytes(data));
        }

        public IPromise<UnityWebResponse> Get(string endpoint, byte[] data)
        {
            // The counter is updated when the response arrives, before later handlers see it.
            return RunInternal("GET", endpoint, data).Then(x => UpdateRequestNumber(x));
        }

        public IPromise<UnityWebResponse> Post(string endpoint, string data = "")
        {
            return Post(endpoint, Encoding.UTF8.GetBytes(data));
        }

        public IPromise<UnityWebResponse> Post(string endpoint, byte[] data)
        {
            return RunInternal("POST", endpoint, data).Then(x => UpdateRequestNumber(x));
        }

        IPromise<UnityWebResponse> RunInternal(string verb, string endpoint, byte[] data)
        {
            // No separator is added between url and endpoint, so one of them must supply the
            // slash.
            var request = new UnityWebRequest(url + endpoint);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Zero-length data gets no upload handler, so such requests go out without a body.
            if (data.Length > 0)
            {
                request.uploadHandler = new UploadHandlerRaw(data);
                request.uploadHandler.contentType = "application/octet-stream";
            }
            request.method = verb;
            // A missing token is sent as an empty Authorization value rather than omitting the
            // header.
            request.SetRequestHeader("Authorization", authorizationToken ?? string.Empty);
            // The current counter is sent; it is only incremented after a response, so requests
            // sent before that response arrives carry the same number.
            request.SetRequestHeader("RequestNumber", requestNumber.ToString());
            request.SetRequestHeader("CohortID", cohortID.ToString());
            request.SetRequestHeader("ClientVersion", clientVersion);
            request.SetRequestHeader("Content-Type", "application/octet-stream");
            request.chunkedTransfer = false;
            return WebRequestRunner.Instance.Run(request);
        }
        void UpdateRequestNumber(UnityWebResponse response)
        {
            // Codes below 300 count, e.g. 200 moves the counter from 7 to 8, while 401 or 500
            // leave it at 7; a rejected request never reaches here.
            if (response.responseCode < 300)
            {
                requestNumber++;
            }
        }

        string url;
        ulong cohortID;
        string clientVersion;
        /// <summary>
        /// Null until the first successful renewal; null or empty makes the AuthRetry methods renew
        /// before sending.
        /// </summary>
        string authorizationToken;
    }
}
