// Stands in for UnityEngine.RectTransform: anchors, pivot and size as plain data (no layout).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_anchored, m_sizeDelta = new Vector2(100f, 100f);

        public RectTransform() { }

        Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                var a = new Vector2(Mathf.LerpUnclamped(m_anchorMin.x, m_anchorMax.x, m_pivot.x), Mathf.LerpUnclamped(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }
        internal override Vector3 GetLocalPosition() { var r = AnchorRef + m_anchored; return new Vector3(r.x, r.y, m_localPosition.z); }
        internal override void SetLocalPosition(Vector3 v) { m_anchored = new Vector2(v.x, v.y) - AnchorRef; m_localPosition.z = v.z; }
        internal override void CopyFrom(Transform s)
        {
            base.CopyFrom(s);
            if (s is RectTransform r) { m_anchorMin = r.m_anchorMin; m_anchorMax = r.m_anchorMax; m_pivot = r.m_pivot; m_anchored = r.m_anchored; m_sizeDelta = r.m_sizeDelta; }
            else m_anchored = new Vector2(s.m_localPosition.x, s.m_localPosition.y);
        }

        public Vector2 anchoredPosition { get => m_anchored; set { m_anchored = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 offsetMin
        {
            get => m_anchored - Vector2.Scale(m_sizeDelta, m_pivot);
            set { var d = value - offsetMin; m_sizeDelta -= d; m_anchored += Vector2.Scale(d, Vector2.one - m_pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_anchored + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set { var d = value - offsetMax; m_sizeDelta += d; m_anchored += Vector2.Scale(d, m_pivot); }
        }
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-Vector2.Scale(m_pivot, size), size);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = m_sizeDelta;
            s[i] = size - ParentRect.size[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            var v = m_anchorMin; v[i] = a; m_anchorMin = v;
            v = m_anchorMax; v[i] = a; m_anchorMax = v;
            var s = m_sizeDelta; s[i] = size; m_sizeDelta = s;
            var p = m_anchored; p[i] = end ? -inset - size * (1f - m_pivot[i]) : inset + size * m_pivot[i]; m_anchored = p;
        }
    }
}
