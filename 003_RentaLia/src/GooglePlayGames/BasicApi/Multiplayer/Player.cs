namespace GooglePlayGames.BasicApi.Multiplayer
{
	using UnityEngine.SocialPlatforms;

	/// <summary>
	/// Player backwards compat implementation of <see cref="IUserProfile"/>.
	/// </summary>
	public class Player : PlayGamesUserProfile
	{
		/// <summary>
		/// Internal constructor that passes all three values on to the base profile.
		/// </summary>
		internal Player(string displayName, string playerId, string avatarUrl)
            : base(displayName, playerId, avatarUrl)
		{
		}
	}
}
