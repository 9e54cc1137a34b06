using System;

namespace RentaLia.Client.Auth2
{
	/// <summary>
	/// JsonUtility fills these fields by exact name, so they mirror the server's snake_case keys.
	/// </summary>
	[Serializable]
	public class Auth2AccountCreationResponse
	{
		public bool ok;
		public string username;
		public string password;
		public string account_id; // NOTE: This is the same as userGameId, not the actual account id.
		public string user_game_id;
		public string login_type;
		public Int64 time_created;
		public string access_token;
		public string token_type;
	}
}
