// Stands in for UnityEngine.AnimationClip: a named clip of known length (no curves are kept).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
    }
}
