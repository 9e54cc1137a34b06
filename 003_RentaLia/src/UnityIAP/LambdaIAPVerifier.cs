/*
 * Sends a store purchase receipt and device details as a JSON POST to a verification endpoint,
 * then reports the result through two static events. VerifyWithLambda runs as a coroutine. It
 * builds the body, waits for the request, then reads a server time and a signature from the reply.
 * It checks that signature by hashing the receipt's transaction ID with a fixed key. Subscribers
 * get the original purchase arguments and the server time, and each call raises at most one of the
 * two events.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Security.Cryptography;
using UnityIAP;
using javax.json;
using UnityEngine.Networking;
using System.Text;
using UnityEngine.Purchasing;

namespace UnityIAP {
public class LambdaIAPVerifier
{
	public delegate void OnPurchaseInvald (PurchaseEventArgs args, string reason, string time);
	public delegate void OnPurchaseValid (PurchaseEventArgs args, string time, bool attemptingPurchase);
	public static event OnPurchaseValid onPurchaseValid;
	public static event OnPurchaseInvald onPurchaseInvalid;

	public LambdaIAPVerifier(){}

	private const string lambda_key = "YOUR_LAMBDA_KEY";

	/// <summary>
	/// Must run as a coroutine, for example through StartCoroutine, because it yields on the web
	/// request; attemptingPurchase controls whether a duplicate flag from the server rejects the
	/// purchase.
	/// </summary>
	public static IEnumerator VerifyWithLambda (int gameId, PurchaseEventArgs args, bool attemptingPurchase)
	{
		string deviceId = Device.getDeviceId();
		string adId = Device.getDeviceAdId();
		string platform = "unknown";
		platform = "android";

		deviceId = LambdaIAPVerifier.getAndroidDeviceId();

		JsonBuilderFactory factory = new JsonBuilderFactory();
		// The receipt is parsed into a JSON object so it nests in the body as an object rather
		// than an escaped string, and so its TransactionID can be read later.
		JsonObject reciptJson = JsonReader.createReader (args.purchasedProduct.receipt).readObject ();
		JsonObjectBuilder json = factory.createObjectBuilder ();
		json.add("receipt", reciptJson);
		json.add("d_id", deviceId);
		json.add("ad_id", adId);
		json.add("curr", args.purchasedProduct.metadata.isoCurrencyCode);
		json.add("price", args.purchasedProduct.metadata.localizedPrice.ToString());
		json.add("p_id", args.purchasedProduct.definition.storeSpecificId);

		JsonObject jObj = json.build();

		string url = "https://verify-api.example/Verify?game_id=" + gameId + "&platform=" + platform;
		UnityWebRequest request = new UnityWebRequest(url, "POST");
		byte[] bodyRaw = Encoding.UTF8.GetBytes(jObj.toString());
		request.uploadHandler = new UploadHandlerRaw(bodyRaw);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "application/json");

		yield return request.Send ();

		JsonObject response = JsonReader.createReader (request.downloadHandler.text)
			.readObject();
		// The time and lambda_signature fields are read from the reply before the status code is
		// checked below.
		string time = response.getJsonNumber("time").longValue().ToString();

		bool isValidSignature = CheckLambdaSignature(reciptJson.getString ("TransactionID"), response.getString("lambda_signature"));

		// check for network or other errors
		if (request.responseCode != 200) {
				UnityEngine.SOLVEDEXDebug.Log ("Invalid receipt, not unlocking content");
				if (onPurchaseInvalid != null)
					onPurchaseInvalid (args, "Receipt validation failed", time);
		} else if (response.getBoolean ("duplicate") && attemptingPurchase) {
				UnityEngine.SOLVEDEXDebug.Log ("duplicate transaction, not unlocking content");
				if (onPurchaseInvalid != null)
					onPurchaseInvalid (args, "Transaction was already claimed", time);
		} else if (!isValidSignature) {
				UnityEngine.SOLVEDEXDebug.Log ("invalid lambda signature");
				if (onPurchaseInvalid != null)
					onPurchaseInvalid (args, "Incorrect lambda signature", time);

		} else {
				if (onPurchaseValid != null)
					onPurchaseValid (args, time, attemptingPurchase);
		}

	}

	public static string getAndroidDeviceId(){
		try {
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject cr = currentActivity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
			// Reads the Settings.Secure android_id through JNI; any exception, such as Android
			// classes being unavailable, returns an empty string.
			return secure.CallStatic<string>("getString", cr, "android_id");
		}catch(Exception){
			return String.Empty;
		}
	}



	/// <summary>
	/// Hashes transactionId followed by lambda_key with SHA-1 and compares the lowercase hex digest
	/// to sig; the comparison is case-sensitive, so an uppercase signature fails.
	/// </summary>
	private static bool CheckLambdaSignature(string transactionId, string sig){
		string message = transactionId + lambda_key;

		byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(message);
		SHA1 sha1 = SHA1.Create();
		byte[] hashedBytes = sha1.ComputeHash(encodedBytes);

		return LambdaIAPVerifier.HexStringFromBytes(hashedBytes) == sig;
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff"; an empty array
    /// gives an empty string.
    /// </summary>
    public static string HexStringFromBytes(byte[] bytes){
		var sb = new StringBuilder();
		foreach (byte b in bytes)
		{
			var hex = b.ToString("x2");
			sb.Append(hex);
		}
		return sb.ToString();
	}
}

}
