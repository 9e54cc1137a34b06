/*
 * Debug component whose public UI methods drive WCGameServer. They toggle connection permission,
 * clear stored login data, and, only while connected, send server-time, save-state and load-state
 * commands. Each frame, Update writes connection and time status plus a local test countdown into
 * two Text fields.
 */
using UnityEngine;
using UnityEngine.UI;
using RentaLia.Server.Commands.Shared;

public class WCGameServerTester : MonoBehaviour
{
    public Text textStatus;
    public Text textTestFeature;
    GameServerTimer testFeatureTimer = new GameServerTimer();

    public void UIServerConnect()
    {
        WCGameServer.Instance.AllowConnect = true;
    }

    public void UIClearLoginData()
    {
        WCGameServer.Instance.AllowConnect = false;
        // Storing an empty string clears the saved login data, and connecting is also disabled.
        SecPlayerPrefs.SecurePlayerPrefs.SetString("playerLoginData", string.Empty);
    }

    public void UISendPing()
    {
        if (WCGameServer.Instance.IsConnected)
        {
            WCGameServer.Instance.SendCmd(new CommandGetServerTime(), true);
        }
    }

    public void UISendPlayerState()
    {
        if (WCGameServer.Instance.IsConnected)
        {
            // Sends a fixed seven-byte payload, Base64-encoded, as a test save state.
            WCGameServer.Instance.SendCmd(new CommandSavePlayerState() { playerSaveState = System.Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 3, 2, 1 }) }, true);
        }
    }

    public void UIGetPlayerState()
    {
        if (WCGameServer.Instance.IsConnected)
        {
            WCGameServer.Instance.SendCmd<CommandLoadPlayerState>(new CommandLoadPlayerState(), true);
        }
    }

    public void UIResetTestFeature()
    {
        // Restarts the test countdown at five minutes thirty seconds from the current estimated
        // server time.
        testFeatureTimer.SetLengthFromNow(new System.TimeSpan(0, 5, 30));
    }

    // Update is called once per frame
    void Update()
    {
		textStatus.text = "Connected=" + WCGameServer.Instance.IsConnected + "\nTimeOk=" + WCGameServer.Instance.IsTimeStateOk + "\nServerTime=" + WCGameServer.Instance.CurentEstimatedServerTime;
        // PercentLeft lies in 0..1, so it is scaled by 100 for display.
        textTestFeature.text = "timer=" + testFeatureTimer.TimeRemaining + "\n" + (testFeatureTimer.PercentLeft * 100.0f) + "% running=" + testFeatureTimer.TimeRunning;
    }
}
