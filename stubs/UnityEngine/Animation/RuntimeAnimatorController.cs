// Stands in for UnityEngine.RuntimeAnimatorController and AnimatorOverrideController: the clips an Animator can play (no state graph).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] m_clips = new AnimationClip[0];
        /// The host fills this with the controller's clips; the first is the default state.
        public virtual AnimationClip[] animationClips { get => m_clips; set => m_clips = value ?? new AnimationClip[0]; }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            // An override set to null is returned here as null, while Unity falls back to the
            // original clip of that name.
            get => m_overrides.TryGetValue(name, out var c) ? c : BaseClips.FirstOrDefault(c => c.name == name);
            set => m_overrides[name] = value;
        }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }

        AnimationClip[] BaseClips => runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
        public override AnimationClip[] animationClips
        {
            get => BaseClips.Select(c => m_overrides.TryGetValue(c.name, out var o) && o != null ? o : c).ToArray();
            // Stores clips that the getter never reads; Unity's animationClips has no setter.
            set => base.animationClips = value;
        }
    }
}
