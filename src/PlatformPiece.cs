using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One piece of the track. ConnectionTransforms[0] is its entry; a straight's [1] is its exit, and
/// a corner or intersection has its left exit at x &lt; 0 and its right exit at x &gt; 0. GameWorld
/// links the pieces; the runner reads the one under him.
/// </summary>
public class PlatformPiece : MonoBehaviour
{
	public enum PlatformType
	{
		Straight,
		StraightNoCoins,
		CornerLeft,
		CornerRight,
		Intersection,
		Jump,
		Gap,
		Slide,
		ForcedSlide,
		RunningLog,
		Trip,
		Stampede,
		SlideAndJump,
		LedgeLeft,
		LedgeRight,
		Incline,
		InclineLedgeLeft,
		InclineLedgeRight,
		Divider,
		BaseJumpStraight,
		RiverCrocLeft,
		RiverCrocRight,
		RiverOverhead
	}
	
	public PlatformType PieceType;
	public Transform[] ConnectionTransforms;
	
	public PlatformPiece NextPiece;
	public PlatformPiece LeftPiece;
	public PlatformPiece RightPiece;
	public PlatformPiece PreviousPiece;
	
	public PrefabCache ParentCache;
	
	public GameObject BridgeGameObject;
	public Animation BridgeAnimation;
	public GameObject TrackGameObject;
	
	public bool IsInclineStart;
	public bool HasTobboganBridge;
	public bool CanHaveEagleCoin;
	
	public GameObject UnbrokenObject;
	public GameObject BrokenObject;
	public GameObject ExplodingObject;
	
	public BoxCollider[] BoxColliders = new BoxCollider[0];
	
	public PowerUp AttachedPowerUp;
	
	public List<CachedItem> CachedItems;
	public List<GameObject> DistanceMarkers;
	
	public Transform PlatformTransform
	{
		get { return transform; }
	}
	
	void Awake()
	{
		BoxColliders = GetComponentsInChildren<BoxCollider>(true);
	}
	
	public void AddCachedItem(CachedItem cachedItem)
	{
		if( CachedItems == null )
		{
			CachedItems = new List<CachedItem>();
		}
		CachedItems.Add(cachedItem);
	}
	
	public void AddDistanceMarker(GameObject distanceMarker)
	{
		if( DistanceMarkers == null )
		{
			DistanceMarkers = new List<GameObject>();
		}
		DistanceMarkers.Add(distanceMarker);
	}
}
