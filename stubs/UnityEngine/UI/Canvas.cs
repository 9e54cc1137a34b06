// Stands in for UnityEngine.Canvas, CanvasGroup, RectTransformUtility and Font (nothing drawn).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        float m_scale = 1f;

        public float scaleFactor { get => m_scale; set { m_scale = value; FitRoot(); } }
        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        internal Camera EventCamera => renderMode == RenderMode.ScreenSpaceOverlay || (renderMode == RenderMode.ScreenSpaceCamera && worldCamera == null) ? null : worldCamera;

        /// <summary>
        /// The canvas is fitted only when it is enabled or when scaleFactor changes. Unity keeps a
        /// root overlay canvas fitted as the screen size or render mode changes.
        /// </summary>
        void OnEnable() => FitRoot();

        /// A root screen-space overlay canvas covers the screen: its rect is the screen size over the scale factor.
        internal void FitRoot()
        {
            if (renderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas || !(transform is RectTransform rt)) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / m_scale;
            rt.localScale = new Vector3(m_scale, m_scale, m_scale);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        /// Rebuilds the geometry of every dirty graphic.
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public class Font : Object
    {
        public int fontSize;
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, -100f) : cam.ScreenPointToRay(screenPoint).origin;
            var dir = cam == null ? Vector3.forward : cam.ScreenPointToRay(screenPoint).direction;
            var n = rect.rotation * Vector3.back;
            float den = Vector3.Dot(dir, n);
            if (Mathf.Approximately(den, 0f)) return false;
            float t = Vector3.Dot(rect.position - origin, n) / den;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
    }
}
