using UnityEngine;

public class Adventurer : MonoBehaviour
{
	public enum MovementState
	{
		Running,
		Jumping,
		Sliding,
		Falling,
		Crashing,
		Dead,
		Paragliding,
		Parachuting
	}
	
	public delegate void AdventurerEventHandler();
	public delegate void TurnEventHandler(InputManager.SwipeDirection direction, bool isGully);
	public delegate void PlatformEventHandler(PlatformPiece platformPiece);
	public delegate void PivotEventHandler(Transform pivotTransform);
	public delegate void BoostEventHandler(bool isParaglider);
	
	public static event TurnEventHandler beginTurn;
	public static event AdventurerEventHandler beginJump;
	public static event AdventurerEventHandler beginFall;
	public static event AdventurerEventHandler beginCrash;
	public static event PlatformEventHandler platformBroken;
	public static event AdventurerEventHandler enterSlideBox;
	public static event PlatformEventHandler enterTurnTrigger;
	public static event AdventurerEventHandler enterInclineStart;
	public static event PivotEventHandler exitInclineStart;
	public static event PivotEventHandler enterInclineEnd;
	public static event AdventurerEventHandler enterBaseJumpStart;
	public static event PivotEventHandler exitBaseJumpStart;
	public static event PivotEventHandler enterBaseJumpEnd;
	public static event PivotEventHandler exitBaseJumpEnd;
	public static event AdventurerEventHandler enterRiverStart;
	public static event AdventurerEventHandler exitRiverStart;
	public static event AdventurerEventHandler enterRiverEnd;
	public static event AdventurerEventHandler enterLoadingGap;
	public static event AdventurerEventHandler enterGully;
	public static event AdventurerEventHandler exitGully;
	public static event AdventurerEventHandler beginTrip;
	public static event AdventurerEventHandler beginEaten;
	public static event BoostEventHandler boostEnabled;
	public static event AdventurerEventHandler boostFading;
	public static event AdventurerEventHandler boostDisabled;
	public static event AdventurerEventHandler death;
	public static event AdventurerEventHandler spiritOfAdventureEnabled;
	
	public static Adventurer Instance;
	public static Transform AdventurerTransform;
	
	public MovementState movementState;
	public Transform CurrentAdventurerMesh;
	
	public bool IsAutorunEnabled;
	public bool IsSpiritOfAdventureActive;
	
	public GameObject AdventurerMeshPrefab;
	
	public void Reset() {}
	public void BeginCrash() {}
	public void BeginFall() {}
	public void EndParachuting() {}
	public void DetatchObjects() {}
	public void BeginParaglide(bool isSuper) {}
}
