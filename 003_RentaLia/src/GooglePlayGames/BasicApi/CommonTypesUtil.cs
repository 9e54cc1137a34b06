namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Common types and utility methods used in many places in the Play Games SDK.
	/// </summary>
	public class CommonTypesUtil
	{
		public static bool StatusIsSuccess(ResponseStatus status)
		{
			// Any status above zero counts as success; zero and negative values do not.
			return status > 0;
		}
	}
}
