/*
 * Draws a ribbon mesh along a spline from startTime to finishTime, with its tail narrowing to
 * nothing over falloff.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class SplineDrawer : Graphic {
	public Spline spline;
	public float startTime;
	public float finishTime;
	public float falloff;
	public int totalSteps;

	public float width = 1.0f;

	protected override void OnPopulateMesh(VertexHelper vh){
		float start = Mathf.Max (0, startTime - falloff);
		float finish = finishTime - start;

		int steps = (int)Mathf.Max(1.0f, totalSteps * finish);

		float dt = finish / steps;

		vh.Clear ();
		UIVertex vertex = UIVertex.simpleVert;
		vertex.color = color;

		float t = 0;

		// Local-to-world length ratio of the first child, which scales both positions and widths.
		float scale = spline.transform.GetChild (0).localPosition.magnitude / (spline.transform.GetChild (0).position - spline.transform.position).magnitude;

		for (int i = 0; i <=  steps; i ++) {
			Vector3 pos = spline.GetPositionOnSpline (start + t) * scale;
			Vector3 tan = spline.GetTangentToSpline (start + t);

			// For example, with startTime 0.5 and falloff 0.2, the width factor is 0 at 0.3, 0.5
			// at 0.4, and 1 from 0.5 on.
			Vector3 offset = Vector3.Cross (tan, Vector3.forward) * scale * Mathf.Clamp (1 - (startTime - (start + t)) / falloff, 0, 1);

			vertex.position = pos + (offset * width);
			vh.AddVert (vertex);
			vertex.position = pos - (offset * width);
			vh.AddVert (vertex);

			t += dt;
		}

		// Adjacent vertex pairs form quads of two triangles, giving steps quads in all.
		for (int v = 0; v < steps * 2 - 1; v+=2) {
			vh.AddTriangle (v, v+1, v+2);
			vh.AddTriangle (v+2, v+1, v+3);
		}
	}
}
