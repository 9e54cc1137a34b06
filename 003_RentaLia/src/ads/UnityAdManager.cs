/*
 * Bridges a Unity game to Java ad-mediation, news-flash, native-ad, reporting and deep-link
 * classes over JNI, and turns the string messages that come back into static C# events. Public
 * static wrappers pass their arguments to private static bridge methods. Each bridge method looks
 * up a Java class and a static method by signature, packs the arguments into a jvalue array, makes
 * the call, frees its local references, and logs any exception, returning false, an empty string
 * or null where a result is expected. The single-string instance methods at the end are not called
 * anywhere in this class; they split '&'-joined payloads or parse JSON and raise the matching
 * event when it has subscribers. The static gameVolume is shared by both halves: it is saved
 * before an ad shows and put back into AudioListener.volume when an ad fails or is dismissed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;
using UnityCommon.Util;

namespace ads
{
    /// <summary>
    /// Singleton component whose first instance survives scene loads; it hosts the instance
    /// callback methods, while every outgoing call is static and needs no instance.
    /// </summary>
    public class UnityAdManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; Unity's object-to-bool conversion makes it test false once that
        /// object is destroyed, so a later instance can take over.
        /// </summary>
        public static UnityAdManager Instance;
        /// <summary>
        /// Listener volume to restore after an ad. It starts at 1 (full volume), is written by
        /// ShowPlacement and adDidShow, and is read back by adDidFailLoad, adDidFailShow and
        /// adDidDismiss.
        /// </summary>
        private static float gameVolume = 1f;
        void Awake()
        {
            // A second copy, for example from reloading a scene that contains this object, is
            // destroyed at once so only one object receives callbacks.
            if (Instance) {
                DestroyImmediate(gameObject);
            } else {
                // Kept across scene changes so callbacks still have a receiver after the game
                // loads another scene.
                DontDestroyOnLoad(transform.gameObject);
                Instance = this;
            }
        }
        
        void Start()
        {
        }
        public delegate void MediationSucceededCallback();
        public delegate void MediationFailedCallback();
        /// <summary>
        /// Placement, network and event name come from the '&amp;'-separated callback payloads
        /// parsed by the instance methods below.
        /// </summary>
        public delegate void AdDidFailLoadCallback(string placement, string network, string eventName);
        public delegate void AdDidFailShowCallback(string placement, string network, string eventName);
        public delegate void AdDidLoadCallback(string placement, string network, string eventName);
        public delegate void AdDidShowCallback(string placement, string network, string eventName);
        public delegate void AdDidDismissCallback(string placement, string network, string eventName);
        public delegate void AdWasClickedCallback(string placement, string network, string eventName, string additionalData);
        public delegate void TapjoyCallback(int points);
        public delegate void SendDeepLinkMsgCallback(string action, Dictionary<string, string> queryDict);
        public delegate void SendReportCallback(string eventName, string key, string data);

        public delegate void NewsFlashDataDidLoadCallback(string placement);
        public delegate void NewsFlashDataDidFailCallback(string placement, string errorMsg);
        public delegate void NewsFlashImagesDidLoadCallback(string placement);
        public delegate void NewsFlashImagesDidFailCallback(string placement, string errorMsg);
        public delegate void NewsFlashImageDataDownloadCompleteCallback(string placement);

        /// <summary>
        /// All events are static and are raised only by the instance callback methods, so
        /// subscribers need no reference to Instance. Each raiser null-checks first because an
        /// event with no subscribers is null.
        /// </summary>
        public static event TapjoyCallback onTapjoyPointsReceived;
        public static event MediationSucceededCallback onMediationSucceeded;
        public static event MediationFailedCallback onMediationFailed;
        public static event AdDidFailLoadCallback onAdDidFailLoad;
        public static event AdDidFailShowCallback onAdDidFailShow;
        public static event AdDidLoadCallback onAdDidLoad;
        public static event AdDidShowCallback onAdDidShow;
        public static event AdDidDismissCallback onAdDidDismiss;
        public static event AdWasClickedCallback onAdWasClicked;
        
        public static event SendDeepLinkMsgCallback onSendDeepLinkMsg;

        public static event SendReportCallback onSendReport;
        
        public static event NewsFlashDataDidLoadCallback onNewsFlashJsonDataDownloaded;
        public static event NewsFlashDataDidFailCallback onNewsFlashJsonDataFailed;
        public static event NewsFlashImagesDidLoadCallback onNewsFlashImageDataDownloaded;
        public static event NewsFlashImagesDidFailCallback onNewsFlashImageDataFailed;
        public static event NewsFlashImageDataDownloadCompleteCallback onNewsFlashImageDataDownloadComplete;
        
        
        /// <summary>
        /// Joins extraParams into a key=value query string and sends it with the user ID. For {a:1,
        /// b:2} with no server params the result is "a=1&amp;b=2"; with paramsFromServer "c=3" it
        /// is "a=1&amp;b=2&amp;c=3", the trailing '&amp;' then acting as the joiner. Keys and
        /// values are not escaped, so an '&amp;' or '=' inside one passes through as-is.
        /// extraParams and paramsFromServer must not be null, because foreach and Length would
        /// throw before the bridge's try block.
        /// </summary>
        public static void GetMediationData(string userID, Dictionary<string,string> extraParams, string paramsFromServer = "", bool autoClearOldData = true) {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in extraParams) {
                builder.Append(kvp.Key);
                builder.Append("=");
                builder.Append(kvp.Value);
                builder.Append("&");
            }
            if (paramsFromServer.Length > 0) {
                builder.Append(paramsFromServer);
            } else {
                // cut out the last &
                if (builder.Length > 0) {
                    // Only runs when something was appended, so an empty dictionary with no server
                    // params sends "" rather than failing on a negative length.
                    builder.Length--;
                }
            }
            getMediationData(userID, builder.ToString(), autoClearOldData);
        }
        
        
        public static void ClearMediationData() {
            clearMediationData();
        }
        
        
        public static void LoadPlacement(string placement, string paramsToSend = "")
        {
            loadPlacement(placement, paramsToSend);
        }
        
        /// <summary>
        /// Saves the current volume before the show request, so a failure callback that arrives
        /// before adDidShow still restores a real value instead of a stale one.
        /// </summary>
        public static void ShowPlacement(string placement, string paramsToSend = "", bool requireLoad = true, bool requireLoadingIndicator = false)
        {
            gameVolume = AudioListener.volume;
            showPlacement(placement, paramsToSend, requireLoad, requireLoadingIndicator);
        }
        
        public static void LoadNewsFlash(string placement, string extraDataForNetwork)
        {
            loadNewsFlash(placement, extraDataForNetwork);
        }

        public static void ShowNewsFlash(string placement)
        {
            showNewsFlash(placement);
        }
        
        public static void ShowNewsFlashById(string placement, int id)
        {
            showNewsFlashById(placement, id);
        }
        
        public static void ShowNewsFlashByIndex(string placement, int index)
        {
            showNewsFlashByIndex(placement, index);
        }
        
        /// <summary>
        /// Returns false both when the ad is not loaded and when the JNI call throws, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public static bool IsPlacementLoaded(string placement)
        {
            return isPlacementLoaded(placement);
        }
        
        public static bool HasPlacement(string placement)
        {
            return hasPlacement(placement);
        }
        
        public static void CompleteAction(string network, string action)
        {
            completeAction(network, action);
        }

        /// <summary>
        /// The points total is not returned here; the only path in this class that raises
        /// onTapjoyPointsReceived is the sendTapjoyPoints callback.
        /// </summary>
        public static void GetTapjoyPoints()
        {
            getTapjoyPoints();
        }

        /// <summary>
        /// The resulting action and parameters reach the game through sendDeepLinkMsg and
        /// onSendDeepLinkMsg, not through a return value.
        /// </summary>
        public static void HandleDeeplink() {
            handleDeepLink();
        }

        /// <summary>
        /// On a bridge failure the JSON is string.Empty, which is still passed to the
        /// NativeAdPlacement constructor. The raw JSON is logged on every call.
        /// </summary>
        public static NativeAdPlacement GetNativeAdPlacement(string placement) {
            string json = getNativeAdPlacement(placement);
            Debug.Log("json = " + json);
            return new NativeAdPlacement(json);
        }
        
        /// <summary>
        /// Reads id and placementName before the bridge's try block, so a null ad throws
        /// NullReferenceException to the caller instead of being logged.
        /// </summary>
        public static void SendImpression(NativeAd ad) {
		    int id = ad.id;
		    string placement = ad.placementName;
		    sendNativeAdImpression(id, placement);
        }
        
        public static void SendClick(NativeAd ad) {
		    int id = ad.id;
		    string placement = ad.placementName;
		    sendNativeAdClick(id, placement);
        }

        
        /// <summary>
        /// Sends the already-joined parameter string. The JNI signature
        /// "(Ljava/lang/String;Ljava/lang/String;Z)V" must stay in step with the slots filled
        /// below: two object slots (.l), one boolean slot (.z), and a void return.
        /// </summary>
        private static void getMediationData(string userID, string paramsToSend, bool autoClearOldData)
        {
            try
            {
                // Every bridge method follows this pattern. FindClass returns a local reference
                // and NewLocalRef makes a second one. Both, and the argument strings, are deleted
                // only after the call, so they stay valid while it runs.
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "getMediationData", "(Ljava/lang/String;Ljava/lang/String;Z)V");
                jvalue[] args = new jvalue[3];
                args[0].l = AndroidJNI.NewStringUTF(userID);
                args[1].l = AndroidJNI.NewStringUTF(paramsToSend);
                // Booleans are primitives stored by value in the jvalue, not JNI references, so
                // only the two string slots are deleted after the call.
                args[2].z = autoClearOldData;
                
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        /// <summary>
        /// Returns the Java String converted by CallStaticStringMethod, or string.Empty when any
        /// step throws, so callers never receive an exception from this path.
        /// </summary>
        private static string getNativeAdPlacement(string placement)
        {
            string json = string.Empty;
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "getNativePlacementJson", "(Ljava/lang/String;)Ljava/lang/String;");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                
                json = AndroidJNI.CallStaticStringMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                json = string.Empty;
            }
            return json;
        }
        
        /// <summary>
        /// Returns the Java byte[] as a managed array, or null when the Java method returns null (a
        /// zero pointer) or the call throws.
        /// </summary>
        private static byte[] getNativeAdMainImg(string placement)
        {
            byte[] bytes = null;
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "getNativeMainImgData", "(Ljava/lang/String;)[B");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);

                IntPtr o = AndroidJNI.CallStaticObjectMethod(androidBridge, methodPointer, args);
                // A zero handle means Java returned null; converting it would fail, so bytes is
                // left null.
                if (o.ToInt32() != 0) {
                    bytes = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(o);
                }
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                bytes = null;
            }
            return bytes;
        }
        
        /// <summary>
        /// Same shape as getNativeAdMainImg, against getNativeIconImgData: a managed copy of the
        /// bytes, or null for a Java null or an exception.
        /// </summary>
        private static byte[] getNativeAdIconImg(string placement)
        {
            byte[] bytes = null;
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "getNativeIconImgData", "(Ljava/lang/String;)[B");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);

                IntPtr o = AndroidJNI.CallStaticObjectMethod(androidBridge, methodPointer, args);
                if (o.ToInt32() != 0) {
                    bytes = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(o);
                }
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                bytes = null;
            }
            return bytes;
        }
        
        /// <summary>
        /// The int id goes in a primitive .i slot and the placement in a reference slot, matching
        /// "(ILjava/lang/String;)V"; only the string slot is a local reference to delete.
        /// </summary>
        private static void sendNativeAdImpression(int id, string placement)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "reportNativeAdImpression", "(ILjava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].i = id;
                args[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Mirrors sendNativeAdImpression with reportNativeAdClick; the argument order id then
        /// placement must match the signature.
        /// </summary>
        private static void sendNativeAdClick(int id, string placement)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "reportNativeAdClick", "(ILjava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].i = id;
                args[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        /// <summary>
        /// A "()V" method takes no arguments, so an empty jvalue array is passed and only the two
        /// class references need freeing.
        /// </summary>
        private static void clearMediationData()
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "clearMediationData", "()V");
                jvalue[] args = new jvalue[0];

                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        /// <summary>
        /// extraDataForNetwork defaults to "" in LoadPlacement, so the Java side always receives a
        /// non-null string from that path.
        /// </summary>
        private static void loadPlacement(string placement, string extraDataForNetwork)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "loadPlacement", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                args[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        /// <summary>
        /// The two flags fill the boolean slots in the same order as the trailing "ZZ" in the
        /// signature, requireLoad first; swapping them would silently swap their meaning on the
        /// Java side.
        /// </summary>
        private static void showPlacement(string placement, string extraDataForNetwork, bool requireLoad, bool requireLoadingIndicator)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "showPlacement", "(Ljava/lang/String;Ljava/lang/String;ZZ)V");
                jvalue[] args = new jvalue[4];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                args[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                args[2].z = requireLoad;
                args[3].z = requireLoadingIndicator;
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Public, unlike its siblings, and reached directly or through LoadNewsFlash. It targets
        /// the SOLVEDEXNewsFlash class instead of the mediator class; completion comes back through
        /// the newsFlash callbacks below.
        /// </summary>
        public static void loadNewsFlash(string placement, string extraDataForNetwork)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "loadNewsFlash", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                args[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Shows the news flash for a placement without choosing an entry; ShowNewsFlashById and
        /// ShowNewsFlashByIndex pick a specific one.
        /// </summary>
        private static void showNewsFlash(string placement)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "showNewsFlash", "(Ljava/lang/String;)V");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// The index travels as a Java int in the .i slot; what an out-of-range index does is
        /// decided on the Java side.
        /// </summary>
        private static void showNewsFlashByIndex(string placement, int index)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "showNewsFlashByIndex", "(Ljava/lang/String;I)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                args[1].i = index;
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        
        /// <summary>
        /// Identical to showNewsFlashByIndex apart from the Java method name, so an id and an index
        /// of the same value reach different Java methods.
        /// </summary>
        private static void showNewsFlashById(string placement, int id)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "showNewsFlashById", "(Ljava/lang/String;I)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                args[1].i = id;
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        /// <summary>
        /// CallStaticBooleanMethod converts the Java boolean directly. The early return in the try
        /// block means the local references are freed before returning, but only on the success
        /// path.
        /// </summary>
        private static bool isPlacementLoaded(string placement)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "isPlacementLoaded", "(Ljava/lang/String;)Z");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                bool result = AndroidJNI.CallStaticBooleanMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);

                return result;
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                return false;
            }
        }
        
        private static bool hasPlacement(string placement)
        {
            try
            {
                // Logs the queried placement before any JNI work, so the log line appears even
                // when the lookup later throws.
                Debug.Log("UnityAdManager.hasPlacement() placement = " + placement);
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "hasPlacement", "(Ljava/lang/String;)Z");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                bool result = AndroidJNI.CallStaticBooleanMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);

                return result;
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Calls createSuperReport on the SOLVEDEXReporter class with a report type and placement;
        /// there is no return value, and errors are only logged.
        /// </summary>
        private static void createReport(string reportType, string placement)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXReporter");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "createSuperReport", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(reportType);
                args[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Passes a network name and an action name through to the mediator's completeAction as two
        /// strings.
        /// </summary>
        private static void completeAction(string network, string action)
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "completeAction", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].l = AndroidJNI.NewStringUTF(network);
                args[1].l = AndroidJNI.NewStringUTF(action);
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
                AndroidJNI.DeleteLocalRef (args[0].l);
                AndroidJNI.DeleteLocalRef (args[1].l);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget request using an empty argument array, as with clearMediationData.
        /// </summary>
        private static void getTapjoyPoints()
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "getTapjoyPoints", "()V");
                jvalue[] args = new jvalue[0];
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Uses its own SOLVEDEXDeepLink class with a no-argument void method.
        /// </summary>
        private static void handleDeepLink()
        {
            try
            {
                IntPtr androidBridgeClass = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXDeepLink");
                IntPtr androidBridge = AndroidJNI.NewLocalRef (androidBridgeClass);
                IntPtr methodPointer = AndroidJNI.GetStaticMethodID (androidBridge, "handleDeepLink", "()V");
                jvalue[] args = new jvalue[0];
                AndroidJNI.CallStaticVoidMethod(androidBridge, methodPointer, args);
                AndroidJNI.DeleteLocalRef (androidBridgeClass);
                AndroidJNI.DeleteLocalRef (androidBridge);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Converts the decimal text payload to an int, for example "250" to 250. Convert.ToInt32
        /// yields 0 for a null string, but throws FormatException for non-numeric text and
        /// OverflowException past Int32 range; nothing here catches either.
        /// </summary>
        private void sendTapjoyPoints(string pointsTotal)
		{
            
            int points = Convert.ToInt32(pointsTotal);
            Debug.Log("sending tapjoy points: " + points);
			if (onTapjoyPointsReceived != null) {
			    onTapjoyPointsReceived(points);
            }
	    }
	    
	    /// <summary>
	    /// The payload is ignored; subscribers only learn that mediation failed.
	    /// </summary>
	    private void mediationFailed(string param) {
            Debug.Log("mediation failed");
			if (onMediationFailed != null) {
			    onMediationFailed();
			}
        }
	    
	    /// <summary>
	    /// Like mediationFailed, the payload is discarded and a parameterless event is raised.
	    /// </summary>
	    private void mediationSucceeded(string param) {
            Debug.Log("mediation succeeded");
			if (onMediationSucceeded != null) {
			    onMediationSucceeded();
			}
	    }
	    
	    /// <summary>
	    /// Restores the saved volume first, so sound returns even when nobody handles the event.
	    /// The payload is "placement&amp;network&amp;event", for example
	    /// "main&amp;netA&amp;timeout" gives ("main", "netA", "timeout").
	    /// </summary>
	    private void adDidFailLoad(string param) {
            Debug.Log("ad did fail: " + param);

            AudioListener.volume = gameVolume;

			string[] split = param.Split(new[] { '&' });

			if (onAdDidFailLoad != null) {
			    // Indexing happens only with a subscriber present: with fewer than three parts
			    // this throws IndexOutOfRangeException, and parts beyond the third are dropped.
			    onAdDidFailLoad(split[0], split[1], split[2]);
            }
        }
	    
	    /// <summary>
	    /// Same payload layout and volume restore as adDidFailLoad; only the raised event differs.
	    /// </summary>
	    private void adDidFailShow(string param) {
            Debug.Log("ad did fail: " + param);

            AudioListener.volume = gameVolume;

			string[] split = param.Split(new[] { '&' });

			if (onAdDidFailShow != null) {
			    onAdDidFailShow(split[0], split[1], split[2]);
			}
	    }
	    
	    /// <summary>
	    /// Only placement and network are read; any third field is ignored and eventName is passed
	    /// as empty. Split runs even without subscribers, but indexing does not.
	    /// </summary>
	    private void adDidLoad(string param) {
            Debug.Log("ad did load: " + param);
			string[] split = param.Split(new[] { '&' });
			if (onAdDidLoad != null) {
			    onAdDidLoad(split[0], split[1], string.Empty);
            }
	    }
	    
	    private void adDidShow(string param) {
            Debug.Log("ad did show: " + param);
            // The current volume must be saved before muting; with the order reversed, a later
            // dismiss or failure would "restore" 0. This overwrites the value stored by
            // ShowPlacement.
            gameVolume = AudioListener.volume;
            AudioListener.volume = 0f;

			string[] split = param.Split(new[] { '&' });
			if (onAdDidShow != null) {
			    onAdDidShow(split[0], split[1], string.Empty);
            }
	    }
	    
	    /// <summary>
	    /// Undoes the mute applied by adDidShow using the saved gameVolume, then reports placement
	    /// and network with an empty event name.
	    /// </summary>
	    private void adDidDismiss(string param) {
            Debug.Log("ad did dismiss: " + param);

            AudioListener.volume = gameVolume;

			string[] split = param.Split(new[] { '&' });
			if (onAdDidDismiss != null) {
			    onAdDidDismiss(split[0], split[1], string.Empty);
            }
        }
	    
	    private void adWasClicked(string param) {
            Debug.Log("ad was clicked: " + param);

			string[] split = param.Split(new[] { '&' });
			if (onAdWasClicked != null) {
			    // Needs four fields. The split has no limit, so additionalData stops at its first
			    // '&': "p&n&e&x=1&y=2" gives additionalData "x=1" and drops "y=2".
			    onAdWasClicked(split[0], split[1], split[2], split[3]);
            }
	    }
	    
	    private void sendDeepLinkMsg(string param) {
			// Expects a JSON object with an "action" string and a "params" object. Unlike the
			// other callbacks, the conversion below runs even when nobody is subscribed.
			Hashtable table = MiniJsonExtensions.hashtableFromJson(param);
			string action = table["action"] as string;

            Hashtable queryDict = table["params"] as Hashtable;
            // Converts the Hashtable into string pairs. A missing "params" leaves queryDict null,
            // which makes Cast throw, and any non-string key or value fails the (string) cast.
            // Keys cannot collide because Hashtable keys are already unique.
            Dictionary<string, string> dictionary = queryDict.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value);            
            
		    if (onSendDeepLinkMsg != null) {
		        onSendDeepLinkMsg(action, dictionary);
		    }
	    }

		private void sendReport(string param) {
            Debug.Log("Sending Report");
			if (onSendReport != null) {
			    // The limit of 3 keeps every '&' after the second one inside data:
			    // "buy&sku&a=1&b=2" gives ("buy", "sku", "a=1&b=2").
			    string[] split = param.Split(new[] { '&' }, 3);
			    onSendReport(split[0], split[1], split[2]);
			}
		}

		/// <summary>
		/// The whole payload is passed as the placement name, with no splitting.
		/// </summary>
		private void newsFlashJsonDataDownloaded(string param) {
            Debug.Log("newsFlashJsonDataDownloaded: " + param);
			if (onNewsFlashJsonDataDownloaded != null) {
			    onNewsFlashJsonDataDownloaded(param);
            }
		}

		private void newsFlashJsonDataFailed(string param) {
            Debug.Log("newsFlashJsonDataFailed: " + param);
			// The payload is "placement&error". Because the split has no limit, an error message
			// containing '&' is cut at its first one, and a payload with no '&' throws
			// IndexOutOfRangeException when there is a subscriber.
			string[] split = param.Split(new[] { '&' });
            if (onNewsFlashJsonDataFailed != null) {
			    onNewsFlashJsonDataFailed(split[0], split[1]);
            }
	    }
	    
	    /// <summary>
	    /// As with the JSON download callback, the raw payload is the placement.
	    /// </summary>
	    private void newsFlashImageDataDownloaded(string param) {
            Debug.Log("newsFlashImageDataDownloaded: " + param);
			if (onNewsFlashImageDataDownloaded != null) {
			    onNewsFlashImageDataDownloaded(param);
            }
        }

		/// <summary>
		/// Same two-field layout and truncation rule as newsFlashJsonDataFailed.
		/// </summary>
		private void newsFlashImageDataFailed(string param) {
            Debug.Log("newsFlashImageDataFailed: " + param);
			string[] split = param.Split(new[] { '&' });
			if (onNewsFlashImageDataFailed != null) {
			    onNewsFlashImageDataFailed(split[0], split[1]);
			}
		}

		/// <summary>
		/// Raises onNewsFlashImageDataDownloadComplete with the raw payload as the placement; no
		/// parsing happens.
		/// </summary>
		private void imageDataDownloadComplete(string param) {
            Debug.Log("imageDataDownloadComplete: " + param);
			if (onNewsFlashImageDataDownloadComplete != null) {
			    onNewsFlashImageDataDownloadComplete(param);
			}
	    }
    }
}
