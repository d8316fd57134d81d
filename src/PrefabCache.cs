using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pool of inactive copies of one prefab. Spawn hands out a copy, made new when the pool is
/// empty; Recycle takes it back.
/// </summary>
public class PrefabCache : MonoBehaviour
{
	public GameObject Prefab;
	public Transform CacheTransform;
	public Queue<GameObject> PrefabQueue = new Queue<GameObject>();
	public List<GameObject> InitialObjects;
	
	// When set, Recycle also puts the copy back under the cache's transform.
	private bool isReturnedUnderCache;
	
	public void Initialize(GameObject prefab, int initialCount, bool returnsUnderCache)
	{
		Prefab = prefab;
		isReturnedUnderCache = returnsUnderCache;
		
		// A cache made with new has no object of its own, so it gets one to hold its copies.
		if( gameObject != null )
		{
			CacheTransform = transform;
		}
		else
		{
			CacheTransform = new GameObject("Cache-" + prefab.name).transform;
		}
		
		for( int i = 0; i < initialCount; i++ )
		{
			PrefabQueue.Enqueue(CreateCopy());
		}
	}
	
	GameObject CreateCopy()
	{
		GameObject copy = Instantiate(Prefab) as GameObject;
		copy.SetActiveRecursively(false);
		copy.transform.parent = CacheTransform;
		return copy;
	}
	
	public GameObject Spawn()
	{
		GameObject spawned = PrefabQueue.Count > 0 ? PrefabQueue.Dequeue() : CreateCopy();
		spawned.SetActiveRecursively(true);
		return spawned;
	}
	
	public void Recycle(GameObject recycled)
	{
		recycled.SetActiveRecursively(false);
		if( isReturnedUnderCache )
		{
			recycled.transform.parent = CacheTransform;
		}
		PrefabQueue.Enqueue(recycled);
	}
}
