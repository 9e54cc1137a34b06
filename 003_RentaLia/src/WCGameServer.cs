using Newtonsoft.Json;
using RentaLia.Server.Commands.Shared;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using RentaLia.Server.JsonUtilities;
using SecPlayerPrefs;

using System.Text;
using RentaLia.Client.Commands;
using RentaLia.Client;
using System.Collections.Generic;
using RentaLia.Client.Auth2;

/// <summary>
/// Keeps an estimate of the server clock that resists tampering, runs reconnect and time sync
/// loops, and saves or restores player progress on the server.
/// </summary>
public class WCGameServer : MonoBehaviour 
{
	public static WCGameServer Instance = null;
	public static bool AutoBeginServer = true;
    static System.Text.StringBuilder jsonStateStringBuilder = new System.Text.StringBuilder();

    /// <summary>
    /// The getter always returns true, so every ServerEnabled check below takes its server branch.
    /// </summary>
    public bool ServerEnabled
    {
        get {
            return true;
        }
        set{
            PlayerPrefs.SetInt("ServerEnabled", value == true ? 1 : 0);
        }
    }

    BriraTorServer briraTorServer;

    // ---------------------------

    System.DateTime LastKnownServerTime;			// this is the last known server time
    System.DateTime LastLocalTimeGotServerTime;		// this is the local time we last got the local server time
    float LastLocalTimeGotServerTimeUnityTime;		// this is the unity time we last got the local server time

    System.TimeSpan AllowedLocalDriftTimeFromServerTime;	// this is the amount of time that is allowed for local clock to drift from the server clock

    void Start()
    {
        Instance = this;
        briraTorServer = GetComponent<BriraTorServer>();

        if (AutoBeginServer)
        {
            BeginServer();
        }
    }

    /// <summary>
    /// Loads the saved clock state, then starts the ping and DLC loops and subscribes to login
    /// events.
    /// </summary>
    public void BeginServer()
    {
        //==============================
        //	a new start, setup info
        {
            string testString = SecurePlayerPrefs.GetString("LastKnownServerTime", string.Empty);

            // With nothing saved, the clock falls back to a fixed base date.
            if (testString.Length == 0)
            {
                LastKnownServerTime = new System.DateTime(2001, 1, 1);
            }
            else
            {
                // SaveState writes ToBinary, which for Local or Utc kinds sets flag bits, so the
                // value is read back with FromBinary. Any change to one side has to stay matched to
                // the other.
                LastKnownServerTime = System.DateTime.FromBinary(Int64.Parse(testString));			// start at zero time, if server does not give a date then allow plays by default start of game zero time
            }
        }
        //==============================
        //	setup local server time
        {
            string testString = SecurePlayerPrefs.GetString("LastLocalTimeGotServerTime", string.Empty);	// this is the local time when we last got server time

            if (testString.Length == 0)
            {
                LastLocalTimeGotServerTime = new System.DateTime(2001, 1, 1);
            }
            else
            {
                LastLocalTimeGotServerTime = System.DateTime.FromBinary(Int64.Parse(testString));		// this is the local time when we last got server time, its saved locally so when the game is restarted if does not need to get a server time
            }
        }
        //==============================
        //	used for resending of server time data when it is out of range
        LastRetryTime = new System.DateTime(2001, 1, 1);								// setup last retry time, start on default data so its always sent
        // One minute of allowed drift between the device clock and the realtime clock.
        AllowedLocalDriftTimeFromServerTime = new System.TimeSpan(0, 1, 0);			// this is the amount of time that the local time is allowed to drift away from the correctly gotten server time by, every time we re-connect to server its re-booted, resended

        RetryTime = new System.TimeSpan(0, 0, 10);									// it will retry sending server time if the new local time is differnt by previous server by a certain amount of time defined

        PingLastRetryTime = new System.DateTime(2001, 1, 1);								// setup last retry time, start on default data so its always sent
        PingRetryTime = new System.TimeSpan(0, 0, 10);

        blah = new MillisecondsToDateTimeConverter();

        StartCoroutine(HandlePingAttempts());

        StartCoroutine(HandleDLCChecks());
        AuthClientPlugin.Instance.OnLoginSuccess += OnAuthLoginSuccess;
        AuthClientPlugin.Instance.OnFinished += OnAuthFinished;
        lastTimePlayerStateSaved = DateTime.UtcNow;
        lastTimePlayerStateIdleSaved = DateTime.UtcNow;
        // The idle save fires at a random interval of 3000 to 4199 seconds, roughly 50 to 70
        // minutes.
        TimeSecondsToTryIdleSavePlayerState = UnityEngine.Random.Range(3000, 4200);
        ServerIsStarted = true;
    }
    
    void OnDestroy()
    {
        AuthClientPlugin.Instance.OnLoginSuccess -= OnAuthLoginSuccess;
        AuthClientPlugin.Instance.OnFinished -= OnAuthFinished;
    }

    public void ClearSaveData()
    {
        AuthClientPlugin.Instance.ClearSaveData();
    }

    void SaveState()
    {
        string aSave = LastKnownServerTime.ToBinary().ToString();
        SecurePlayerPrefs.SetString("LastKnownServerTime", aSave);

        aSave = LastLocalTimeGotServerTime.ToBinary().ToString();
        SecurePlayerPrefs.SetString("LastLocalTimeGotServerTime", aSave);
    }

    /// <summary>
    /// False when the wall clock has run more than a minute ahead of the time measured with
    /// realtimeSinceStartup, or has fallen behind it at all. The realtime clock can't be changed by
    /// setting the device clock.
    /// </summary>
    public bool IsTimeStateOk
    {
        get 
        {
            if (ServerEnabled)
            {
                // The cast truncates to whole seconds. The unity timestamp isn't saved, so after a
                // restart it starts at zero and the elapsed realtime is counted from launch.
                System.DateTime AmountOfTimeSinceWC19Time = LastLocalTimeGotServerTime + new System.TimeSpan(0, 0, ((int)(Time.realtimeSinceStartup - LastLocalTimeGotServerTimeUnityTime))); // this is the total amount of time by unity clock since the server time was last gotten
                System.TimeSpan AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate = Now - AmountOfTimeSinceWC19Time;

                if (AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate > AllowedLocalDriftTimeFromServerTime)
                {
                    return false;
                }
                if (AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate.Ticks < 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }
        }
    }

    DateTime Now
    {
        get
        {
            return GlobalTimer.WCNow;
        }
    }

    // current server time estimated by the local device, this is the server time that the game uses and should be used to determain plays maybe
    public System.DateTime CurentEstimatedServerTime
    {
        get 
        {
            if (ServerEnabled)
            {
                // Returns the last server time when the clock check fails, so changing the device
                // time can't push game time forward.
                if (IsTimeStateOk)
                {
                    System.TimeSpan AmountOfTimeSinceWC19TimeOriginallyGotFromServerDate = Now - LastLocalTimeGotServerTime; // this is the total amount of time since the server time was last gotten
                    System.DateTime AmountOfTimeSinceWC19Time = LastLocalTimeGotServerTime + new System.TimeSpan(0, 0, ((int)(Time.realtimeSinceStartup - LastLocalTimeGotServerTimeUnityTime))); // this is the total amount of time by unity clock since the server time was last gotten
                    System.TimeSpan AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate = Now - AmountOfTimeSinceWC19Time;

                    if (AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate > AllowedLocalDriftTimeFromServerTime ||
                        AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate < -AllowedLocalDriftTimeFromServerTime)
                    {// the local clock has drifted away past the allowed drift time, just return the last server time, until the next sync
                        // Drift is capped at one minute past the last server time. DebugTimeOffset
                        // is in minutes.
                        return LastKnownServerTime + AllowedLocalDriftTimeFromServerTime + new TimeSpan(0, GlobalTimer.DebugTimeOffset, 0); // debug time offset is for debugging off of the server clock, normally its zero
                    }

                    // the local clock and the server clock are in sync enough
                    return LastKnownServerTime + AmountOfTimeSinceWC19TimeOriginallyGotFromServerDate + new TimeSpan(0, GlobalTimer.DebugTimeOffset, 0); // debug time offset is for debugging off of the server clock, normally its zero
                }
                else
                {
                    return LastKnownServerTime + new TimeSpan(0, GlobalTimer.DebugTimeOffset, 0);
                }
            }
            else
            {
                return Now;
            }
        }
    }

    // updated the servewr time from the server
    public void UpdatedServerTime(System.DateTime time)
    {
        LastKnownServerTime = time;
        LastLocalTimeGotServerTime = Now;
        LastLocalTimeGotServerTimeUnityTime = Time.realtimeSinceStartup;

        SaveState();
    }

    //update server time from server
    //=================
    //	called to retry sending update server time if it does not match up
    System.DateTime LastRetryTime;				// the last time since a retry for getting the server time
    System.TimeSpan RetryTime;				// keep trying to reconnect after this much time if it does not match up

    System.DateTime PingLastRetryTime;				// the last time since a retry for getting the server time
    System.TimeSpan PingRetryTime;				// keep trying to reconnect after this much time if it does not match up
    bool Connected;
    bool CurrentlyConnecting;
    public bool AllowConnect;
    public UniqueIDRef PopupRef;
    public UniqueIDRef DLCUpdatePopupRef;
    void OnAuthLoginSuccess(AuthClientLoginData loginData)
    {
        Debug.Log("AAAAAAAAAAAAAAAAAAAA OnAuthLoginSuccess loginData.userChanged=" + loginData.userChanged);
        // The restore is deferred to OnAuthFinished, so it only runs once the whole login flow has
        // finished.
        if (loginData.userChanged && AllowPlayerRestore)
        {
            gotToDoTheStuffNow = true;
        }
    }
    void OnAuthFinished()
    {
        if (gotToDoTheStuffNow)
        {
            RestorePlayerState();
        
            gotToDoTheStuffNow = false;
        }
    }
    public void RestorePlayerState()
    {
        if(CoRestorePlayerState == null)
            CoRestorePlayerState = StartCoroutine(DoRestorePlayerState(true));
    }
    public class WaitForLoadPlayerState : CustomYieldInstruction
    {
        public string json;
        bool isDone;
        public bool Error; 
        WCGameServer instance;
        public WaitForLoadPlayerState(WCGameServer instance)
        {
            // Clears the static result slots before sending the load command, so stale data can't
            // end the wait early.
            CommandLoadPlayerState.LastSuccessRawPlayerState = null;
            CommandLoadPlayerState.LastSuccessRawPlayerStateError = false;
            instance.SendCmd(new CommandLoadPlayerState(), true);
        }
        public override bool keepWaiting
        {
            get
            {
                if (!isDone)
                {
                    // The wait also ends when the connection drops, and that counts as an error.
                    isDone = CommandLoadPlayerState.LastSuccessRawPlayerState != null || !WCGameServer.Instance.IsConnected || CommandLoadPlayerState.LastSuccessRawPlayerStateError;
                    Error = CommandLoadPlayerState.LastSuccessRawPlayerStateError || !WCGameServer.Instance.IsConnected;
                    if(Error)
                        Debug.Log("HHHHHHHHHHHHHHH CommandLoadPlayerState.LastSuccessRawPlayerStateError=" + CommandLoadPlayerState.LastSuccessRawPlayerStateError + " WCGameServer.Instance.IsConnected=" + WCGameServer.Instance.IsConnected);
                    if (isDone && !Error)
                    {
                        // The server copy is base64 of zlib-compressed ASCII JSON, the reverse of
                        // SavePlayerState(string).
                        byte[] compressedBytes = System.Convert.FromBase64String(CommandLoadPlayerState.LastSuccessRawPlayerState);
                        compressedBytes = Ionic.Zlib.ZlibStream.UncompressBuffer(compressedBytes);

                        json = System.Text.Encoding.ASCII.GetString(compressedBytes);
                    }
                }
                return !isDone; 
            }
        }
    }
    Coroutine CoRestorePlayerState;
    public bool AllowPlayerRestore;
    /// <summary>
    /// Drops the login and reconnects so the server state for the current auth user is loaded, then
    /// restores the inventory. AllowConnect stays false so the ping loop doesn't race this connect.
    /// </summary>
    public IEnumerator DoRestorePlayerState(bool rebootWhenDone)
    {
        AllowConnect = false;
        Disconnect();
        Auth.account = null;
        SecurePlayerPrefs.DeleteKey("playerLoginData");

        yield return new WaitForSeconds(1f);
        if (CurrentlyConnecting)
        {
            while (CurrentlyConnecting)
            {
                yield return new WaitForSeconds(.1f);
            }
        }
        yield return StartCoroutine(Connect());
        AllowConnect = true;
        yield return new WaitForSeconds(1f);
        WaitForLoadPlayerState r = Instance.LoadPlayerState();
        yield return r;
        if (!r.Error)
        {
            yield return StartCoroutine(PlayerInventory.Instance.RestoreInventory(r.json, !rebootWhenDone));
            CoRestorePlayerState = null;
            // Unsubscribing here keeps later user changes from triggering another restore.
            AuthClientPlugin.Instance.OnLoginSuccess -= OnAuthLoginSuccess; //added and then removed right away, so that the restore byup player transer doesnt really restore
            if (rebootWhenDone)
            {
                Auth.account = null;
                SecurePlayerPrefs.DeleteKey("playerLoginData");
                // Login data is cleared again before reloading the bootup scene, so the next
                // connect starts fresh.
                SceneManager.LoadScene("bootup");
            }
        }
        else
        {
            CoRestorePlayerState = null;
        }
    }

    IEnumerator Connect()
    {
        Connected = false;
        CurrentlyConnecting = true;
        if (briraTorServer.Logging)
        {
            Debug.Log("WC CONNECT START");
        }

        // Empty saved data leaves a default PlayerLoginData, which Connect can fill in. It is
        // saved on success.
        PlayerLoginData playerLoginData = new PlayerLoginData();
            
        string playerLoginDataStr = SecurePlayerPrefs.GetString("playerLoginData", string.Empty);
        if (playerLoginDataStr == null || playerLoginDataStr.Length == 0)
        {
        }
        else
        {
            playerLoginData = JsonConvert.DeserializeObject<PlayerLoginData>(playerLoginDataStr);
        }
        Debug.Log("QQQQQQ playerLoginDataStr length=" + (playerLoginDataStr == null ? 0 : playerLoginDataStr.Length));
        string clientVersion = "0";

        yield return StartCoroutine(briraTorServer.Connect(playerLoginData, clientVersion));

        if (!briraTorServer.ConnectionError)
        {
            Connected = true;
            SecurePlayerPrefs.SetString("playerLoginData", JsonConvert.SerializeObject(playerLoginData));
            playerLoginData = JsonConvert.DeserializeObject<PlayerLoginData>(playerLoginDataStr);
        }
        else
        {
            Connected = false;
        }
        CurrentlyConnecting = false;

        if (briraTorServer.Logging)
        {
            Debug.Log("WC CONNECT DONE error=" + briraTorServer.ConnectionError);
        }

    }

    public void Disconnect()
    {
        Connected = false;
        briraTorServer.Disconnect();
    }

    public bool IsConnected
    {
        get {
            return Connected && briraTorServer.commandQueue != null && !briraTorServer.ConnectionError;
        }
    }

    /// <summary>
    /// Runs every frame. When disconnected it reconnects at most every 10 seconds. When connected
    /// and the clocks disagree by more than a minute, it requests the server time at most every 10
    /// seconds. Negative gaps also count, so setting the clock back doesn't stall retries.
    /// </summary>
    IEnumerator HandlePingAttempts()
    {
        for (; ; )
        {
            if (AllowConnect)
            {
                if (!IsConnected)
                {
                    System.TimeSpan dif = Now - LastRetryTime;
                    if (dif > RetryTime || dif < -RetryTime)
                    {
                        if (!CurrentlyConnecting)
                        {
                            yield return StartCoroutine(Connect());
                        }
                        LastRetryTime = Now;
                    }
                }
                else if (Now - PingLastRetryTime > PingRetryTime || Now - PingLastRetryTime < -PingRetryTime)
                {
                    System.DateTime AmountOfTimeSinceWC19Time = LastLocalTimeGotServerTime + new System.TimeSpan(0, 0, ((int)(Time.realtimeSinceStartup - LastLocalTimeGotServerTimeUnityTime))); // this is the total amount of time by unity clock since the server time was last gotten
                    System.TimeSpan AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate = Now - AmountOfTimeSinceWC19Time;
                    if (AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate > AllowedLocalDriftTimeFromServerTime ||
                        AmountOfTimeThatLocalClockHasDriftedFromCalculatedServerTimeDate < -AllowedLocalDriftTimeFromServerTime)
                    {// the local clock has drifted away past the allowed drift time, retry until it is synced properly	
                        // Skipped while an immediate command is running, so the sync request
                        // doesn't overlap with one.
                        if (!briraTorServer.commandQueue.IsPerformingImmediateCommand)
                        {
                            Debug.Log("gameserver: sync server time");
                            briraTorServer.commandQueue.Execute(new CommandGetServerTime(), true);
                        }
                        PingLastRetryTime = Now;
                    }
                }
            }
            yield return null;
        }
    }

    public void SendCmd(RentaLia.Client.Commands.IClientAsyncCommand cmd, bool now=true)
    {
        if (briraTorServer.commandQueue != null)
        {
            briraTorServer.commandQueue.Execute(cmd, now);
        }
    }

    /// <summary>
    /// The now argument is ignored, since immediate commands always run through Execute(cmd).
    /// </summary>
    public void SendCmd<T>(RentaLia.Client.Commands.IClientImmediateCommand<T> cmd, bool now=true) where T : RentaLia.Server.Commands.Shared.ICommandResponse, new()
    {
        if (briraTorServer.commandQueue != null)
        {
            briraTorServer.commandQueue.Execute(cmd);
        }
    }

    public WaitForLoadPlayerState LoadPlayerState()
    {
        return new WaitForLoadPlayerState(this);
    }

    /// <summary>
    /// Skipped when offline or while an immediate command is busy, so that save is lost until the
    /// next attempt.
    /// </summary>
    public void SavePlayerState(string json)
    {
        if (IsConnected && !briraTorServer.commandQueue.IsPerformingImmediateCommand)
        {
            byte[] jsonBytes = System.Text.Encoding.ASCII.GetBytes(json);

            byte[] compressedBytes = Ionic.Zlib.ZlibStream.CompressBuffer(jsonBytes);

            SendCmd(new CommandSavePlayerState() { playerSaveState = Convert.ToBase64String(compressedBytes) });
        }
    }
    void Update()
    {
        if(ServerIsStarted)
        {
            if ((System.DateTime.UtcNow - lastTimePlayerStateIdleSaved).TotalSeconds >= TimeSecondsToTryIdleSavePlayerState)
            {
                lastTimePlayerStateIdleSaved = System.DateTime.UtcNow;
                SavePlayerState();
            }
        }
    }

    bool gotToDoTheStuffNow;
    bool ServerIsStarted;
	
	string lastJsonSaveState = string.Empty;
    /// <summary>
    /// Sends only when the serialized inventory differs from the last one sent.
    /// </summary>
    public void SavePlayerState()
    {
        if (IsConnected)
        {
            jsonStateStringBuilder.Remove(0, jsonStateStringBuilder.Length);
			
            PlayerInventory.Instance.SaveInventory(jsonStateStringBuilder);
            string sjson = jsonStateStringBuilder.ToString();
            // While an immediate command is busy the inner call would skip sending, so the state
            // is left unmarked and sent by the next attempt.
            if (sjson != lastJsonSaveState && !briraTorServer.commandQueue.IsPerformingImmediateCommand)
            {
                Debug.Log("SEND SERVER STATE NOW");
                SavePlayerState(sjson);
                // Marked as sent, so an unchanged state isn't sent again.
                lastJsonSaveState = sjson;
                lastTimePlayerStateSaved = DateTime.UtcNow;
                jsonStateStringBuilder.Remove(0, jsonStateStringBuilder.Length);
            }
        }
    }

    DateTime lastTimePlayerStateSaved;
    DateTime lastTimePlayerStateIdleSaved;
    int TimeSecondsToTryIdleSavePlayerState;
    /// <summary>
    /// Checks at most once a day, polled every 10 seconds, and only while the Menus scene is loaded
    /// and no popup blocks. The 24 hour timer restarts even when a popup blocked the check.
    /// </summary>
    IEnumerator HandleDLCChecks()
    {
        System.DateTime lastCheckTime = DateTime.UtcNow;
        for (; ; )
        {
            if((DateTime.UtcNow - lastCheckTime).TotalHours >= 24)
            {
                Scene scene = SceneManager.GetSceneByName("Menus");
                bool isInMenu = scene.IsValid() && scene.isLoaded;
                MenuManager menuMan = UnityEngine.Object.FindObjectOfType<MenuManager>();
                if (isInMenu && (bool)menuMan)
                {
                    if (menuMan.PopupOK())
                    {
                        yield return StartCoroutine(DLCChecker.DoCheckForDLC(this));
                        if (DLCChecker.LastResultHasUpdate())
                        {
                            menuMan.DLCUpdateShow();
                        }
                    }
                    lastCheckTime = DateTime.UtcNow;
                }
            }
            yield return new WaitForSecondsRealtime(10f);
        }
    }
    void OnApplicationQuit()
    {
        SavePlayerState();
    }
    /// <summary>
    /// Saves when the app goes to the background, since mobile apps may be killed without a quit
    /// event.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            SavePlayerState();
        }
    }

    MillisecondsToDateTimeConverter blah;
}
