/// <summary>
/// Used to distinguish platform specific features and make sure they don't leak to other platforms
/// </summary>
public class WCPlatform
{
    /// <summary>
    /// Identifier handed to the store page opener; the getter returns a fixed string.
    /// </summary>
    public static string AppleAppID
    {
		get
		{
            return "YOUR_APPLE_APP_ID";
		}
	}
}
