using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Subscribes to AuthClientPlugin events. It keeps the latest outcome in message and records
/// whether the last login can still be bound.
/// </summary>
class AuthClientManager : MonoBehaviour {

    /*
     *
     * Important User-Facing Notice: 
     * To comply with Google Play Developer Policies, please be sure that the AuthClient 
     * Login screen is prominently displayed by your game when prompting the user to log in.
     *
     */

    const string authClientClientId = "YOUR_CLIENT_ID";
    const string authClientSecret = "YOUR_CLIENT_SECRET";
	
    string message = string.Empty;
	bool lastLoginIsBindable;
	public static bool visible = false;

	void Start () {

		// Handlers are attached before Initialize so no event raised during start-up is missed.
		AuthClientPlugin.Instance.OnLoginSuccess += OnLoginSuccess;
		AuthClientPlugin.Instance.OnLoginCancelled += OnLoginCancelled;
		AuthClientPlugin.Instance.OnBindSuccess += OnBindSuccess;
		AuthClientPlugin.Instance.OnBindCancelled += OnBindCancelled;
		AuthClientPlugin.Instance.OnLoginError += OnLoginError;
		AuthClientPlugin.Instance.OnNativeUserLogout += OnNativeLogout;

		// The login page is served from files embedded with the app at this relative path.
		string websiteURL = AuthClientPlugin.EmbeddedWebsiteURLForPath("AuthClient/index.html");
		string webAPIURL = "https://auth.example/auth/api/";
		AuthClientPlugin.Instance.Initialize(websiteURL, webAPIURL, authClientClientId, authClientSecret);
	}

	// Responders for AuthClient login and status events
	
	private void OnLoginSuccess(AuthClientLoginData loginData)
	{
		Debug.Log("Test Game OnLoginSuccess: userGameId " + loginData.userGameId + " loginType " + loginData.type);
		message = "OnLoginSuccess:  userGameId: " + loginData.userGameId + " token: " + loginData.token;
		Debug.Log("isBindable " + loginData.isBindable);
		lastLoginIsBindable = loginData.isBindable;
	}

	private void OnLoginCancelled()
	{
		Debug.Log("Test Game OnLoginCancelled");
		message = "OnLoginCancelled";
	}

	private void OnBindSuccess(string userGameId, string username, string loginType)
	{
		Debug.Log("Test Game OnBindSuccess: userGameId " + userGameId + " username " + username + " loginType " + loginType);		
		message = "OnBindSuccess:  userGameId: " + userGameId + " username " + username + " loginType " + loginType;
		// Once bound, the account is no longer bindable.
		lastLoginIsBindable = false;
	}	
	
	private void OnBindCancelled()
	{
		Debug.Log("Test Game OnBindCancelled");
		message = "OnBindCancelled";
	}

    // AuthClientPlugin.LOGIN_ERROR_INVALID_ARGUMENT
    // AuthClientPlugin.LOGIN_ERROR_LOAD_FAILED     
    // AuthClientPlugin.LOGIN_ERROR_SERVICE_ERROR (AuthClient Service returned an error)
    // AuthClientPlugin.LOGIN_ERROR_CHAT_KEY_ERROR        

    private void OnLoginError(int errorCode, string errorMessage)
	{
		Debug.Log("Test Game OnLoginError: errorCode " + errorCode + " errorMessage " + errorMessage);
		message = "OnLoginError: errorCode: " + errorCode + " errorMessage: " + errorMessage;	
	}	
	
    //If the user logs out in the native code, this notifies the game
    private void OnNativeLogout(string username, string loginType)
    {
        Debug.Log("Test Game OnNativeLogout: username " + username + " loginType " + loginType);
        message = "OnNativeLogout: username: " + username + " loginType: " + loginType;
    }

    void OnGUI()
    {
    }
}
