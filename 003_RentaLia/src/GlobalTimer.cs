using System;
using SecPlayerPrefs;
using UnityEngine;

/// <summary>
/// Clocks for timed content. WCNow is the device's UTC clock (Kind Unspecified, as WCGameServer saves it with ToBinary); Now() is the game's estimate of server time.
/// DebugTimeOffset (minutes) shifts both for testing and is restored from the debug menu's setting.
/// </summary>
public class GlobalTimer : MonoBehaviour
{
    public static GlobalTimer Instance;

    public static int DebugTimeOffset = 0;

    public static DateTime WCNow
    {
        get { return new DateTime(DateTime.UtcNow.Ticks) + new TimeSpan(0, DebugTimeOffset, 0); }
    }

    void Awake()
    {
        Instance = this;
        DebugTimeOffset = SecurePlayerPrefs.GetInt("DebugAddTime", 0);
    }

    public DateTime Now()
    {
        return WCGameServer.Instance.CurentEstimatedServerTime;
    }
}
