/*
 * Connects the Unity client to a game server chosen from a list of configured endpoints, signs the
 * player in, loads or creates the player's server record, and starts a command queue that syncs
 * with that server. Connect runs as a coroutine. It fills serverOptions, then chains
 * LoadAuthAccount into LoadGameAccount. LoadAuthAccount reuses a stored account or waits on a
 * silent plugin login, and LoadGameAccount fetches or creates the player record and hands it to
 * parseServerConfig. That record supplies the playerID, cohort and request number that
 * setupContextAndCommandQueue gives the GameServer before it builds the queue. A failure at any
 * stage only raises ConnectionError, which Connect and Disconnect reset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using RSG;

using Newtonsoft.Json;
using RentaLia.Client;
using RentaLia.Client.Auth2;
using RentaLia.Client.Commands;
using RentaLia.Server.JsonUtilities;

/// <summary>
/// Player record returned by the server as JSON. playerID builds the queue's endpoint paths, and
/// cohortID and requestNumber are handed to the GameServer before any command runs.
/// </summary>
[Serializable]
public class PlayerData
{
    public string playerID = null;
    public UInt64 cohortID = 0;
    public UInt64 requestNumber = 0;
}

/// <summary>
/// Bundles what a caller passes to Connect. If authAccount is null, LoadAuthAccount logs in through
/// the plugin and stores the resulting account back here.
/// </summary>
public class PlayerLoginData
{
    public PlayerData playerData = null;
    public Auth2Account authAccount = null;
}

public class BriraTorServer : MonoBehaviour
{
    public bool Logging = false;
    
    string clientVersion;
    string ClientVersion { get { return clientVersion; } }
    
    public enum ServerType
    {
        Local,
        Testing,
        Production
    }
    
    [Serializable]
    public struct ServerConnectionInfo
    {
        public ServerType serverType;
        public string serverURL;
        public string authURL;
    }
    /// <summary>
    /// Connect picks the first entry whose serverType equals CurrentServerType. With no match the
    /// game server is disabled and a blank local PlayerData is used.
    /// </summary>
    public List<ServerConnectionInfo> ServerInfos = new List<ServerConnectionInfo>();

    // Accessible Properties:
    public GameContext context { get; private set; }
    public GameServer gameServer { get; private set; }
    public CommandQueue commandQueue { get; private set; }

    /// <summary>
    /// Connect overwrites this with Production on every call, so a value set beforehand does not
    /// select the endpoint.
    /// </summary>
    public ServerType CurrentServerType = ServerType.Local;

    ServerOptions serverOptions;
    
    Coroutine commandQueueCo = null;

    /// <summary>
    /// Set by a failed Connect, a failed account load or either command-queue error callback.
    /// Connect and Disconnect clear it.
    /// </summary>
    public bool ConnectionError = false;

    PlayerLoginData currentPlayerLoginData = null;

    // Use this for initialization
    void Start()
    {
    }

    public static float HACKTIMER = 0;
    static Action aaa = null;
    /// <summary>
    /// Holds a single pending callback, so a new call replaces both the action and the countdown of
    /// any earlier one. Because the fields are static, every active instance's Update counts them
    /// down.
    /// </summary>
    public static void PromiserTimer(float time, Action a)
    {
        aaa = a;
        HACKTIMER = time;
    }
    void Update()
    {
        // Counts down by frame time and fires once when the value crosses zero. For a time of 0.5
        // and frames of 0.2 s, the value goes 0.3, 0.1, -0.1 and the action runs on the third
        // frame. Afterwards the value stays non-positive, so the action is not called again.
        if(HACKTIMER > 0)
        {
            HACKTIMER -= Time.deltaTime;
            if(HACKTIMER <= 0)
                aaa();
        }
    }
    
    /// <summary>
    /// Must run after currentPlayerLoginData.playerData is filled and gameServer is built, since it
    /// reads both.
    /// </summary>
    void setupContextAndCommandQueue()
    {
        if (Logging)
        {
            Debug.Log("starting gameServer command system");
        }

        // Tell the server where we are in our command history
        gameServer.requestNumber = currentPlayerLoginData.playerData.requestNumber;
        // Both values come from the record parsed in parseServerConfig, or are zero on the offline
        // path.
        gameServer.SetCohortID(currentPlayerLoginData.playerData.cohortID);

        // Initialize contextual information for command execution
        context = new GameContext();

        // Create a CommandQueue for handling asynchronous commands with the server.
        commandQueue = new CommandQueue(gameServer, new CommandRequestPolicy
        {
            TimeBetweenRequests = TimeSpan.FromMinutes(1.0),
            MaximumFailuresBeforeCatastrophicError = 1,
            RepeatedNetworkErrorCallback = NetworkIssueFixer,
            ProcessingErrorCallback = RecoverFromCommandFailure
        }, String.Format("/{0}/process", currentPlayerLoginData.playerData.playerID), 
           String.Format("/{0}/processImmediate", currentPlayerLoginData.playerData.playerID), 
           context);

        // The queue above sends to /{playerID}/process and /{playerID}/processImmediate at most
        // once a minute, with MaximumFailuresBeforeCatastrophicError of 1, and its two error
        // callbacks here only set ConnectionError. It is built even when the game server is
        // disabled, but it is only started when enabled. Any earlier processing coroutine is
        // stopped first, so two loops never run side by side.
        if (serverOptions.EnableGameServer)
        {
            if (commandQueueCo != null)
            {
                StopCoroutine(commandQueueCo);
            }

            commandQueueCo = StartCoroutine(commandQueue.StartProcessing());
        }
    }
    
    /// <summary>
    /// Streaming assets folder with a trailing slash, so a relative bundle name can be appended
    /// directly.
    /// </summary>
    string StreamingAssetsBundlesRootPath
    {
        get
        {
            string path = Application.streamingAssetsPath;
            path += "/";
            return path;
        }
    }
    
    /// <summary>
    /// Drops all per-session state but leaves the static Auth.account as is. Connect must run again
    /// before context or commandQueue are used.
    /// </summary>
    public void Disconnect()
    {
        context = null;
        gameServer = null;
        commandQueue = null;

        if (commandQueueCo != null)
        {
            StopCoroutine(commandQueueCo);
            commandQueueCo = null;
        }

        ConnectionError = false;
        currentPlayerLoginData = null;
    }

    /// <summary>
    /// Yields one frame at a time until the auth and account promise chain settles, so callers can
    /// yield on it and then check ConnectionError. playerLoginData is kept and updated in place
    /// with any account obtained during login.
    /// </summary>
    public IEnumerator Connect(PlayerLoginData playerLoginData, String version)
    {
        currentPlayerLoginData = playerLoginData;               
        clientVersion = version;
        ConnectionError = false;
        serverOptions = ScriptableObject.CreateInstance<ServerOptions>();
        CurrentServerType = ServerType.Production;

        bool found = false;
        foreach (var info in ServerInfos)
        {
            if (info.serverType == CurrentServerType)
            {
                found = true;
                serverOptions.EnableGameServer = true;
                serverOptions.GameServerURL = info.serverURL;
                serverOptions.AuthServerURL = info.authURL;
                break;
            }
        }

        // Without a matching entry the URLs stay null and LoadGameAccount takes its offline
        // branch.
        if (!found)
        {
            serverOptions.EnableGameServer = false;
        }

        if(Logging)
        {
            Debug.Log("Connecting to GameServer url=" + serverOptions.GameServerURL + " auth=" + serverOptions.AuthServerURL);
        }
        

        // Force auth server to use the selected auth server
        Auth.URL = serverOptions.AuthServerURL;

        // Set on failure by the Catch handler and on completion by Done. The loop below polls it
        // each frame.
        bool isDone = false;

        // Error Flag
        bool error = false;
        Exception errorException = null;
        Debug.Log("QQQQQQQQ BRIRATORSERVER Connect BLAH");

        LoadAuthAccount().Then((account) => LoadGameAccount(account)).Catch(exception =>
        {
            errorException = exception;
            error = true;
            isDone = true;
        })
                         .Done(() => isDone = true);

        while (!isDone)
        {
            yield return null;
        }
        
        // The exception is only logged when Logging is on, and the caller sees just
        // ConnectionError.
        if (error)
        {
            if (errorException != null && Logging)
            {
                Debug.Log(errorException.Message + "\n\n" + errorException.StackTrace);
            }
            ConnectionError = true;
        }

        if(Logging)
        {
            Debug.Log("Connected to GameServer DONE!");
        }
    }

    /// <summary>
    /// Resolves at once with the account from the login data when one is present. Otherwise it
    /// attaches handlers to the auth plugin, starts a silent login, and resolves or rejects once
    /// the plugin reports it has finished.
    /// </summary>
    IPromise<Auth2Account> LoadAuthAccount()
    {
        Auth.account = currentPlayerLoginData.authAccount;
        
        Debug.Log("QQQQQQQQQQQQ LoadAuthAccount Auth.account =" + (Auth.account != null));
        
        if (Auth.account == null)
        { 
            Debug.Log("QQQQQQQQQQQQ LoadAuthAccount 1");
            Promise<Auth2Account> promise = new Promise<Auth2Account>();
            
            string errorMsg = null;
            
            // Success only records the account, stored with an empty password. The promise is
            // settled in finishFunc, which treats any recorded error or cancel message as failure.
            AuthClientPlugin.OnLoginSuccessDelegate successFunc = (AuthClientLoginData loginData) =>
            {
                Debug.Log("TTTTTTTTTTTTTTTTTTTTTT LoadAuthAccount successFunc");
                
                var authAccount = new Auth2Account(loginData.userGameId, loginData.username, string.Empty);
                
                Auth.account = authAccount;
                
                currentPlayerLoginData.authAccount = Auth.account;
            };
            
            AuthClientPlugin.OnLoginErrorDelegate failFunc = (int errorCode, string errorMessage) =>
            {
                Debug.Log("QQQQQQQQQQQQ LoadAuthAccount error: ");
                
                errorMsg = errorMessage;
            };
            
            AuthClientPlugin.OnLoginCancelledDelegate cancelFunc = () =>
            {
                Debug.Log("QQQQQQQQQQQQ LoadAuthAccount cancel");
                
                errorMsg = "user cancelled";
            };
            
            // A null errorMsg counts as success, so if OnFinished fires without a success event
            // the promise resolves with Auth.account, which is still null.
            AuthClientPlugin.OnFinishedDelegate finishFunc = () =>
            {
                Debug.Log("QQQQQQQQQQQQ finish");
                
                if (errorMsg == null)
                {
                    promise.Resolve(Auth.account);
                }
                else
                {
                    promise.Reject(new Exception(errorMsg));
                }
            };
            
            // Handlers are attached before SilentLogin so that no event raised from that call is
            // missed.
            AuthClientPlugin.Instance.OnLoginSuccess   += successFunc;
            AuthClientPlugin.Instance.OnLoginError     += failFunc;
            AuthClientPlugin.Instance.OnLoginCancelled += cancelFunc;
            AuthClientPlugin.Instance.OnFinished       += finishFunc;
            
            Debug.Log("QQQQQQQQQQQQ LoadAuthAccount 2");
            
            AuthClientPlugin.Instance.SilentLogin();
            
            // Both branches detach all four handlers, so a later LoadAuthAccount call does not
            // also fire these closures. The Catch rethrows so Connect still sees the failure.
            return promise.Then((Auth2Account a) =>
            {
                Debug.Log("QQQQQQQQQQQQ LoadAuthAccount 3a");
                
                AuthClientPlugin.Instance.OnLoginSuccess   -= successFunc;
                AuthClientPlugin.Instance.OnLoginError     -= failFunc;
                AuthClientPlugin.Instance.OnLoginCancelled -= cancelFunc;
                AuthClientPlugin.Instance.OnFinished       -= finishFunc;
                
                return a;
            }).Catch(e =>
            {
                Debug.Log("QQQQQQQQQQQQ LoadAuthAccount 3b");
                
                AuthClientPlugin.Instance.OnLoginSuccess   -= successFunc;
                AuthClientPlugin.Instance.OnLoginError     -= failFunc;
                AuthClientPlugin.Instance.OnLoginCancelled -= cancelFunc;
                AuthClientPlugin.Instance.OnFinished       -= finishFunc;
                throw e;
            });
        }
        
        Debug.Log("QQQQQQQQQQQQ LoadAuthAccount 888");

        if (Logging)
        {
            Debug.Log("auth: using existing auth account " + Auth.account);
        }
        return Promise<Auth2Account>.Resolved(Auth.account);
    }
    
    /// <summary>
    /// Always builds a new GameServer. With the server enabled it asks for the account id, then
    /// loads the player on a 200 or creates one keyed by device type on a 404, and parses the
    /// record either way. Any other status throws. With the server disabled it uses a blank
    /// PlayerData and sets up the queue locally.
    /// </summary>
    IPromise LoadGameAccount(Auth2Account account)
    {
        // NOTE: game server creation is outside catch because we can't actually error from it here.
        gameServer = new GameServer(serverOptions.GameServerURL, ClientVersion);

        if (serverOptions.EnableGameServer)
        {
            return gameServer.GetWithAuthRetry("/accountID")
                .Then(response =>
                      {
                                if (Logging)
                                {
                                    Debug.Log("creating new player account from server responseCode: " + response.responseCode);
                                }
                                
                                if(response.responseCode == 200)
                                {
                                    if (Logging)
                                    {
                                        Debug.Log("loading player account from server");
                                    }
                                    return gameServer.GetWithAuthRetry(String.Format("/player/{0}", response.stringValue)).Then(parseServerConfig);
                                }
                                else if(response.responseCode == 404)
                                {
                                    if (Logging)
                                    {
                                        Debug.Log("creating new player account from server responseCode: " + response.responseCode);
                                    }
                                    return gameServer.PostWithAuthRetry(String.Format("/player/create/{0}", Device.getDeviceType()), string.Empty)
                                                     .Then(parseServerConfig).Then(() =>
                                                {
                                                    
                                                });
                                }

                                throw new Exception("some other error");
                             }).Catch(e =>
            {
                if (Logging)
                {
                    Debug.LogWarning(e);
                }

                // Load failures are logged only when Logging is on and are reported through
                // ConnectionError.
                ConnectionError = true;
                Promise.Rejected(e);
            });
        }
        else
        {
            // A blank record has a null playerID and zero cohort and request number, so the queue
            // paths become "//process" and "//processImmediate".
            currentPlayerLoginData.playerData = new PlayerData();
            setupContextAndCommandQueue();
            return Promise.Resolved();
        }
    }
    
    /// <summary>
    /// Used for both loaded and newly created players. If the JSON yields null the promise still
    /// resolves, so Connect reports success while context and commandQueue stay unset.
    /// </summary>
    IPromise parseServerConfig(UnityWebResponse response)
    {
        currentPlayerLoginData.playerData = JsonConvert.DeserializeObject<PlayerData>(response.stringValue);
        
        if(currentPlayerLoginData.playerData == null)
        {
            if (Logging)
            {
                Debug.Log("problem creating playerData from server response error=" + response.errorMessage + " code=" + response.responseCode + " val=" + response.stringValue);
            }

            return Promise.Resolved();
        }

        setupContextAndCommandQueue();
        
        return Promise.Resolved();
    }
    /// <summary>
    /// Wired as the queue's ProcessingErrorCallback. It only flags ConnectionError, which callers
    /// must poll.
    /// </summary>
    private void RecoverFromCommandFailure()
    {
        if (Logging)
        {
            Debug.Log("error: RecoverFromCommandFailure");
        }
        ConnectionError = true;
    }
    
    /// <summary>
    /// Wired as the queue's RepeatedNetworkErrorCallback, with the same effect of only raising
    /// ConnectionError.
    /// </summary>
    private void NetworkIssueFixer()
    {
        if (Logging)
        {
            Debug.Log("error: NetworkIssueFixer");
        }
        ConnectionError = true;
    }
}
