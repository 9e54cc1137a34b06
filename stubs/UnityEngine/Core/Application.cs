// Stands in for UnityEngine.Application (an Android player), Screen and SystemInfo.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isPlaying => true;
        public static bool isFocused => !Engine.Paused;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.standin.game";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string unityVersion => "2017.4.0f1";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static string streamingAssetsPath => Engine.StreamingAssetsPath;
        public static string temporaryCachePath => System.IO.Path.Combine(Engine.PersistentDataPath, "cache");
        public static string dataPath => System.IO.Path.Combine(Engine.PersistentDataPath, "data");
        public static event Action quitting;

        public static void Quit() => Engine.Quit();
        internal static void RaiseQuitting() => quitting?.Invoke();
        public static void OpenURL(string url) => Engine.LastOpenedUrl = url;
        /// Answers on the next frame with an empty (limited-tracking) advertising id.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback cb)
        {
            Engine.AddPending(new AsyncOperation(), () => cb?.Invoke("00000000-0000-0000-0000-000000000000", false, ""));
            return true;
        }
    }

    public sealed class Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef";
        public static string deviceModel { get; set; } = "Google Pixel 3";
        public static string deviceName { get; set; } = "Pixel 3";
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string operatingSystem { get; set; } = "Android OS 9 / API-28 (PQ3A.190801.002/5670241)";
        public static int systemMemorySize => 3072;
        public static int graphicsMemorySize => 512;
        public static int processorCount => 8;
        public static string processorType => "ARMv7 VFPv3 NEON";
        public static string graphicsDeviceName => "Adreno (TM) 630";
        public static bool supportsVibration => true;
        public static bool supportsGyroscope => true;
        public static bool supportsAccelerometer => true;
    }
}
