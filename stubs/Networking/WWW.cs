// Stands in for the engine's legacy WWW download (over UnityWebRequest) and WWWForm.
using System.Text;
using System.Web;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !request.isDone;
        public string error => request.isDone ? request.error : null;

        /// <summary>Fills the texture from the downloaded PNG.</summary>
        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(request.downloadHandler.data);

        /// <summary>Form-style escaping: spaces become '+', other reserved characters %xx in lower case.</summary>
        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);
    }

    /// <summary>The game only creates one; nothing is added or sent.</summary>
    public class WWWForm { }
}
