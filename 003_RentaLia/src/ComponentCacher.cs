using System.Collections.Generic;
using UnityEngine;
using DestructibleStructure;

/// <summary>
/// Per-type registries keyed by GameObject instance id, so collision code finds towers, blocks,
/// balls and playbacks without GetComponent. Owners register themselves when they wake; entries
/// whose object has been destroyed are dropped on lookup.
/// </summary>
public static class ComponentCacher
{
	static readonly Dictionary<int, DestructibleTower> towers = new Dictionary<int, DestructibleTower>();
	static readonly Dictionary<int, Block> blocks = new Dictionary<int, Block>();
	static readonly Dictionary<int, PlayerBall> balls = new Dictionary<int, PlayerBall>();
	static readonly Dictionary<int, PhysicsPlayback> playbacks = new Dictionary<int, PhysicsPlayback>();

	public static int UnityObj2ID(Object obj)
	{
		return obj.GetInstanceID();
	}

	public static void RegisterDestructibleTower(int id, DestructibleTower tower)
	{
		towers[id] = tower;
	}

	/// <summary>
	/// Tower blocks and loose blocks both register here.
	/// </summary>
	public static void RegisterBlock(int id, Block block)
	{
		blocks[id] = block;
	}

	public static void RegisterPlayerBall(int id, PlayerBall ball)
	{
		balls[id] = ball;
	}

	public static void RegisterPhysicsPlayback(int id, PhysicsPlayback playback)
	{
		playbacks[id] = playback;
	}

	public static void Unregister(int id)
	{
		towers.Remove(id);
		blocks.Remove(id);
		balls.Remove(id);
		playbacks.Remove(id);
	}

	public static bool GetDestructibleTower(int id, out DestructibleTower tower)
	{
		return Get(towers, id, out tower);
	}

	public static bool GetBlock(int id, out Block block)
	{
		return Get(blocks, id, out block);
	}

	/// <summary>
	/// Fails for a loose block.
	/// </summary>
	public static bool GetDestructibleTowerBlock(int id, out DestructibleTowerBlock block)
	{
		Block found;
		Get(blocks, id, out found);
		block = found as DestructibleTowerBlock;
		return block != null;
	}

	public static bool GetPlayerBall(int id, out PlayerBall ball)
	{
		return Get(balls, id, out ball);
	}

	public static bool HasPlayerBall(int id)
	{
		PlayerBall ball;
		return Get(balls, id, out ball);
	}

	public static bool GetPhysicsPlayback(int id, out PhysicsPlayback playback)
	{
		return Get(playbacks, id, out playback);
	}

	static bool Get<T>(Dictionary<int, T> registry, int id, out T value) where T : Object
	{
		if (registry.TryGetValue(id, out value))
		{
			if (value != null)
			{
				return true;
			}
			registry.Remove(id);
		}
		value = null;
		return false;
	}
}
