/*
 * Wraps a native "authclient" library for Unity. Public methods forward calls to native functions.
 * The native side reports back by invoking this object's handler methods by name, passing one
 * string that they split on commas before raising C# events. Initialize must run once to give the
 * native code the GameObject's name and settings. Update drives the native library each frame, and
 * Awake keeps a single instance that persists across scenes.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

public class AuthClientLoginData
{
    public string userGameId;
    public string token;
    public string type;
    public string username;
    public bool isBindable;
    public bool userChanged;
    public bool isNewAccount;

    /// <summary>
    /// The parameter order (username before type) differs from the field order, so callers must
    /// pass the login type in the fourth slot, as OnLogin does.
    /// </summary>
    public AuthClientLoginData(string userGameId, string token, string username, string type, bool bindable,
        bool userChanged, bool isNewAccount)
    {
        this.userGameId = userGameId;
        this.token = token;
        this.username = username;
        this.type = type;
        this.isBindable = bindable;
        this.userChanged = userChanged;
        this.isNewAccount = isNewAccount;
    }
}

/// <summary>
/// Serializable so JsonUtility writes each entry as a name/value pair inside UserGameData.gameData.
/// </summary>
[Serializable]
public struct GameData
{
    public string name;
    public string value;

    public GameData(string name, string value)
    {
        this.name = name;
        this.value = value;
    }
}

[Serializable]
public class UserGameData
{
    public string userGameId;
    public List<GameData> gameData;
}

//class to match json structure
[Serializable]
public class UserGameDataList
{
    /// <summary>
    /// JsonUtility cannot serialize a bare list at the top level, so the list is wrapped and
    /// appears under the JSON key "users".
    /// </summary>
    public List<UserGameData> users;
}

public class AuthClientPlugin : MonoBehaviour
{
    public delegate void OnLoginSuccessDelegate(AuthClientLoginData loginData);
    public delegate void OnLoginCancelledDelegate();
    public delegate void OnBindSuccessDelegate(string userGameId, string username, string loginType);
    public delegate void OnBindCancelledDelegate();
    public delegate void OnLoginErrorDelegate(int errorCode, string errorMessage);
    public delegate void OnNativeUserLogoutDelegate(string username, string loginType);
    public delegate void OnFinishedDelegate();
    public event OnLoginSuccessDelegate OnLoginSuccess;
    public event OnLoginCancelledDelegate OnLoginCancelled;
    public event OnBindSuccessDelegate OnBindSuccess;
    public event OnBindCancelledDelegate OnBindCancelled;
    public event OnLoginErrorDelegate OnLoginError;
    public event OnNativeUserLogoutDelegate OnNativeUserLogout;
    public event OnFinishedDelegate OnFinished;
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static AuthClientPlugin Instance;
    /// <summary>
    /// Static, so Initialize runs at most once per process even if another instance calls it;
    /// nothing resets it.
    /// </summary>
    private static bool initialized;

    /// <summary>
    /// Named values for the integer codes; OnError passes the raw int to listeners, who can cast it
    /// to this enum.
    /// </summary>
    public enum AuthClientError
    {
        AC_ERROR_LOADING = 1,
        AC_ERROR_CONTACTING_AUTH = 2,
        AC_ERROR_NO_GAME_CONFIG = 3,
        AC_ERROR_OFFLINE = 4,
        AC_ERROR_SILENT_LOGIN_FAILED = 5
    }

    /// <summary>
    /// The first argument receives Initialize's oldAuth2SaveData, so the order here differs from
    /// Initialize's parameter order.
    /// </summary>
    [DllImport("authclient")]
    private static extern void authclient_Init(string accountData, string url, string authUrl, string gameId,
        string gameObjectName);

    [DllImport("authclient")]
    private static extern bool authclient_Login();
    [DllImport("authclient")]
    private static extern bool authclient_SilentLogin();
    [DllImport("authclient")]
    private static extern bool authclient_Show();
    [DllImport("authclient")]
	private static extern bool authclient_Bind();
    [DllImport("authclient")]
	private static extern bool authclient_GetSupport();
	[DllImport("authclient")]
	private static extern bool authclient_Logout();
    [DllImport("authclient")]
    private static extern void authclient_Update();
    [DllImport("authclient")]
    private static extern void authclient_SetUserGameDatas(string userGameDataJson);
    [DllImport("authclient")]
    private static extern void authclient_ClearSaveData();
    [DllImport("authclient")]
    private static extern void authclient_ClearCSRFiles();
    [DllImport("authclient")]
    private static extern void authclient_AddCSRFile(string path, string contents);
    [DllImport("authclient")]
    private static extern void authclient_SetSubPlatform(string subPlatform);

    /// <summary>
    /// DestroyImmediate removes a duplicate, such as one in a reloaded scene, at once, so only the
    /// first instance handles native callbacks.
    /// </summary>
    void Awake()
    {
        // make instance -- if there's already an instance, just destroy the new one
        if (Instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(transform.gameObject);
            Instance = this;
        }
    }

    private void Update()
    {
        // Runs every frame while this component is enabled, so native processing is driven from
        // Unity's main loop.
        authclient_Update();
    }

    public void Initialize(string authClientUrl, string auth2Url, string gameId, string oldAuth2SaveData = "")
    {
        if (initialized) return;
        initialized = true;
        Debug.Log("name: " + name);
        // The GameObject's name tells native code where to send callbacks, so the handler methods
        // below must keep their names.
        authclient_Init(oldAuth2SaveData, authClientUrl, auth2Url, gameId, name);
    }

    public bool Login()
    {
        return authclient_Login();
    }

    public bool SilentLogin()
    {
        return authclient_SilentLogin();
    }

    public bool ShowOverlay()
    {
        return authclient_Show();
    }

    // user wants to bind
    public bool Bind()
    {
        return authclient_Bind();
    }

    public bool GetSupport()
    {
        return authclient_GetSupport();
    }

    public void SetUserGameDatas(List<UserGameData> userGameDatas)
    {
        UserGameDataList dataList = new UserGameDataList();
        dataList.users = userGameDatas;

        // For one user the output looks like
        // {"users":[{"userGameId":"42","gameData":[{"name":"level","value":"3"}]}]}.
        string data = JsonUtility.ToJson(dataList);
        Debug.Log("userGameData json " + data);

        authclient_SetUserGameDatas(data);
    }

    public void SetUserGameData(UserGameData data)
    {
        // Wraps the single entry in a one-item list so it follows the same JSON path as
        // SetUserGameDatas.
        List<UserGameData> dataList = new List<UserGameData>();
        dataList.Add(data);
        SetUserGameDatas(dataList);
    }

    public bool Logout()
    {
        return authclient_Logout();
    }

    public void ClearSaveData()
    {
        authclient_ClearSaveData();
    }

    // called from unity plugin -- login success
    void OnLogin(string param)
    {
        // Expects seven comma-separated fields in this order, e.g.
        // "tok,42,ann,guest,true,false,true" gives token "tok", userGameId "42", isNewAccount
        // true. Fewer fields throw IndexOutOfRangeException, a value that is not "true" or "false"
        // (any case) throws FormatException, and a comma inside a value shifts every later field.
        string[] split = param.Split(',');
        string token = split[0];
        string userGameId = split[1];
        string username = split[2];
        string loginType = split[3];
        bool isBindable = bool.Parse(split[4]);
        bool userChanged = bool.Parse(split[5]);
        bool isNewAccount = bool.Parse(split[6]);

        Debug.Log("AuthClientPlugin OnLogin: userGameId " + userGameId);
        Debug.Log("AuthClientPlugin OnLogin: isBindable " + isBindable);
        // The null check skips the event when nothing is subscribed; the same pattern guards every
        // handler below.
        if (OnLoginSuccess != null)
            OnLoginSuccess(new AuthClientLoginData(userGameId, token,
                username, loginType, isBindable, userChanged, isNewAccount));
    }

    // called from unity plugin -- login cancelled
    void OnLoginCancel(string param)
    {
        Debug.Log("AuthClientPlugin OnLoginCancel");
        if (OnLoginCancelled != null)
            OnLoginCancelled();
    }

    // called from unity plugin -- bind success
    void OnBind(string param)
    {
        // Expects three fields: userGameId, username and loginType. Fewer fields throw
        // IndexOutOfRangeException.
        string[] split = param.Split(',');
        string userGameId = split[0];
        string username = split[1];
        string loginType = split[2];
        Debug.Log("AuthClientPlugin OnBind: username " + username + " userGameId " + userGameId);
        if (OnBindSuccess != null)
            OnBindSuccess(userGameId, username, loginType);
    }

    // called from unity plugin -- bind cancelled
    void OnBindCancel(string param)
    {
        Debug.Log("AuthClientPlugin OnBindCancel");
        if (OnBindCancelled != null)
            OnBindCancelled();
    }

    // called from unity plugin when there's an error
    void OnError(string param)
    {
        // The code comes first and must parse as an int, or Int32.Parse throws. The message is
        // the whole rest, commas included.
        string[] split = param.Split(new char[] { ',' }, 2);
        int errorCode = Int32.Parse(split[0]);
        string errorMessage = split[1];
        if (OnLoginError != null)
            OnLoginError(errorCode, errorMessage);
    }

    // called from unity plugin when the user logs out natively
    void OnNativeLogout(string param)
    {
        // Expects two fields: username, then loginType. Extra fields are ignored.
        string[] split = param.Split(',');
        string username = split[0];
        string loginType = split[1];
        if (OnNativeUserLogout != null)
            OnNativeUserLogout(username, loginType);
    }

    // called from unity plugin when the overlay is closed
    void OnOverlayFinished(string param)
    {
        Debug.Log("AuthClientPlugin OnOverlayFinished");
        if (OnFinished != null)
            OnFinished();
    }

    public void ClearCSRFiles()
    {
        // Passed straight to native code. The CSR calls keep no state on the C# side.
        authclient_ClearCSRFiles();
    }

    public void AddCSRFile(string path, string contents)
    {
        authclient_AddCSRFile(path, contents);
    }

    public static string EmbeddedWebsiteURLForPath(string path)
    {
        // for Android
        return "file:///android_asset/" + path;
    }
}
