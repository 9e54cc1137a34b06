/*
 * Keeps a per-user, on-disk list of scheduled local notifications and forwards scheduling,
 * cancelling and UI requests to a static Java class on Android. init must run first: it loads the
 * saved state, creates the Java class handle and then reconciles the list with what Android
 * reports as finished. Scheduling passes each request through a per-category duplicate policy
 * before it reaches Java. Any change sets a dirty flag, and the next Update writes the whole list,
 * the id counter and the opt-in flag back to storage.
 */
using UnityEngine;
using System;
using QuadaLor;
using System.Collections;
using System.Collections.Generic;
using javax.json;
using System.Security.Cryptography;

namespace QuadaLor
{
	/// <summary>
	/// One instance is meant to live across scenes; every Android call goes through the class_
	/// handle, so calls made before init are skipped.
	/// </summary>
	public class SOLVEDEXNotificationManager : MonoBehaviour 
	{
		/// <summary>
		/// Cached singleton that Instance fills lazily by searching the scene.
		/// </summary>
		static SOLVEDEXNotificationManager instance;
        static javax.json.JsonBuilderFactory JsonFactory                    = new JsonBuilderFactory ();

		const bool DEBUG					    = false;
        const string LOG_TAG                    = "QuadaLor: ";

        const string PACK_NAME                  = "solvedexSocial";

        const string SECURE_STORAGE_KEY         = "QUADALOR";

        const string NOTIFICATIONS_KEY          = "ns";
        const string REMOTE_NOTIFICATION_KEY    = "rnk";
        const string LAST_NOTIFICATION_ID_KEY   = "next_id";
        const string ALLOW_NOTIFICATION_KEY     = "allow";

        [Serializable]
        public class NotificationType {
            public string ID;
            /// <summary>
            /// Chosen per category in the inspector; HandleDuplicates reads it when a new
            /// notification arrives in the same category.
            /// </summary>
            public enum MODE {
                LONGEST, // bases the notification off of the longest set date
                ALL, // will just send out all currently scheduled notifications
                ALWAYS_OVERWRITE // will always overwrite the currently scheduled notification
            }
            public MODE mode;
        }

        /// <summary>
        /// One scheduled notification as tracked on the managed side; uniqueId is the key used to
        /// cancel it on Android and to match the finished ids that Android reports.
        /// </summary>
        public class SOLVEDEXNotificationInfo {
            public int uniqueId;
            public string categoryID;
            public DateTime time;

            private string CATEGORY_ID_KEY          = "c";
            private string UNIQUE_ID_KEY            = "i";
            private string TIME_KEY                 = "t";
            public SOLVEDEXNotificationInfo(int id, string categoryID, DateTime t) {
                this.uniqueId = id;
                this.categoryID = categoryID;
                this.time = t;
            }
            /// <summary>
            /// The time is read back from a string of DateTime.ToBinary, so the saved value
            /// round-trips along with its DateTimeKind.
            /// </summary>
            public SOLVEDEXNotificationInfo(JsonObject json) {
                this.uniqueId = json.getInt (UNIQUE_ID_KEY);
                this.categoryID = json.getString(CATEGORY_ID_KEY);
                this.time = DateTime.FromBinary (Convert.ToInt64 (json.getString (TIME_KEY)));
            }
            /// <summary>
            /// The time is stored as a decimal string of its 64-bit binary form, which the JSON
            /// constructor parses back.
            /// </summary>
            public JsonObject toJson() {
                JsonObjectBuilder json              = JsonFactory.createObjectBuilder ();
                json.add (UNIQUE_ID_KEY, uniqueId);
                json.add (CATEGORY_ID_KEY, categoryID);
                json.add (TIME_KEY, time.ToBinary ().ToString ());
                return json.build ();
            }
        }

        private bool _isAllowingNotifications;
        /// <summary>
        /// Turning this off cancels every queued notification; turning it on only resets tokenSent.
        /// Assigning the current value does nothing and leaves the state clean.
        /// </summary>
        public bool isAllowingNotifications {
            get {
                return _isAllowingNotifications;
            }
            set {
                if (_isAllowingNotifications == value) {
                    return;
                }
                if (value == true) {
                    this.registerForNotifications ();
                } else {
                    this.unregisterForNotifications ();
                    this.cancelAllFutureLocalNotifications ();
                }
                _isAllowingNotifications = value;
                this.flagDirty = true;
            }
        }
		/// <summary>
		/// Falls back to FindObjectOfType whenever the cached reference is null or destroyed, so it
		/// can return null if no manager exists in the scene.
		/// </summary>
		public static SOLVEDEXNotificationManager Instance {
			get {
				if (!instance){
					instance = UnityEngine.Object.FindObjectOfType( typeof(SOLVEDEXNotificationManager) ) as SOLVEDEXNotificationManager;
				}
				return instance;				
			}
		}
		
		/// <summary>
		/// If an instance is already cached, this copy destroys itself; otherwise it survives scene
		/// loads.
		/// </summary>
		void Awake() 
		{
			if (instance != null) 
			{
				Destroy (gameObject);
			}
			else 
			{
				DontDestroyOnLoad (gameObject);
			}
		}
		void debugLog(string text)
		{
		}

	    /// <summary>
	    /// Set by any change to the queue, the id counter or the opt-in flag, and cleared by Update
	    /// after a single Save.
	    /// </summary>
	    private bool flagDirty                                                          = false;
	    private bool tokenSent                                                          = false;

        [TooltipAttribute("filename without extension. must be in Plugins/Android/res/drawable")]
        public string largeAndroidIcon;
        [TooltipAttribute("filename without extension. must be in Plugins/Android/res/drawable")]
        public string smallAndroidIcon;

		/// <summary>
		/// Set in the inspector; a category missing from this array cannot be scheduled.
		/// </summary>
		public NotificationType[] notificationsConfig;

		/// <summary>
		/// Null until init, so the methods that walk the queue need init to have run.
		/// </summary>
		List<SOLVEDEXNotificationInfo> queued_notifications                            = null;
		AndroidJavaClass class_                                                            = null;
		string remoteNotificationKey                                                    = string.Empty;
		public string GOOGLE_PUSH_NOTIFICATION_SENDER_ID                                       = string.Empty;
		public string AMAZON_PUSH_NOTIFICATION_SENDER_ID                                       = string.Empty;
		
		int clearTick_                                                                      = 0;
		bool initialized_                                                                   = false;
		string currentUserId;
		/// <summary>
		/// Runs only once; later calls return at once even with a different userID. Storage is set
		/// up and loaded before the Java class exists, so no Android call is made while Load runs.
		/// </summary>
		public void init(string userID, bool allowNotificationOnInstall = true)
		{
			if (initialized_)
				return;
			initialized_ = true;
			currentUserId = userID;
            this.tokenSent = true;
            queued_notifications = new List<SOLVEDEXNotificationInfo>();


            NotificiationLocalFileSystem.FileSetup (PACK_NAME);
            Load (allowNotificationOnInstall);
            // Every later Android call goes through this handle.
            class_ = new AndroidJavaClass("com.rentalia.bbbsocial.QuadaLor");
			object[] args = new object[] {GOOGLE_PUSH_NOTIFICATION_SENDER_ID, Debug.isDebugBuild};

			callAndroidVoidFunction("init", args);
            // Sync runs after the Java init so that the finished-id query can reach Android.
            this.syncNotifications ();
			clearAllRecievedLocalNotifications ();

		}

		void OnApplicationQuit()
		{
			callAndroidVoidFunction ("AppInForeground", new object[] {false});
		}

		/// <summary>
		/// On resume, received notifications are cleared and the queue drops entries that Android
		/// has already fired.
		/// </summary>
		void OnApplicationPause(bool pauseStatus)
		{

			callAndroidVoidFunction ("AppInForeground",  new object[] {!pauseStatus});
			if (pauseStatus == false) {
				clearAllRecievedLocalNotifications ();
				syncNotifications ();
			}
		}

		/// <summary>
		/// Saving here batches any number of changes in one frame into a single write.
		/// </summary>
		void Update()
		{
			if (flagDirty) {
				flagDirty = false;
				Save ();
			}

			clearTick_++;
			if (clearTick_ > 250) {
				if (!initialized_)
					return;
				clearTick_ = 0;
			}
		}

		/// <summary>
		/// Writes the whole state each time, keyed by the current user id, so a different user gets
		/// a separate file.
		/// </summary>
		void Save() 
		{
			JsonObjectBuilder json						= JsonFactory.createObjectBuilder ();
			ArrayList arr								= new ArrayList();
			foreach (SOLVEDEXNotificationInfo notification in queued_notifications) {
				arr.Add(notification.toJson());
			}
			json.add(NOTIFICATIONS_KEY, new JsonArray(arr));
			json.add(REMOTE_NOTIFICATION_KEY, remoteNotificationKey);
			json.add(LAST_NOTIFICATION_ID_KEY, nextId);
            json.add(ALLOW_NOTIFICATION_KEY, isAllowingNotifications);
            NotificiationLocalFileSystem.SaveFile (PACK_NAME, "queued_notifications", SECURE_STORAGE_KEY, json.build().toString(), this.currentUserId);
		}

		/// <summary>
		/// An empty file means a first run: only the opt-in default is applied, and the queue stays
		/// empty.
		/// </summary>
		void Load(bool allowNotificationOnInstall) 
		{
            string rawJsonString = NotificiationLocalFileSystem.LoadFile (PACK_NAME, "queued_notifications", SECURE_STORAGE_KEY, this.currentUserId);
            if (rawJsonString.Equals(string.Empty)) {
                this.isAllowingNotifications    = allowNotificationOnInstall;
                return;
            }
			JsonObject json								= javax.json.JsonReader.createReader (rawJsonString).readObject ();
			
			if (json.containsKey(REMOTE_NOTIFICATION_KEY))
				remoteNotificationKey					= json.getString(REMOTE_NOTIFICATION_KEY);
			
			if (json.containsKey(LAST_NOTIFICATION_ID_KEY))
				nextId									= json.getInt(LAST_NOTIFICATION_ID_KEY);

			// Goes through the property setter, so a stored true (different from the default
			// false) also resets tokenSent and marks the state dirty.
			if (json.containsKey(ALLOW_NOTIFICATION_KEY))
				isAllowingNotifications = json.getBoolean(ALLOW_NOTIFICATION_KEY);
            else
                isAllowingNotifications                = allowNotificationOnInstall;

			if (json.containsKey(NOTIFICATIONS_KEY)) {
				JsonArray arr							= json.getJsonArray(NOTIFICATIONS_KEY);
				for (int i = 0; i < arr.size(); i++) {
					queued_notifications.Add(new SOLVEDEXNotificationInfo(arr.getJsonObject(i).getJsonObject("obj")));
				}
			}
		}

		/// <summary>
		/// Builds a comma list of the queued ids, e.g. ids 3, 5 and 7 give "3,5,7", and asks
		/// Android which of them have fired. With an empty queue it returns before calling Java and
		/// leaves the dirty flag unset.
		/// </summary>
		void syncNotifications() 
		{
			string ids = string.Empty;
			for (int i = 0; i < queued_notifications.Count; i++) {
				ids += queued_notifications [i].uniqueId + ",";
			}
			if (ids.Length > 0)
				ids = ids.Remove (ids.Length - 1);
			else
				return;
			
			// Returns null if the Java call fails or the handle is missing; that case is treated
			// the same as no finished ids.
			string idsFinished = callAndroidFunction<string> ("GetFinishedNotificationList", new object[] {ids});
			if (idsFinished != null && idsFinished.Length > 0) {
				
				string[] fIDs = idsFinished.Split (new char[] {','});
				foreach (string id in fIDs) {
					int nID = int.Parse (id);
					// The index steps back after RemoveAt so the element shifted into slot j is
					// checked too.
					for (int j = 0; j < queued_notifications.Count; j++) {
						if (queued_notifications [j].uniqueId == nID) {
							queued_notifications.RemoveAt (j);
							j--;
						}
					}
				}
			}
			flagDirty = true;
		}
		      
		/// <summary>
		/// Returns false when the new notification must be dropped; on true it has already been
		/// added to the queue. Under LONGEST, if an entry in the category is queued for 10:00, a
		/// new 9:00 request is rejected, while a new 11:00 request cancels the 10:00 one and
		/// replaces it.
		/// </summary>
		bool HandleDuplicates(SOLVEDEXNotificationInfo info) {
			NotificationType notificationType 			= GetNotificationType (info.categoryID);
			if (notificationType.mode == NotificationType.MODE.ALL) {
				// don't do anything
			} else if (notificationType.mode == NotificationType.MODE.LONGEST) {
				for (int i = 0; i < queued_notifications.Count; i++) { // check if something with longer delay has been scheduled, if so don't schedule
					if (queued_notifications[i].categoryID == info.categoryID) {
						if (queued_notifications[i].time.CompareTo(info.time) >= 0)
							return false;
						else if (queued_notifications[i].time.CompareTo(info.time) < 0) {
							cancelFutureLocalNotifications(queued_notifications[i]);
							// cancelFutureLocalNotifications removes the entry from the list, so
							// the index steps back to avoid skipping the next one.
							i--;
						}
					}
				}
			} else if (notificationType.mode == NotificationType.MODE.ALWAYS_OVERWRITE) { 
				// Every earlier entry in the category is cancelled on Android and removed, so at
				// most one remains per category.
				for (int i = 0; i < queued_notifications.Count; i++) {
					if (queued_notifications[i].categoryID == info.categoryID) {
						cancelFutureLocalNotifications(queued_notifications[i]);
						i--;
					}
				}
			}
			queued_notifications.Add(info);
			return true;
		}


		/// <summary>
		/// Static and saved with the state so ids keep rising across sessions; restored by Load.
		/// </summary>
		static int nextId               = 0;

		/// <summary>
		/// Does nothing when notifications are disabled or the category is not configured. An empty
		/// override falls back to the inspector icon.
		/// </summary>
		public void scheduleLocalNotification(DateTime time, string categoryID, string title, string dialog, string ticker, bool vibrate = true, bool lights = false, string largeAndroidIconOverride = "", string smallAndroidIconOverride = "") {
			if (!isAllowingNotifications) {
				return;
			}

			NotificationType notificationType                   = GetNotificationType(categoryID);
			if (notificationType == null)
			{
				debugLog("Notification category \""+categoryID+"\" was not found. add it as a notification type on your NotificationManager gameobject");
				return;
			}
			// The id is taken before the duplicate check but only used up once the check passes,
			// so a rejected request leaves it for the next one.
			SOLVEDEXNotificationInfo info    				= new SOLVEDEXNotificationInfo(nextId, categoryID, time);
			if (!HandleDuplicates(info))
				return;
			
			nextId++;
			flagDirty                                   = true;

            string icon             = (largeAndroidIconOverride != string.Empty ? largeAndroidIconOverride : largeAndroidIcon);
            string smallIcon        = (smallAndroidIconOverride != string.Empty ? smallAndroidIconOverride : smallAndroidIcon);
            // Milliseconds from the Unix epoch to the target time in UTC: 1970-01-01 00:00:01 UTC
            // gives 1000. Android receives an absolute moment, not an offset from now.
            long delay              = ((long)(info.time.ToUniversalTime()-new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);
            object[] args = new object[] {info.uniqueId, categoryID, delay, title, dialog, ticker, false, vibrate, lights, icon, smallIcon, 0, Application.identifier};
			callAndroidVoidFunction("scheduleLocalNotification", args);
		}

		public void clearAllRecievedLocalNotifications() 
		{
			callAndroidVoidFunction ("clearAllRecievedLocalNotifications", new object[] {}); 
		}

		/// <summary>
		/// Linear search by exact ID; returns the first match, or null.
		/// </summary>
		NotificationType GetNotificationType(string id) 
		{
			
			foreach(NotificationType type in notificationsConfig) 
			{
				if (type.ID == id)
					return type;
			}
			return null;
		}


		/// <summary>
		/// Iterates over a copy because each cancel removes its entry from the live list.
		/// </summary>
		public void cancelAllFutureLocalNotifications() 
		{
			debugLog ("cancelAllFutureLocalNotifications");
			foreach (SOLVEDEXNotificationInfo info in queued_notifications.ToArray ()) {
				cancelFutureLocalNotifications (info);
			}
			queued_notifications.Clear();
			flagDirty = true;
		}

        /// <summary>
        /// Cancels on Android by id and then drops the entry from the queue, so callers walking the
        /// list must account for the removal.
        /// </summary>
        void cancelFutureLocalNotifications(SOLVEDEXNotificationInfo notification) 
		{
			debugLog("cancelFutureLocalNotification: " + notification.uniqueId);
			{
                object[] args   = new object[] {notification.uniqueId};
				callAndroidVoidFunction("cancelFutureLocalNotification",args);
				
			}
			queued_notifications.Remove(notification);
			flagDirty = true;
		}

	    /// <summary>
	    /// Compares category ids by exact string match; it walks a snapshot array because each
	    /// match is removed from the live list.
	    /// </summary>
	    public void cancelFutureLocalNotifications(string categoryId) 
	    {
	        debugLog("cancelFutureLocalNotification: " + categoryId);
	        SOLVEDEXNotificationInfo[] array = queued_notifications.ToArray ();
	        foreach (SOLVEDEXNotificationInfo c in array) {
	            if (c.categoryID.Equals (categoryId))
	                cancelFutureLocalNotifications (c);
	        }
	    }


	    public void showToast(string dialog) 
	    {
			callAndroidVoidFunction ("showToast", new object[] {dialog}); 
	    }

	    public void showAlert(string title, string dialog) 
		{
			callAndroidVoidFunction ("showAlert", new object[] {title, dialog}); 
	    }

	    public void showWebview(string url) 
		{
			callAndroidVoidFunction ("showWebview", new object[] {url}); 
	    }
	    
		/// <summary>
		/// Clearing tokenSent is the only effect here; no Android call is made.
		/// </summary>
		public void registerForNotifications() 
		{
			debugLog ("registerForNotifications");
			tokenSent = false;
		}

		public void unregisterForNotifications() 
		{
			debugLog ("unregisterForNotifications");
		}

		/// <summary>
		/// Does nothing before init. Exceptions from the call, including a pending JNI exception,
		/// are described or caught and never rethrown, so callers cannot tell success from failure.
		/// </summary>
		void callAndroidVoidFunction(string function, object[] args)
		{
			debugLog ("callAndroidVoidFunction:" + function);
			if (class_ == null)
				return;
			try {
                class_.CallStatic(function, args);
				IntPtr exception                    = AndroidJNI.ExceptionOccurred();
				if (exception != IntPtr.Zero) {
					debugLog("EXCEPTION");
					AndroidJNI.ExceptionDescribe();
				}
			}
			catch (System.Exception e) {
				debugLog(e.ToString());
			}
		}

		/// <summary>
		/// Returns default(T) when the handle is missing or the call throws; for strings that means
		/// null, which syncNotifications checks for.
		/// </summary>
		T callAndroidFunction<T> (string function, object[] args) {
			T value											= default(T);
			debugLog ("callAndroidFunction:" + function);
			if (class_ == null)
				return value;
			try {
                value										= class_.CallStatic<T>(function, args);
				IntPtr exception                            = AndroidJNI.ExceptionOccurred();
				if (exception != IntPtr.Zero) {
					debugLog("EXCEPTION");
					AndroidJNI.ExceptionDescribe();
				}
			}
			catch (System.Exception e) {
				debugLog(e.ToString());
			}
			return value;
		}


	    
		
		
	}
}
