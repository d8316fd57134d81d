/*
 * Runs the player character for one run at a time. Reset starts a run, and each fixed step applies
 * tilt, the jump arc and the slide timer, then the boost countdown, then tracking of the piece
 * underneath. The piece tracker raises the enter and exit events and judges each obstacle once,
 * and a failed judgement goes through BeginCrash or BeginFall. After a short delay Die tries the
 * Spirit of Adventure, then a chopper, then ends the run. Swipes and double taps arrive through
 * InputManager events, and counts, distance and objectives are read and written on
 * GameState.Instance.
 */
using UnityEngine;

/// <summary>
/// The runner. He stays at the origin facing +z while GameWorld moves the track toward him; every
/// fixed step he reads the piece under him, judges its obstacle when its middle reaches him, and
/// raises the events GameWorld listens to. He also owns the boosts, the paraglider, the rescues
/// and the end of the run.
/// </summary>
public class Adventurer : MonoBehaviour
{
	/// <summary>
	/// Dead, Crashing and Falling stop FixedUpdate and swipes alike. Paragliding and Parachuting
	/// still count as collecting.
	/// </summary>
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
	
	/// <summary>
	/// The events are static, so listeners need no reference to the runner. Every raise checks for
	/// null first, so a run works with no listeners at all.
	/// </summary>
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
	
	/// <summary>
	/// Awake sets both statics, so the most recently awakened runner is the one others reach.
	/// </summary>
	public static Adventurer Instance;
	public static Transform AdventurerTransform;
	
	// Dead until the first run starts, so nothing moves on the menus.
	public MovementState movementState = MovementState.Dead;
	public Transform CurrentAdventurerMesh;
	
	public bool IsSpiritOfAdventureActive;
	
	private const float LateralSpeed = 6f;
	private const float TrackHalfWidth = 1.6f;
	private const float DividerHalfWidth = 0.5f;
	// Half the width of a corner, the widest piece.
	private const float TurnPieceHalfWidth = 4.5f;
	private const float JumpTime = 0.7f;
	private const float JumpHeight = 2f;
	private const float SlideTime = 0.8f;
	private const float DeathDelay = 0.5f;
	private const float ChopperWaitTime = 2f;
	private const float SuperChopperWaitTime = 4f;
	private const float SpiritOfAdventureTime = 3f;
	private const float AnimalsChaseTime = 15f;
	private const float ParagliderDistance = 750f;
	private const float SuperParagliderDistance = 1500f;
	// The runner's body, for what he takes on his way: from his feet to this height.
	private const float BodyHeight = 1.8f;
	/// <summary>
	/// At one fixed step of 0.02 s, three steps without a piece is about 0.06 s before he falls.
	/// </summary>
	private const int MissingPieceSteps = 3;
	
	/// <summary>
	/// Entry i pairs with SaveKey.SingleScore0 + i, so the seven targets need seven consecutive
	/// save keys in the same order.
	/// </summary>
	private static readonly long[] SingleScoreTargets = { 10000, 50000, 100000, 500000, 1000000, 5000000, 10000000 };
	/// <summary>
	/// Paired in the same way with TotalCoins0 + i across four consecutive keys.
	/// </summary>
	private static readonly long[] TotalCoinsTargets = { 1000, 10000, 100000, 500000 };
	
	private GameObject adventurerMeshPrefab;
	
	private PlatformPiece currentPiece;
	private PlatformPiece lastPiece;
	/// <summary>
	/// The piece last judged, so a piece that stays under him for many steps is judged only once.
	/// </summary>
	private PlatformPiece judgedPiece;
	/// <summary>
	/// The corner he already turned on. It blocks a second turn there, and it keeps him from
	/// entering the corner again when the turn brings its entry back level with him.
	/// </summary>
	private PlatformPiece turnedPiece;
	/// <summary>
	/// The piece he died on, or the one before it, which Die and Rescue hand to GameWorld to resume
	/// from.
	/// </summary>
	private PlatformPiece deathPiece;
	private int stepsWithoutPiece;
	
	/// <summary>
	/// Shared by the jump and the slide, which exclude each other, and set back to zero when either
	/// starts.
	/// </summary>
	private float actionTimer;
	private bool hasDoubleJumped;
	
	private bool isBoostActive;
	private bool isBoostFading;
	private bool isParagliding;
	private float boostLength;
	/// <summary>
	/// Both are in distance units; the boost ends once GameState's CurrentDistance reaches
	/// boostEndDistance.
	/// </summary>
	private float boostEndDistance;
	
	/// <summary>
	/// At -1 the magnet is off, since Time.time is never negative.
	/// </summary>
	private float coinMagnetEndTime = -1f;
	
	private bool hasTripped;
	private float animalsChaseEndTime;
	
	private bool isWaitingForChopper;
	private bool isSuperChopper;
	
	/// <summary>
	/// Set by any collected power-up other than the golden grub, and it rules out the no-power-up
	/// objectives at the end of the run.
	/// </summary>
	private bool usedPowerUp;
	
	public bool IsAutorunEnabled
	{
		// Any boost, paraglider included, counts as autorun: obstacles are skipped and corners are
		// turned automatically.
		get { return isBoostActive; }
	}
	
	public bool IsCoinMagnetActive
	{
		get { return Time.time < coinMagnetEndTime; }
	}
	
	/// <summary>
	/// True while the runner can take coins and power-ups.
	/// </summary>
	public bool IsCollecting
	{
		get
		{
			// Running, Jumping, Sliding, Paragliding and Parachuting all count as collecting.
			return movementState != MovementState.Dead && movementState != MovementState.Crashing &&
			       movementState != MovementState.Falling;
		}
	}
	
	public GameObject AdventurerMeshPrefab
	{
		get { return adventurerMeshPrefab; }
		// Each assignment instantiates the prefab as a child at his origin with no rotation, and
		// that instance becomes CurrentAdventurerMesh.
		set
		{
			adventurerMeshPrefab = value;
			GameObject mesh = Instantiate(value) as GameObject;
			mesh.transform.parent = transform;
			mesh.transform.localPosition = Vector3.zero;
			mesh.transform.localRotation = Quaternion.identity;
			CurrentAdventurerMesh = mesh.transform;
			Debug.Log("Runner is now " + value.name);
		}
	}
	
	void Awake()
	{
		Instance = this;
		AdventurerTransform = transform;
	}
	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled runner gets no input and no
	/// power-up notices.
	/// </summary>
	void OnEnable()
	{
		InputManager.swipe += OnSwipe;
		InputManager.doubleTap += OnDoubleTap;
		PowerUp.Collected += OnPowerUpCollected;
	}
	
	void OnDisable()
	{
		InputManager.swipe -= OnSwipe;
		InputManager.doubleTap -= OnDoubleTap;
		PowerUp.Collected -= OnPowerUpCollected;
	}
	
	public void Reset()
	{
		// CancelInvoke drops any Die, EndRun or EndSpiritOfAdventure still pending from the last
		// run, so none of them fires into the new one.
		CancelInvoke();
		movementState = MovementState.Running;
		transform.localPosition = Vector3.zero;
		IsSpiritOfAdventureActive = false;
		currentPiece = null;
		lastPiece = null;
		judgedPiece = null;
		turnedPiece = null;
		deathPiece = null;
		stepsWithoutPiece = 0;
		actionTimer = 0f;
		hasDoubleJumped = false;
		isBoostActive = false;
		isBoostFading = false;
		isParagliding = false;
		coinMagnetEndTime = -1f;
		hasTripped = false;
		animalsChaseEndTime = Time.time + AnimalsChaseTime;
		isWaitingForChopper = false;
		usedPowerUp = false;
	}
	
	void FixedUpdate()
	{
		// A dying runner neither moves nor tracks pieces, so he cannot fall or crash a second time
		// while the death delay runs.
		if( GameWorld.Instance == null || movementState == MovementState.Dead ||
		    movementState == MovementState.Crashing || movementState == MovementState.Falling )
		{
			return;
		}
		
		Vector3 position = transform.localPosition;
		// In a fixed step Time.deltaTime equals the fixed step, so full tilt at 0.02 s moves him
		// 0.12 sideways, clamped to ±1.6.
		position.x = Mathf.Clamp(position.x + InputManager.Tilt * LateralSpeed * Time.deltaTime, -TrackHalfWidth, TrackHalfWidth);
		
		if( movementState == MovementState.Jumping )
		{
			actionTimer += Time.deltaTime;
			float jumpRatio = actionTimer / JumpTime;
			if( jumpRatio >= 1f )
			{
				movementState = MovementState.Running;
				position.y = 0f;
			}
			else
			{
				// This is a parabola 4·h·r·(1−r), which is 0 at both ends and peaks at h = 2 when
				// r = 0.5 (0.35 s in). At r = 0.25 it gives 1.5.
				position.y = 4f * JumpHeight * jumpRatio * (1f - jumpRatio);
			}
		}
		else if( movementState == MovementState.Sliding )
		{
			actionTimer += Time.deltaTime;
			// Slide already put him at y = 0, so only the timer matters here.
			if( actionTimer >= SlideTime )
			{
				movementState = MovementState.Running;
			}
		}
		transform.localPosition = position;
		
		// The boost is updated before the piece, so a boost that ends on this step no longer
		// shields him when a piece is judged.
		UpdateBoost();
		UpdatePiece();
	}
	
	void UpdateBoost()
	{
		if( !isBoostActive )
		{
			return;
		}
		
		float remaining = boostEndDistance - GameState.Instance.CurrentDistance;
		// Fading starts once a fifth of the length remains: a 180 m boost fades with 36 m to go.
		if( !isBoostFading && remaining <= 0.2f * boostLength )
		{
			isBoostFading = true;
			if( boostFading != null )
			{
				boostFading();
			}
		}
		
		if( remaining <= 0f )
		{
			isBoostActive = false;
			isBoostFading = false;
			// Only a paraglide changed the movement state, so only a paraglide puts him back to
			// Running.
			if( isParagliding )
			{
				isParagliding = false;
				movementState = MovementState.Running;
			}
			Debug.Log("Boost over");
			if( boostDisabled != null )
			{
				boostDisabled();
			}
		}
	}
	
	void UpdatePiece()
	{
		PlatformPiece piece = GameWorld.Instance.GetNearestPlatformToPlayer();
		// GameWorld looks along z only; a piece on a side branch far beside him is not under him.
		if( piece != null && !IsBeside(piece) )
		{
			piece = null;
		}
		// The old piece gets its exit events before the new one gets its enter events, and the old
		// one is kept as lastPiece for deaths that happen over empty track.
		if( piece != currentPiece )
		{
			if( currentPiece != null )
			{
				ExitPiece(currentPiece);
				lastPiece = currentPiece;
			}
			currentPiece = piece;
			// The turn puts the corner's entry level with him, so he meets it again after the
			// turn; that is not a new piece.
			if( piece != null && piece != turnedPiece )
			{
				EnterPiece(piece);
			}
		}
		
		if( piece == null )
		{
			// Right after a turn the next piece may start a little ahead; while parachuting the
			// pieces fall past him.
			if( movementState != MovementState.Parachuting && (lastPiece == null || lastPiece != turnedPiece) )
			{
				stepsWithoutPiece++;
				if( stepsWithoutPiece >= MissingPieceSteps )
				{
					Debug.Log("Runner ran off the track");
					BeginFall();
				}
			}
			return;
		}
		stepsWithoutPiece = 0;
		
		// The obstacle is judged when the middle of the piece reaches him.
		if( judgedPiece != piece && piece.transform.position.z <= 0f && IsCollecting )
		{
			judgedPiece = piece;
			Judge(piece);
		}
	}
	
	/// <summary>
	/// The span between the entry and exit x values, widened by 4.5 on each side, must contain x =
	/// 0. For example, entry 10 and exit 12 give 5.5 to 16.5, which is not beside him.
	/// </summary>
	static bool IsBeside(PlatformPiece piece)
	{
		float entryX = piece.ConnectionTransforms[0].position.x;
		float exitX = piece.ConnectionTransforms[1].position.x;
		return Mathf.Min(entryX, exitX) - TurnPieceHalfWidth <= 0f && Mathf.Max(entryX, exitX) + TurnPieceHalfWidth >= 0f;
	}
	
	static bool IsTurnPiece(PlatformPiece piece)
	{
		return piece.PieceType == PlatformPiece.PlatformType.CornerLeft ||
		       piece.PieceType == PlatformPiece.PlatformType.CornerRight ||
		       piece.PieceType == PlatformPiece.PlatformType.Intersection;
	}
	
	void EnterPiece(PlatformPiece piece)
	{
		Debug.Log("Runner on " + piece.name);
		
		if( IsTurnPiece(piece) )
		{
			if( enterTurnTrigger != null )
			{
				enterTurnTrigger(piece);
			}
			// With autorun GameWorld picks the way itself.
			if( IsAutorunEnabled )
			{
				// The swipe direction is always Left here, since GameWorld's handler chooses the
				// way during autorun.
				Turn(InputManager.SwipeDirection.Left);
			}
		}
		
		if( piece.PieceType == PlatformPiece.PlatformType.ForcedSlide && enterSlideBox != null )
		{
			enterSlideBox();
		}
		
		// The exit connection is the pivot passed to every pivot event.
		Transform pivot = piece.ConnectionTransforms[1];
		switch( piece.tag )
		{
			case "Enter":
				Raise(enterGully);
				break;
			case "Exit":
				Raise(exitGully);
				break;
			case "Start":
				Raise(enterInclineStart);
				break;
			case "BaseStart":
				Raise(enterBaseJumpStart);
				break;
			case "Loading":
				Raise(enterLoadingGap);
				break;
			case "RiverStart":
				Raise(enterRiverStart);
				break;
			case "RiverEnd":
				Raise(enterRiverEnd);
				break;
			case "InclineEnd":
				Raise(enterInclineEnd, pivot);
				break;
			case "BaseEnd":
				Raise(enterBaseJumpEnd, pivot);
				break;
		}
	}
	
	void ExitPiece(PlatformPiece piece)
	{
		// A piece recycled behind him is gone, not left.
		if( !piece.gameObject.active )
		{
			return;
		}
		
		Transform pivot = piece.ConnectionTransforms[1];
		switch( piece.tag )
		{
			case "Start":
				Raise(exitInclineStart, pivot);
				break;
			case "RiverStart":
				Raise(exitRiverStart);
				break;
			case "BaseStart":
				// Leaving a base-jump start switches him to Parachuting, which suspends the
				// off-track count until EndParachuting.
				movementState = MovementState.Parachuting;
				Debug.Log("Runner is parachuting");
				Raise(exitBaseJumpStart, pivot);
				break;
			case "BaseEnd":
				Raise(exitBaseJumpEnd, pivot);
				break;
		}
	}
	
	static void Raise(AdventurerEventHandler handler)
	{
		if( handler != null )
		{
			handler();
		}
	}
	
	static void Raise(PivotEventHandler handler, Transform pivot)
	{
		if( handler != null )
		{
			handler(pivot);
		}
	}
	
	void Judge(PlatformPiece piece)
	{
		// While the Spirit of Adventure or any boost is active, no obstacle affects him.
		if( IsSpiritOfAdventureActive || IsAutorunEnabled )
		{
			return;
		}
		
		float x = transform.localPosition.x;
		bool isJumping = movementState == MovementState.Jumping;
		bool isSliding = movementState == MovementState.Sliding;
		switch( piece.PieceType )
		{
			case PlatformPiece.PlatformType.Jump:
			case PlatformPiece.PlatformType.Stampede:
			case PlatformPiece.PlatformType.RunningLog:
				NeedJump(piece, false);
				break;
			case PlatformPiece.PlatformType.Gap:
				// A shown bridge has its first collider off and is run across.
				if( piece.BridgeGameObject == null || piece.BoxColliders[0].enabled )
				{
					NeedJump(piece, true);
				}
				break;
			case PlatformPiece.PlatformType.Slide:
			case PlatformPiece.PlatformType.ForcedSlide:
			case PlatformPiece.PlatformType.RiverOverhead:
				if( isSliding )
				{
					Debug.Log("Runner slid under " + piece.name);
				}
				else if( !Break(piece, false) )
				{
					BeginCrash();
				}
				break;
			case PlatformPiece.PlatformType.SlideAndJump:
				if( !isJumping && !isSliding )
				{
					BeginCrash();
				}
				break;
			case PlatformPiece.PlatformType.LedgeLeft:
			case PlatformPiece.PlatformType.InclineLedgeLeft:
				// On a left ledge only x ≤ 0 is safe; x = 0.1 falls. Right ledges mirror this.
				if( x > 0f )
				{
					BeginFall();
				}
				break;
			case PlatformPiece.PlatformType.LedgeRight:
			case PlatformPiece.PlatformType.InclineLedgeRight:
				if( x < 0f )
				{
					BeginFall();
				}
				break;
			case PlatformPiece.PlatformType.Divider:
				// The divider blocks |x| < 0.5, so x = 0.5 passes and x = 0.49 crashes.
				if( Mathf.Abs(x) < DividerHalfWidth )
				{
					BeginCrash();
				}
				break;
			case PlatformPiece.PlatformType.Trip:
				// Sliding does not avoid a trip; only a jump does.
				if( !isJumping )
				{
					Trip();
				}
				break;
			case PlatformPiece.PlatformType.RiverCrocLeft:
				// The crocodile takes the side it is named for; x = 0 is safe on both.
				if( x < 0f )
				{
					BeginEaten();
				}
				break;
			case PlatformPiece.PlatformType.RiverCrocRight:
				if( x > 0f )
				{
					BeginEaten();
				}
				break;
		}
	}
	
	void NeedJump(PlatformPiece piece, bool isGap)
	{
		// A jump clears these obstacles. Otherwise a Hatchet or Hercules may break through, and
		// failing that a gap means a fall and anything else means a crash.
		if( movementState == MovementState.Jumping )
		{
			Debug.Log("Runner jumped " + piece.name);
			// Only gaps in the swamp count toward the two gator-jump objectives, at 100 and 500.
			if( isGap && GameWorld.Instance.EnvironmentBeingDisplayed == GameWorld.Environment.Swamp )
			{
				GameState.Instance.TotalGatorsJumped++;
				ReportProgress(GameState.SaveKey.AlligatorJump1, GameState.Instance.TotalGatorsJumped, 100);
				ReportProgress(GameState.SaveKey.AlligatorJump2, GameState.Instance.TotalGatorsJumped, 500);
			}
		}
		else if( !Break(piece, true) )
		{
			if( isGap )
			{
				BeginFall();
			}
			else
			{
				BeginCrash();
			}
		}
	}
	
	// A breakable obstacle gives way to a Hatchet or a Hercules, whichever is left; the Hatchet
	// first for jump obstacles (trees), the Hercules first for slide obstacles (rock arches).
	bool Break(PlatformPiece piece, bool isTree)
	{
		if( piece.BrokenObject == null )
		{
			return false;
		}
		
		GameState state = GameState.Instance;
		if( state.HatchetCount > 0 && (isTree || state.HerculesCount == 0) )
		{
			state.HatchetCount--;
			Debug.Log("Hatchet cut through " + piece.name);
		}
		else if( state.HerculesCount > 0 )
		{
			state.HerculesCount--;
			state.TotalHerculesUsed++;
			Debug.Log("Hercules broke through " + piece.name);
		}
		else
		{
			return false;
		}
		
		if( platformBroken != null )
		{
			platformBroken(piece);
		}
		return true;
	}
	
	void Trip()
	{
		// A second trip while the animals still chase him is the end.
		if( hasTripped && Time.time < animalsChaseEndTime )
		{
			BeginEaten();
			return;
		}
		
		hasTripped = true;
		animalsChaseEndTime = Time.time + AnimalsChaseTime;
		Debug.Log("Runner tripped");
		Raise(beginTrip);
	}
	
	void OnSwipe(InputManager.SwipeDirection direction)
	{
		if( movementState == MovementState.Dead || movementState == MovementState.Crashing ||
		    movementState == MovementState.Falling || GameWorld.Instance == null )
		{
			return;
		}
		
		switch( direction )
		{
			case InputManager.SwipeDirection.Up:
				Jump();
				break;
			case InputManager.SwipeDirection.Down:
				Slide();
				break;
			default:
				// Left and right swipes turn only on a turn piece he has not yet turned on, and
				// not during autorun or while parachuting.
				if( currentPiece != null && IsTurnPiece(currentPiece) && currentPiece != turnedPiece && !IsAutorunEnabled &&
				    movementState != MovementState.Parachuting )
				{
					Turn(direction);
				}
				break;
		}
	}
	
	void Turn(InputManager.SwipeDirection direction)
	{
		PlatformPiece turnPiece = currentPiece;
		Debug.Log("Runner turns " + direction);
		if( beginTurn != null )
		{
			beginTurn(direction, GameWorld.Instance.StageBeingDisplayed == GameWorld.Stage.Gully);
		}
		// GameWorld makes him fall or crash when there is no way there.
		if( IsCollecting )
		{
			// If the turn killed him, turnedPiece is left unset, so the corner stays his death
			// piece's context.
			turnedPiece = turnPiece;
		}
	}
	
	void Jump()
	{
		GameState state = GameState.Instance;
		// Jumping from a slide cuts the slide short.
		if( movementState == MovementState.Running || movementState == MovementState.Sliding )
		{
			movementState = MovementState.Jumping;
			actionTimer = 0f;
			hasDoubleJumped = false;
			state.TotalJumps++;
			ReportProgress(GameState.SaveKey.Jump, state.TotalJumps, 500);
			Raise(beginJump);
		}
		else if( movementState == MovementState.Jumping && !hasDoubleJumped &&
		         state.IsGearEquipped(StoreItem.Gear.RocketShoes) )
		{
			// The rocket shoes give a second jump in the air.
			hasDoubleJumped = true;
			// Resetting the timer restarts the 0.7 s arc from this moment.
			actionTimer = 0f;
			state.DoubleJumpCount++;
			ReportProgress(GameState.SaveKey.DoubleJump1, state.DoubleJumpCount, 100);
			ReportProgress(GameState.SaveKey.DoubleJump2, state.DoubleJumpCount, 500);
			Debug.Log("Runner double jumps");
			Raise(beginJump);
		}
	}
	
	void Slide()
	{
		if( movementState == MovementState.Running || movementState == MovementState.Jumping )
		{
			// Sliding from a jump cuts the jump short and puts him straight back on the ground.
			movementState = MovementState.Sliding;
			actionTimer = 0f;
			Vector3 position = transform.localPosition;
			position.y = 0f;
			transform.localPosition = position;
			GameState.Instance.TotalSlides++;
			ReportProgress(GameState.SaveKey.Slide, GameState.Instance.TotalSlides, 500);
		}
	}
	
	void ReportProgress(GameState.SaveKey objective, long count, long target)
	{
		// An earned objective is never reported again. For example, 250 of 500 jumps reports 0.5,
		// and reaching the target marks the objective earned.
		if( GameState.Instance.GetIsObjectiveEarned(objective) )
		{
			return;
		}
		
		F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun." + objective, Mathf.Min(1f, (float)count / target));
		if( count >= target )
		{
			GameState.Instance.SetIsObjectiveEarned(objective, true);
		}
	}
	
	/// <summary>
	/// Whether something at this world position is within his reach: beside him, at his height,
	/// and between just behind and just ahead of him. The coin magnet widens it.
	/// </summary>
	public bool IsWithinReach(Vector3 position, float sideReach, float height)
	{
		Vector3 runner = transform.position;
		if( IsCoinMagnetActive )
		{
			// With the magnet there is no height test, and the reach grows to 5.5 to each side and
			// 6 ahead. Positions are compared against z = 0 because he stays at the origin.
			return Mathf.Abs(position.x - runner.x) <= 5.5f && position.z <= 6f && position.z >= -1.6f;
		}
		float above = position.y - runner.y;
		return Mathf.Abs(position.x - runner.x) <= sideReach && position.z <= 1f && position.z >= -1.6f &&
		       above >= -0.5f && above <= height;
	}
	
	public bool IsWithinReach(Vector3 position)
	{
		// A slide lowers his reach from 1.8 to 0.8, so anything higher passes over him.
		return IsWithinReach(position, 0.8f, movementState == MovementState.Sliding ? 0.8f : BodyHeight);
	}
	
	public void BeginCoinMagnet()
	{
		// The magnet lasts 5 s plus one second per level; at level 3 that is 8 s, and a second
		// pickup restarts it from now.
		coinMagnetEndTime = Time.time + 5f + GameState.Instance.CoinMagnetLevel;
		Debug.Log("Coin magnet on");
	}
	
	public void BeginBoost()
	{
		if( isBoostActive )
		{
			return;
		}
		// The boost length is 180 plus 60 per level; at level 2 that is 300. A boost or paraglide
		// already running keeps its own end.
		StartBoost(false, 180f + 60f * GameState.Instance.BoostLevel);
	}
	
	public void BeginParaglide(bool isSuper)
	{
		GameState state = GameState.Instance;
		// The count is checked before the state, and neither is decremented when the paraglide is
		// refused.
		if( (isSuper ? state.SuperHeadStartCount : state.HeadStartCount) <= 0 )
		{
			Debug.Log(isSuper ? "No super paraglider left" : "No paraglider left");
			return;
		}
		// Only from a plain run, not in the air or on another boost.
		if( movementState != MovementState.Running || isBoostActive )
		{
			return;
		}
		
		if( isSuper )
		{
			state.SuperHeadStartCount--;
			ReportProgress(GameState.SaveKey.SuperHeadStart, 1, 1);
			SessionStats.Instance.UsedSuperParaglider = true;
		}
		else
		{
			state.HeadStartCount--;
			ReportProgress(GameState.SaveKey.HeadStart, 1, 1);
			SessionStats.Instance.UsedNormalParaglider = true;
		}
		
		movementState = MovementState.Paragliding;
		isParagliding = true;
		StartBoost(true, isSuper ? SuperParagliderDistance : ParagliderDistance);
	}
	
	void StartBoost(bool isParaglider, float length)
	{
		isBoostActive = true;
		isBoostFading = false;
		boostLength = length;
		boostEndDistance = GameState.Instance.CurrentDistance + length;
		Debug.Log((isParaglider ? "Paragliding" : "Boosting") + " for " + length + " m");
		if( boostEnabled != null )
		{
			boostEnabled(isParaglider);
		}
	}
	
	public void EndParachuting()
	{
		if( movementState == MovementState.Parachuting )
		{
			movementState = MovementState.Running;
			Debug.Log("Runner landed");
		}
	}
	
	public void DetatchObjects()
	{
		if( CurrentAdventurerMesh == null )
		{
			return;
		}
		// Everything under the current mesh is moved up to be a child of the runner itself.
		foreach( Transform attached in CurrentAdventurerMesh )
		{
			attached.parent = transform;
		}
	}
	
	void OnPowerUpCollected(PowerUp.Type type)
	{
		if( type != PowerUp.Type.GoldenGrub )
		{
			usedPowerUp = true;
		}
	}
	
	public void BeginCrash()
	{
		BeginDying(MovementState.Crashing, beginCrash, "crashed on ");
	}
	
	public void BeginFall()
	{
		BeginDying(MovementState.Falling, beginFall, "fell from ");
	}
	
	void BeginDying(MovementState state, AdventurerEventHandler handler, string what)
	{
		// Only the first failure counts; later crashes or falls before Die are ignored.
		if( !IsCollecting )
		{
			return;
		}
		movementState = state;
		// Over empty track deathPiece falls back to the last piece, and with neither Die ends the
		// run at once.
		deathPiece = currentPiece ?? lastPiece;
		Debug.Log("Runner " + what + (deathPiece != null ? deathPiece.name : "the track") + " at x " + transform.localPosition.x.ToString("0.00"));
		Raise(handler);
		Invoke("Die", DeathDelay);
	}
	
	void BeginEaten()
	{
		// Being eaten skips Die and its death piece, so no Spirit of Adventure or chopper can save
		// him.
		movementState = MovementState.Crashing;
		Debug.Log("Runner was eaten");
		Raise(beginEaten);
		Invoke("EndRun", DeathDelay);
	}
	
	void Die()
	{
		GameState state = GameState.Instance;
		if( deathPiece == null )
		{
			EndRun();
			return;
		}
		
		// The Spirit of Adventure is spent before any chopper and brings him back at once, with 3
		// s of obstacle immunity.
		if( state.SpiritOfAdventureCount > 0 )
		{
			state.SpiritOfAdventureCount--;
			IsSpiritOfAdventureActive = true;
			Invoke("EndSpiritOfAdventure", SpiritOfAdventureTime);
			Debug.Log("Spirit of Adventure saves the runner");
			Raise(spiritOfAdventureEnabled);
			GameWorld.Instance.OrientWorldToNextSafePiece(deathPiece);
			RunAgain();
			return;
		}
		
		if( state.ResurrectCount > 0 || state.SuperChopperCount > 0 )
		{
			// A super chopper is used whenever one is owned, and it gives 4 s to double tap
			// instead of 2.
			isSuperChopper = state.SuperChopperCount > 0;
			isWaitingForChopper = true;
			// Random.Range with ints excludes the upper bound, so with the Flare equipped one
			// death in four calls the chopper without a tap.
			if( state.IsGearEquipped(StoreItem.Gear.Flare) && Random.Range(0, 4) == 0 )
			{
				Debug.Log("The flare called the rescue chopper");
				Rescue();
				return;
			}
			Debug.Log((isSuperChopper ? "Super chopper" : "Rescue chopper") + " is waiting: double tap!");
			Invoke("EndRun", isSuperChopper ? SuperChopperWaitTime : ChopperWaitTime);
			return;
		}
		
		EndRun();
	}
	
	void OnDoubleTap()
	{
		if( isWaitingForChopper )
		{
			// Cancelling the pending EndRun before rescuing keeps the run from ending after the
			// rescue.
			CancelInvoke("EndRun");
			Rescue();
		}
	}
	
	void Rescue()
	{
		GameState state = GameState.Instance;
		isWaitingForChopper = false;
		if( isSuperChopper )
		{
			state.SuperChopperCount--;
			ReportProgress(GameState.SaveKey.SuperResurrect, 1, 1);
		}
		else
		{
			state.ResurrectCount--;
			ReportProgress(GameState.SaveKey.Resurrect, 1, 1);
		}
		Debug.Log("The chopper rescued the runner");
		GameWorld.Instance.OrientWorldToNextSafePiece(deathPiece);
		// Listeners get death here just as at the end of a run, and then he runs again.
		Raise(death);
		RunAgain();
	}
	
	void RunAgain()
	{
		movementState = MovementState.Running;
		Vector3 position = transform.localPosition;
		position.y = 0f;
		transform.localPosition = position;
		// Clearing currentPiece makes the next step enter whatever piece GameWorld has placed
		// under him.
		currentPiece = null;
		stepsWithoutPiece = 0;
	}
	
	void EndSpiritOfAdventure()
	{
		IsSpiritOfAdventureActive = false;
	}
	
	void EndRun()
	{
		isWaitingForChopper = false;
		movementState = MovementState.Dead;
		Debug.Log("Run over");
		Raise(death);
		
		GameState state = GameState.Instance;
		// Records are updated before the objectives are reported, so the score report carries this
		// run's best.
		if( state.CurrentDistance > state.LongestRun )
		{
			state.LongestRun = state.CurrentDistance;
		}
		state.TotalDistance += state.CurrentDistance;
		if( state.CurrentCoins > state.MostCoins )
		{
			state.MostCoins = state.CurrentCoins;
		}
		F84GameCenterBinding.ReportScore("com.lanvadex.survivalrun.meterstraveled", state.LongestRun);
		
		for( int i = 0; i < SingleScoreTargets.Length; i++ )
		{
			// SingleScore0 + i walks consecutive save keys, paired one to one with the seven score
			// targets.
			ReportProgress(GameState.SaveKey.SingleScore0 + i, state.CurrentScore, SingleScoreTargets[i]);
		}
		if( !usedPowerUp )
		{
			ReportProgress(GameState.SaveKey.NoPowerUp0, state.CurrentScore, 500000);
			ReportProgress(GameState.SaveKey.NoPowerUp1, state.CurrentScore, 1000000);
		}
		for( int i = 0; i < TotalCoinsTargets.Length; i++ )
		{
			ReportProgress(GameState.SaveKey.TotalCoins0 + i, state.TotalCoins, TotalCoinsTargets[i]);
		}
		
		GameState.FireEventGameOver();
	}
}
