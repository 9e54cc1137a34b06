/*
 * Serializable credential record holding the user game id, name and password, filled by the auth
 * server or plugin login.
 */
using System;
using UnityEngine;

namespace RentaLia.Client.Auth2
{
	[Serializable]
	public class Auth2Account
	{
		public string UserGameID;
		public string Username;
		public string Password;
		
		public Auth2Account(string userGameID, string username, string password)
		{
			UserGameID = userGameID;
			Username   = username;
			Password   = password;
		}
	}
}
