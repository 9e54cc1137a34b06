// Stands in for UnityEngine.SocialPlatforms: the namespace Google Play Games' player type imports.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { }
}
