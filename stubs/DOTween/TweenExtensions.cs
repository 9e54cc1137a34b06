// Stands in for DOTween's setting chain (SetEase, SetLoops, OnComplete...) and the shortcut extensions the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// These setters change a tween even after it has been killed, where DOTween's settings leave
    /// an inactive tween as it is.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; return t; }
        /// <summary>
        /// Loops are set even once the tween has started or sits in a sequence, where DOTween
        /// ignores SetLoops on a tween that has already started; as in DOTween, zero means one loop
        /// and a negative count loops forever.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<T> Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            var t = new TweenerCore<T>(target, get, set, end, duration, lerp);
            DOTween.Add(t);
            return t;
        }

        static float Lerp(float a, float b, float e) => a + (b - a) * e;
        static Vector3 Lerp(Vector3 a, Vector3 b, float e) => a + (b - a) * e;
        static Vector2 Lerp(Vector2 a, Vector2 b, float e) => a + (b - a) * e;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = snapping ? Mathf.Round(y) : y; target.localPosition = p; }, endValue, duration, Lerp);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Make(target, () => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue, duration, Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Make(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var path = ShakePath(duration, strength, vibrato, randomness, fadeOut);
            return Make(target, () => target.localPosition, v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v,
                Vector3.zero, duration, (s, _, e) => s + Along(path, e)).SetEase(Ease.Linear);
        }

        public static Tweener DOShakeRotation(this Camera target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            var path = ShakePath(duration, strength, vibrato, randomness, fadeOut);
            var tr = target.transform;
            return Make(target, () => tr.localRotation, q => tr.localRotation = q, Quaternion.identity, duration, (s, _, e) => s * Quaternion.Euler(Along(path, e))).SetEase(Ease.Linear);
        }

        /// Offsets that swing roughly back and forth (each turned up to randomness degrees from the reverse of the last), shrinking with fadeOut, and back to zero at the end.
        static Vector3[] ShakePath(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Mathf.Max(2, (int)(vibrato * duration));
            var pts = new Vector3[n + 1];
            var dir = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            if (dir == Vector3.zero) dir = Vector3.up;
            dir = dir.normalized;
            for (int i = 1; i < n; i++)
            {
                var axis = Vector3.Cross(dir, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)));
                dir = -(axis == Vector3.zero ? dir : Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), axis.normalized) * dir);
                pts[i] = dir * (strength * (fadeOut ? 1f - (float)(i - 1) / n : 1f));
            }
            return pts;
        }

        static Vector3 Along(Vector3[] pts, float e)
        {
            float f = Mathf.Clamp01(e) * (pts.Length - 1);
            int i = Mathf.Min((int)f, pts.Length - 2);
            return Lerp(pts[i], pts[i + 1], f - i);
        }
    }
}
