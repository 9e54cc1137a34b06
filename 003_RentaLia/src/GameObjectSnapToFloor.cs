using UnityEngine;

/// <summary>
/// Drops an object straight down onto the first surface below its box collider.
/// </summary>
public static class GameObjectSnapToFloor
{
	const float StartAbove = 0.05f;
	const float MaxDrop = 100f;

	/// <summary>
	/// Moves obj so the bottom of box rests on the nearest collider under it (obj's own colliders
	/// are skipped). Returns the object it landed on (its rigidbody's, if any), or null when there
	/// is nothing below.
	/// </summary>
	public static GameObject Snap(GameObject obj, BoxCollider box)
	{
		Bounds bounds = box.bounds;
		Vector3 origin = new Vector3(bounds.center.x, bounds.min.y + StartAbove, bounds.center.z);

		RaycastHit floor = new RaycastHit();
		bool found = false;
		foreach (RaycastHit hit in Physics.RaycastAll(origin, Vector3.down, MaxDrop))
		{
			if (hit.collider.transform.IsChildOf(obj.transform))
			{
				continue;
			}
			if (!found || hit.distance < floor.distance)
			{
				floor = hit;
				found = true;
			}
		}

		if (!found)
		{
			return null;
		}

		obj.transform.position += Vector3.up * (floor.point.y - bounds.min.y);
		return floor.rigidbody != null ? floor.rigidbody.gameObject : floor.collider.gameObject;
	}
}
