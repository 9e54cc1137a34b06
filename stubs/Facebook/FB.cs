// Stands in for the Facebook Unity SDK: init succeeds, nobody is logged in until a login (which succeeds), "/me" answers the player once logged in, a share answers cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }

    class Result : ILoginResult, IGraphResult, IShareResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }

        public static Result Cancel() => new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
        public static Result Ok() => new Result { RawResult = "{}" };
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        /// <summary>The links shared so far (stand-in only).</summary>
        public static readonly List<Uri> SharedLinks = new List<Uri>();

        internal static void Reset()
        {
            IsInitialized = IsLoggedIn = false;
            SharedLinks.Clear();
        }

        /// <summary>
        /// Unlike the SDK, which finishes initialising asynchronously, this sets IsInitialized and
        /// runs onInitComplete before returning; onHideUnity and authResponse are ignored.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// No login dialog is shown and the permissions are ignored: every login succeeds.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            IsLoggedIn = true;
            callback?.Invoke(Result.Ok());
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }

        /// <summary>
        /// No Graph request is made: method and formData are ignored, and only a /me query made
        /// while logged in gets data.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (IsLoggedIn && query.StartsWith("/me"))
            {
                var me = Result.Ok();
                me.ResultDictionary["id"] = "1000";
                me.ResultDictionary["name"] = "Test Player";
                me.ResultDictionary["first_name"] = "Test";
                callback?.Invoke(me);
                return;
            }
            const string error = "An active access token must be used to query information about the current user.";
            callback?.Invoke(new Result { Error = error, RawResult = "{\"error\":{\"message\":\"" + error + "\",\"code\":2500}}" });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            SharedLinks.Add(contentURL);
            callback?.Invoke(Result.Cancel());
        }
    }
}
