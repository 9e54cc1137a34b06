/*
 * Wraps the Facebook SDK to initialise it, log the player in, load their profile and share a
 * high-score link. PostHighScore queues Login to run after initialisation and the share to run
 * after login, then calls Initialize. From there control runs Initialize, OnInitComplete, Login,
 * OnLoginComplete, GetUser, OnGetUser, the queued share and finally OnPostFeed. Whichever path is
 * taken, each queued action runs once and is then cleared. Awake publishes the component through
 * the static Instance.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using I2.Loc;
using Facebook.Unity;
using System.Collections.Generic;

public class FacebookManager : MonoBehaviour
{
    public const int PICTURE_SIZE = 128;

    public class FBFriend
    {
        /// <summary>
        /// The casts throw if "name" or "id" is missing or not a string. Picture starts as a blank
        /// texture that WaitGetPicture fills in later.
        /// </summary>
        public FBFriend( Dictionary<string, object> data )
        {
            Name = (string)data["name"];
            ID = (string)data["id"];

            Picture = new Texture2D( PICTURE_SIZE, PICTURE_SIZE );
        }

        public string Name { get; protected set; }
        public string ID { get; protected set; }
        public Texture2D Picture { get; protected set; }
    }

    public class FBUser : FBFriend
    {
        public FBUser( Dictionary<string, object> data ) : base( data )
        {
            FirstName = (string)data["first_name"];
        }

        public string FirstName { get; protected set; }
    }

    /// <summary>
    /// Stays null until OnGetUser succeeds. Login reads it to choose between fetching the profile
    /// and running postLogin straight away.
    /// </summary>
    FBUser fbUser = null;

    /// <summary>
    /// One-shot continuations: each is invoked at most once and then set back to null.
    /// </summary>
    UnityAction postInitialize = null;
    UnityAction postLogin = null;

    [LocalizedTerm]
    public string shareURLTerm;
    [LocalizedTerm]
    public string shareTitleTerm;
    [LocalizedTerm]
    public string shareDescriptionTerm;

    public static FacebookManager Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        if ( !FB.IsInitialized )
        {
            Debug.Log( "FACEBOOK INITIALIZE" );
            FB.Init( OnInitComplete, OnHideUnity );
        }
        else
        {
            // When the SDK is already initialised, OnInitComplete will not fire again, so the
            // pending action has to be run here.
            if ( postInitialize != null )
            {
                postInitialize();
                postInitialize = null;
            }
        }
    }

    void OnInitComplete()
    {
        Debug.Log( "FACEBOOK INITIALIZED" );

        if ( postInitialize != null )
        {
            postInitialize();
            postInitialize = null;
        }
    }

    void OnHideUnity( bool isGameShown )
    {
    }

    public void dosomething()
    {
        if ( FB.IsInitialized && !FB.IsLoggedIn )
        {
        }
    }

    public void Login()
    {
        if ( !FB.IsLoggedIn )
        {
            Debug.Log( "FACEBOOK LOGIN" );
            FB.LogInWithReadPermissions( new List<string>() { "public_profile", "email", "user_friends" }, OnLoginComplete );
        }
        else
        {
            // Already logged in but without a loaded profile, so the profile is fetched first and
            // OnGetUser runs postLogin once it arrives.
            if ( fbUser == null )
            {
                GetUser();
            }
            else
            {
                if ( postLogin != null )
                {
                    postLogin();
                    postLogin = null;
                }
            }
        }
    }

    public void OnLoginComplete( ILoginResult result )
    {
        Debug.Log( "FACEBOOK LOGGED IN: " + CheckResult( result ) );

        // The profile is requested whatever the login outcome was, but postLogin only runs if that
        // request itself succeeds.
        GetUser();
    }

    /// <summary>
    /// Returns true only for a non-null result that was not cancelled and carries no error text.
    /// </summary>
    bool CheckResult( IResult result )
    {
        if ( result == null )
        {
            Debug.Log( "FACEBOOK NO RESULT" );
        }
        else if ( result.Cancelled )
        {
            Debug.Log( "FACEBOOK CANCELLED" );
        }
        else if ( !string.IsNullOrEmpty( result.Error ) )
        {
            Debug.Log( "FACEBOOK ERROR: " + result.Error );
        }
        else
        {
            return true;
        }

        return false;
    }

    public void LoginToPublish()
    {
    }

    public void Logout()
    {
        FB.LogOut();
    }

    void GetUser()
    {
        FB.API( "/me?fields=first_name,name,picture", HttpMethod.GET, OnGetUser );
    }

    void OnGetUser( IGraphResult result )
    {
        Debug.Log( "FACEBOOK GOT USER: " + CheckResult( result ) );

        if ( CheckResult( result ) )
        {
            var dic = (Dictionary<string, object>)result.ResultDictionary;

            fbUser = new FBUser( dic );

            if ( postLogin != null )
            {
                postLogin();
                postLogin = null;
            }
        }
    }

    IEnumerator WaitGetPicture( FBFriend fbFriend, UnityAction<Texture2D> callback )
    {
        // Asks the public Graph picture endpoint for a square image of PICTURE_SIZE pixels.
        WWW www = new WWW( "https://graph.facebook.com/" + fbFriend.ID + "/picture?width=" + PICTURE_SIZE + "&height=" + PICTURE_SIZE );

        yield return www;

        // If the download fails, the callback is never invoked and Picture stays blank.
        if ( string.IsNullOrEmpty( www.error ) )
        {
            www.LoadImageIntoTexture( fbFriend.Picture );

            if ( callback != null )
            {
                callback( fbFriend.Picture );
            }
        }
    }

    public void request()
    {
        WWWForm form = new WWWForm();
    }

    public void PostHighScore( int chapter, int level, int highscore,int stars)
    {
        Debug.Log( "POST HIGH SCORE: " + chapter + " " + level + " " + highscore );

        // Assigned rather than combined, so a share left queued by a failed or cancelled login is
        // replaced and not sent twice.
        postInitialize = Login;
        postLogin = () =>
        {
            var form = new Dictionary<string, string>();
            form["contentTitle"] = LocalizationManager.GetTermTranslation( shareTitleTerm );
            // Fills the placeholders with chapter, level, highscore and stars. "N0" adds group
            // separators, so 12345 becomes "12,345" under an English culture.
            form["contentDescription"] = LocalizationManager.GetTermTranslation( shareDescriptionTerm ).Replace("{0}",chapter.ToString()).Replace( "{1}", level.ToString() ).Replace( "{2}", highscore.ToString( "N0" ) )
                .Replace("{3}",stars.ToString());

            string url = GetURL( LocalizationManager.GetTermTranslation( shareURLTerm ), form );

            FB.ShareLink( new System.Uri( url ), string.Empty, string.Empty, null, OnPostFeed );
        };

        Initialize();
    }

    /// <summary>
    /// Appends each pair to the URL as an escaped query parameter, using "?" before the first pair
    /// and "&amp;" before the rest. For example, base "u" with {contentTitle: "A B"} gives
    /// "u?contentTitle=A+B".
    /// </summary>
    string GetURL(string url, Dictionary<string,string> form)
    {
        string str = string.Empty;

        foreach ( var pair in form )
        {
            if ( string.IsNullOrEmpty( str ) )
            {
                str += "?";
            }
            else
            {
                str += "&";
            }

            str += pair.Key + "=" + WWW.EscapeURL( pair.Value );
        }

        url += str;

        return url;
    }

    void OnPostFeed( IShareResult result )
    {
        Debug.Log( "FEED SENT: " + CheckResult( result ) );

        // The share metric is logged only when the share result passes CheckResult.
        if ( CheckResult( result ) )
        {
            GameMetrics.Instance.LogEvent( "FB_Share", new JObject() );
        }
    }
}
