// Stands in for UnityEngine.UI layout, CanvasScaler and GraphicRaycaster: plain stacking and rect hit tests, no rendering.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayout();
    }

    /// Stacks the active children (LayoutElement.ignoreLayout excluded) from the top or left edge, each at its preferred size.
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        protected abstract bool Vertical { get; }

        /// <summary>
        /// Unlike Unity, padding, child alignment, child-size control and flexible sizes are
        /// ignored; each child takes its preferred size, raised to its minimum, or else keeps its
        /// current size.
        /// </summary>
        public override void SetLayout()
        {
            float pos = 0f;
            foreach (Transform t in transform)
            {
                if (!(t is RectTransform rt) || !t.gameObject.activeSelf) continue;
                var le = t.GetComponent<LayoutElement>();
                if (le != null && le.enabled && le.ignoreLayout) continue;
                float size = Vertical ? rt.rect.height : rt.rect.width;
                if (le != null && le.enabled)
                {
                    float pref = Vertical ? le.preferredHeight : le.preferredWidth;
                    if (pref >= 0) size = pref;
                    size = Mathf.Max(size, Vertical ? le.minHeight : le.minWidth);
                }
                rt.SetInsetAndSizeFromParentEdge(Vertical ? RectTransform.Edge.Top : RectTransform.Edge.Left, pos, size);
                pos += size + spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool Vertical => true; }

    public static class LayoutRebuilder
    {
        /// Lays out rect's group and the chain of groups above it, at once rather than at the end of the frame.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            var own = rect.GetComponent<LayoutGroup>();
            if (own != null && own.isActiveAndEnabled) own.SetLayout();
            for (var t = rect.parent; t != null; t = t.parent)
            {
                var g = t.GetComponent<LayoutGroup>();
                if (g == null || !g.isActiveAndEnabled) break;
                g.SetLayout();
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;

        /// The scale the canvas gets: with ScaleWithScreenSize, the log-space blend of the width and height ratios.
        public float ComputedScale
        {
            get
            {
                // ConstantPhysicalSize also returns scaleFactor here, while Unity derives that
                // scale from the screen DPI; Unity's Expand and Shrink match modes are absent too.
                if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
                float w = Mathf.Log(Screen.width / referenceResolution.x, 2), h = Mathf.Log(Screen.height / referenceResolution.y, 2);
                return Mathf.Pow(2, Mathf.Lerp(w, h, matchWidthOrHeight));
            }
        }

        void Apply() { var c = GetComponent<Canvas>(); if (c != null && c.isRootCanvas) c.scaleFactor = ComputedScale; }
        protected virtual void OnEnable() => Apply();
        protected virtual void Update() => Apply();
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c != null ? c.EventCamera : null; } }

        /// Every raycast-target graphic of this canvas under the point, topmost (last in hierarchy order) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !isActiveAndEnabled) return;
            var cam = eventCamera;
            var hits = new List<Graphic>();
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || g.rectTransform == null || g.canvas != canvas) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam) && g.Raycast(eventData.position, cam))
                    hits.Add(g);
            }
            for (int i = hits.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult { gameObject = hits[i].gameObject, module = this, depth = i, index = resultAppendList.Count, screenPosition = eventData.position });
        }
    }
}
