// Stands in for UnityEngine.Video.VideoClip: a video of known length (no frames are kept).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// Length in seconds; the host sets it for its placeholder clips.
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
        public ulong frameCount => (ulong)(length * frameRate);
    }
}
