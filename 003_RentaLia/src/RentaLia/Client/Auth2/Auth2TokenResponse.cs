/*
 * Token reply parsed by JsonUtility, so field names must match the JSON keys.
 */
using System;

namespace RentaLia.Client.Auth2
{
	[Serializable]
	public class Auth2TokenResponse
	{
		public bool ok;
		public string[] user_game_id;
		public string login_types;
		public string access_token;
		public string token_type;
	}
}
