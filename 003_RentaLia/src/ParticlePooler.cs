using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses particle effect instances. A spawned effect goes back to its pool when it is deactivated
/// (PSDespawnOnDone does that once its particles are done). Each prefab has at most poolSize live
/// instances; a spawn beyond that gives nothing.
/// </summary>
public class ParticlePooler : MonoBehaviour
{
	static ParticlePooler instance;

	public int poolSize = 8;

	readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

	/// <summary>
	/// The pooler in the scene, or a new one when there is none.
	/// </summary>
	public static ParticlePooler Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<ParticlePooler>();
				if (instance == null)
				{
					instance = new GameObject("ParticlePooler").AddComponent<ParticlePooler>();
				}
			}
			return instance;
		}
	}

	public GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject spawned;
		Spawn(prefab, pos, rot, out spawned);
		return spawned;
	}

	public bool Spawn(GameObject prefab, Vector3 pos, Quaternion rot, out GameObject spawned)
	{
		spawned = null;
		List<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool))
		{
			pool = new List<GameObject>();
			pools[prefab] = pool;
		}
		pool.RemoveAll(obj => obj == null);

		foreach (GameObject obj in pool)
		{
			if (!obj.activeSelf)
			{
				spawned = obj;
				break;
			}
		}

		if (spawned == null)
		{
			if (pool.Count >= poolSize)
			{
				return false;
			}
			spawned = (GameObject)Instantiate(prefab, transform, false);
			pool.Add(spawned);
		}

		spawned.transform.position = pos;
		spawned.transform.rotation = rot;
		spawned.SetActive(true);
		foreach (ParticleSystem ps in spawned.GetComponentsInChildren<ParticleSystem>())
		{
			ps.Play();
		}
		return true;
	}
}
