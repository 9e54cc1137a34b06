/*
 * Static auth state and web calls. It holds the auth server URL, game id and current account, and
 * turns them into requests run by the shared WebRequestRunner. GetNewAuthToken needs account to be
 * set first, and CreateNewAuthAccount stores the new account as a side effect.
 */
using RSG;

using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RentaLia.Client.Auth2
{
	static class Auth
	{
		static Auth()
		{
			URL    = "https://auth2-dev2.example";
			GameID = 14;
		}
		
		/// <summary>
		/// BriraTorServer.Connect overwrites this before logging in.
		/// </summary>
		public static string URL    { get; set; }
		public static int    GameID { get; set; }
		
		public static Auth2Account account    { get; set; }
		
		
		/// <summary>
		/// Puts the username and password in the query string and parses the reply with
		/// JsonUtility. A null account throws while the URL is built, before any request is sent.
		/// </summary>
		public static IPromise<Auth2TokenResponse> GetNewAuthToken()
		{
			return UnityCommon.Singleton.SingletonBehaviour<WebRequestRunner>.Instance.Run(UnityWebRequest.Get(
                           
        	String.Format("{0}/auth/api/token?g={1}&u={2}&p={3}&t=anon",
            Auth.URL,
            Auth.GameID,
			Auth.account.Username,
			Auth.account.Password)))
			       .Then<Auth2TokenResponse>(response =>
			         {
					Auth2TokenResponse tokenResp = JsonUtility.FromJson<Auth2TokenResponse>(response.stringValue);
					return tokenResp;
				});
		}
        
		public static IPromise<Auth2Account> CreateNewAuthAccount()
		{
			return UnityCommon.Singleton.SingletonBehaviour<WebRequestRunner>.Instance.Run(UnityWebRequest.Post(
                                                                                                String.Format(
        	                    "{0}/auth/api/anon_account?g={1}",
			Auth.URL,
			Auth.GameID), String.Empty))
			       .Then<Auth2Account>(response =>
			        {
						// JsonUtility fills fields by name, so the response keys must match the
						// snake_case field names.
						Auth2AccountCreationResponse tokenResp = JsonUtility.FromJson<Auth2AccountCreationResponse>(response.stringValue);

						account = new Auth2Account(tokenResp.user_game_id, tokenResp.username, tokenResp.password);
						return account;
			});
		}
	}
}
