// Stands in for the device-information helper: platform, OS, model, language and IDs, read from the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

public static class Device
{
    /// <summary>The advertising ID Android reports when ad tracking is limited.</summary>
    const string LimitedAdId = "00000000-0000-0000-0000-000000000000";

    public static string getDeviceType() => Platform;
    public static string getDeviceId() => SystemInfo.deviceUniqueIdentifier;
    public static string getDeviceAdId() => LimitedAdId;

    public static string Platform => Application.platform == RuntimePlatform.Android ? "android" : Application.platform.ToString().ToLowerInvariant();
    public static string OSVersion => SystemInfo.operatingSystem;
    public static string Model => SystemInfo.deviceModel;
    public static string Language => Application.systemLanguage.ToString();

    public static IDictionary<string, string> IDs => new Dictionary<string, string>
    {
        { "device_id", getDeviceId() },
        { "ad_id", getDeviceAdId() },
    };
}
