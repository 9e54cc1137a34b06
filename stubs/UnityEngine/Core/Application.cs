// Stands in for UnityEngine.Application (an Android player), Screen and SystemInfo.

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>
        /// Always Android, whatever platform the code runs on, unlike Unity, which reports the real
        /// one.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.standin.game";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static string streamingAssetsPath => Engine.StreamingAssetsPath;
        public static string temporaryCachePath => System.IO.Path.Combine(Engine.PersistentDataPath, "cache");

        public static void Quit() => Engine.Quit();
        /// <summary>
        /// Only records the URL, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Engine.LastOpenedUrl = url;
        /// Answers on the next frame with an empty (limited-tracking) advertising id.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback cb)
        {
            Engine.AddPending(new AsyncOperation(), () => cb?.Invoke("00000000-0000-0000-0000-000000000000", false, ""));
            return true;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        /// <summary>
        /// Always the full screen, while Unity leaves out notches and cut-outs.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef";
        public static string deviceModel { get; set; } = "Google Pixel 3";
        public static string operatingSystem { get; set; } = "Android OS 9 / API-28 (PQ3A.190801.002/5670241)";
    }
}
