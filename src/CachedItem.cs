using UnityEngine;

/// <summary>
/// Scenery spawned from a PrefabCache beside a platform; the platform hands it back to its cache
/// when it is recycled.
/// </summary>
public class CachedItem : MonoBehaviour
{
	public PrefabCache ParentCache;
	
	public Transform ItemTransform
	{
		get { return transform; }
	}
}
