/// <summary>
/// The build number the build stamps into the game version (see UITextToGameVersion).
/// </summary>
public static class BuildVersionSystem
{
    public const int VersionSVN = 0;
}
