// Stand-in-only pointer driver: what the engine's touch input module would send to a UI object.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UIInput
    {
        internal static GameObject s_over;
        static PointerEventData s_data;

        static UIInput() { Engine.Resetting += () => { s_data = null; s_over = null; }; }

        /// <summary>Press and release on go (enter, down, up, click, exit). False when go can't receive the pointer.</summary>
        public static bool Click(GameObject go)
        {
            var p = ScreenCenter(go);
            if (!PointerDown(go, p)) return false;
            PointerUp(go, p);
            return true;
        }

        /// <summary>Press at from, drag in a few steps to to, release there.</summary>
        public static bool Drag(GameObject go, Vector2 from, Vector2 to)
        {
            if (!PointerDown(go, from)) return false;
            int n = Mathf.Max(4, Mathf.CeilToInt((to - from).magnitude / 25f));
            for (int i = 1; i <= n; i++) Move(Vector2.Lerp(from, to, (float)i / n));
            PointerUp(go, to);
            return true;
        }

        public static bool PointerDown(GameObject go, Vector2 pos)
        {
            if (s_data != null) PointerUp(s_over, s_data.position);
            if (!Reachable(go)) return false;
            if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
            var es = EventSystem.current;
            // go gets the press without a raycast, so a graphic on top of it or a point outside
            // its rect does not stop it; Unity's input module presses whatever the raycast hits.
            var hit = new RaycastResult { gameObject = go, screenPosition = pos };
            // clickCount is always 1 here, whereas Unity counts quick repeated presses.
            var d = s_data = new PointerEventData(es)
            {
                pointerId = 0, position = pos, pressPosition = pos, eligibleForClick = true, clickCount = 1,
                clickTime = Time.unscaledTime, pointerCurrentRaycast = hit, pointerPressRaycast = hit, rawPointerPress = go,
            };
            s_over = go;
            for (var t = go.transform; t != null; t = t.parent)
            {
                d.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerEnterHandler);
            }
            d.pointerEnter = go;

            var sel = go.GetComponentInParent<Selectable>();
            if (es != null && (sel == null ? null : sel.gameObject) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, d);

            d.pointerPress = ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (d.pointerDrag != null) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.initializePotentialDrag);
            return true;
        }

        static void Move(Vector2 pos)
        {
            var d = s_data;
            if (d == null) return;
            // Hover is never updated while moving, so no enter or exit events are sent until
            // release; Unity's module sends them as the pointer crosses objects.
            d.delta = pos - d.position;
            d.position = pos;
            if (d.delta == Vector2.zero || d.pointerDrag == null) return;
            float thr = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
            if (!d.dragging && (!d.useDragThreshold || (pos - d.pressPosition).sqrMagnitude >= thr * thr))
            {
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true;
            }
            if (!d.dragging) return;
            if (d.pointerPress != d.pointerDrag)
            {
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
                d.eligibleForClick = false;
                d.pointerPress = null;
                d.rawPointerPress = null;
            }
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
        }

        /// <summary>Releases the held pointer at pos over go (up, click when still eligible, end drag, exit).</summary>
        public static void PointerUp(GameObject go, Vector2 pos)
        {
            var d = s_data;
            if (d == null) return;
            Move(pos);
            s_data = null;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            var up = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (d.pointerPress != null && d.pointerPress == up && d.eligibleForClick)
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
            if (d.pointerDrag != null && d.dragging)
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            d.dragging = false;
            d.pointerPress = d.rawPointerPress = d.pointerDrag = null;
            foreach (var h in d.hovered)
                ExecuteEvents.Execute(h, d, ExecuteEvents.pointerExitHandler);
            d.hovered.Clear();
            d.pointerEnter = null;
            s_over = null;
        }

        /// <summary>Whether a touch could hit go: active, not under a CanvasGroup blocking raycasts or a disabled GraphicRaycaster.</summary>
        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.blocksRaycasts) return false;
                if (g != null && g.enabled && g.ignoreParentGroups) break;
            }
            var c = go.GetComponentInParent<Canvas>();
            var r = c != null ? c.GetComponent<GraphicRaycaster>() : null;
            return r == null || r.enabled;
        }

        static Vector2 ScreenCenter(GameObject go)
        {
            if (go == null) return Vector2.zero;
            var rt = go.transform as RectTransform;
            var w = rt != null ? rt.TransformPoint(rt.rect.center) : go.transform.position;
            var c = go.GetComponentInParent<Canvas>();
            return RectTransformUtility.WorldToScreenPoint(c != null ? c.EventCamera : null, w);
        }
    }
}
