/*
 * Pre-fills GameWorld's track-piece caches from their matching prefab arrays, then initializes
 * four single scenery caches, then raises a static flag. All of it runs in one Start call, in that
 * order. Every cache made here hangs under one new parent transform. Each call passes false to
 * Initialize, so these caches do not reparent copies on Recycle.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs in "BackgroundLoadingScene": fills the caches of the four environments that GameWorld
/// leaves empty at start, and the caches it only makes, then reports that loading is complete.
/// </summary>
public class BackgroundLoader : MonoBehaviour
{
	/// <summary>
	/// Set only at the very end of Start and never cleared here, so it stays true after the first
	/// load.
	/// </summary>
	public static bool IsLoadingComplete;
	
	public GameObject JungleWaterfallPrefab;
	public GameObject PatagoniaPillarPrefab;
	public GameObject ForestLoadingGapPrefab;
	
	/// <summary>
	/// Parent for every cache object FillCaches creates; it must be assigned before the first
	/// FillCaches call.
	/// </summary>
	private Transform cachesTransform;
	
	void Start()
	{
		GameWorld world = GameWorld.Instance;
		cachesTransform = new GameObject("BackgroundCachesTransform").transform;
		
		// The same initial sizes as GameWorld gives the first environment.
		FillCaches(world.StraightCaches, world.StraightPrefabs, 4);
		FillCaches(world.CornerRightCaches, world.CornerRightPrefabs, 1);
		FillCaches(world.CornerLeftCaches, world.CornerLeftPrefabs, 1);
		FillCaches(world.IntersectionCaches, world.IntersectionPrefabs, 1);
		FillCaches(world.JumpCaches, world.JumpPrefabs, 3);
		FillCaches(world.SlideCaches, world.SlidePrefabs, 2);
		FillCaches(world.ForcedSlideCaches, world.ForcedSlidePrefabs, 2);
		FillCaches(world.GapCaches, world.GapPrefabs, 1);
		FillCaches(world.RunningLogCaches, world.RunningLogPrefabs, 1);
		FillCaches(world.GullyStraightCaches, world.GullyStraightPrefabs, 4);
		FillCaches(world.GullyStraight2Caches, world.GullyStraight2Prefabs, 4);
		FillCaches(world.GullyRightCaches, world.GullyRightPrefabs, 2);
		FillCaches(world.GullyLeftCaches, world.GullyLeftPrefabs, 2);
		FillCaches(world.GullyIntersectionCaches, world.GullyIntersectionPrefabs, 2);
		FillCaches(world.GullyJumpAndSlideCaches, world.GullyJumpAndSlidePrefabs, 2);
		FillCaches(world.EdgeLeftCaches, world.EdgeLeftPrefabs, 2);
		FillCaches(world.EdgeRightCaches, world.EdgeRightPrefabs, 2);
		FillCaches(world.StageChangeCaches, world.StageChangePrefabs, 2);
		FillCaches(world.StampedeCaches, world.StampedePrefabs, 1);
		FillCaches(world.InclineStartCaches, world.InclineStartPrefabs, 1);
		FillCaches(world.InclineEndCaches, world.InclineEndPrefabs, 1);
		FillCaches(world.InclineCaches, world.InclinePrefabs, 2);
		FillCaches(world.InclineLeftCaches, world.InclineLeftPrefabs, 1);
		FillCaches(world.InclineRightCaches, world.InclineRightPrefabs, 1);
		FillCaches(world.GullyExitCaches, world.GullyExitPrefabs, 1);
		FillCaches(world.GiantRockCaches, world.GiantRockPrefabs, 8);
		FillCaches(world.TripCaches, world.TripPrefabs, 1);
		FillCaches(world.DuneCaches, world.DunePrefabs, 2);
		FillCaches(world.TreesCaches, world.TreesPrefabs, 2);
		FillCaches(world.BaseJumpStartCaches, world.BaseJumpStartPrefabs, 1);
		FillCaches(world.BaseJumpEndCaches, world.BaseJumpEndPrefabs, 1);
		FillCaches(world.BaseJumpStraightCaches, world.BaseJumpStraightPrefabs, 3);
		FillCaches(world.BaseJumpWaterfallCaches, world.BaseJumpWaterfallPrefabs, 1);
		FillCaches(world.BaseJumpDoubleCaches, world.BaseJumpDoublePrefabs, 1);
		FillCaches(world.BaseJumpDouble2Caches, world.BaseJumpDouble2Prefabs, 1);
		FillCaches(world.RiverCaches, world.RiverPrefabs, 1);
		FillCaches(world.River2Caches, world.River2Prefabs, 1);
		FillCaches(world.RiverStartCaches, world.RiverStartPrefabs, 1);
		FillCaches(world.RiverEndCaches, world.RiverEndPrefabs, 1);
		FillCaches(world.RiverCrocLeftCaches, world.RiverCrocLeftPrefabs, 1);
		FillCaches(world.RiverCrocRightCaches, world.RiverCrocRightPrefabs, 1);
		FillCaches(world.RiverOverheadCaches, world.RiverOverheadPrefabs, 1);
		
		// Unlike the arrays, these caches must already exist on the world, since Initialize is
		// called on them directly; the waterfall prefab comes from the world rather than this
		// component.
		world.JungleWaterfallCache.Initialize(JungleWaterfallPrefab, 1, false);
		world.ForestPlatformWaterfallCache.Initialize(world.ForestPlatformWaterfallPrefab, 1, false);
		world.PatagoniaPillarCache.Initialize(PatagoniaPillarPrefab, 1, false);
		world.ForestLoadingGapCache.Initialize(ForestLoadingGapPrefab, 1, false);
		
		// Raised only after every cache above is filled, and only if none of the steps threw, so a
		// reader polling the flag never sees a half-filled world.
		IsLoadingComplete = true;
		Debug.Log("Background loading complete");
	}
	
	/// <summary>
	/// Creates a cache only for a slot that is still null and has a prefab, so running it twice
	/// adds nothing. Slot 0 is always skipped, and prefabs must be at least as long as caches.
	/// Example: with five slots, slot 2 already filled and prefab 4 null, only slots 1 and 3 get
	/// caches.
	/// </summary>
	void FillCaches(PrefabCache[] caches, GameObject[] prefabs, int initialSize)
	{
		for( int i = 1; i < caches.Length; i++ )
		{
			if( caches[i] == null && prefabs[i] != null )
			{
				GameObject cacheGameObject = new GameObject("Cache-" + prefabs[i].name);
				cacheGameObject.transform.parent = cachesTransform;
				caches[i] = cacheGameObject.AddComponent<PrefabCache>();
				caches[i].Initialize(prefabs[i], initialSize, false);
				// Snapshot of the copies the cache was created with, taken before any Spawn
				// dequeues them.
				caches[i].InitialObjects = new List<GameObject>(caches[i].PrefabQueue);
			}
		}
	}
}
