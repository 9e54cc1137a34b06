// Stands in for UnityEngine.Assertions, which the game imports and calls nothing from.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
