using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameWorld : MonoBehaviour
{
	/// <summary>
	/// Also used as the count of Environment values when a new environment is drawn at random. It
	/// sizes wasEnvironmentVisited and every per-environment cache array, so it must not exceed the
	/// number of Environment members.
	/// </summary>
	public const int EnvironmentCount = 5;
	
	/// <summary>
	/// Raised through FireEventStartTutorialStage, which ShowTutorial calls from delayed Invoke
	/// calls as each tutorial step begins.
	/// </summary>
	public static event GameWorldEventHandler startTutorialStage;
	
	/// <summary>
	/// Raised by OnEnterTurnTrigger when the player reaches an intersection with the treasure map
	/// equipped, choosing the left or right event from the side FillConnections picked for the
	/// treasure branch.
	/// </summary>
	public static event GameWorldEventHandler enterLeftTreasure;
	public static event GameWorldEventHandler enterRightTreasure;
	
	/// <summary>
	/// Last piece of the run the player is on, found by GetEndPiece. It is normally a corner or
	/// intersection whose branches TurnWorld chooses between, and it is the base from which the
	/// next run grows. FillConnections reads its type when a run ends, so it must be set before
	/// each fill.
	/// </summary>
	private PlatformPiece currentJointPiece;
	
	public Adventurer adventurer;
	public CollectibleSpawner collectibleSpawner;
	public Transform Origin;
	public Transform CameraOrigin;
	public Transform CameraTransform;
	public Transform AnimalsTransform;
	public Transform CoinTargetTransform;
	public Transform PlatformContainerTransform;
	
	/// <summary>
	/// Fog and background colours indexed by (int)Environment. The environment transition in
	/// FixedUpdate blends from one entry to another.
	/// </summary>
	public Color[] EnvironmentColors;
	/// <summary>
	/// Water strips scrolled by UpdateWater and moved up or down as stages change. The first
	/// strip's starting height is saved as the normal floor level in Start.
	/// </summary>
	public Transform[] WaterTransforms;
	public Material FloorMaterial;
	public Texture[] FloorTextures;
	
	public GameObject CavePrefab;
	
	public GameObject MegaCoinPrefab;
	public GameObject CoinMagnetPrefab;
	public GameObject BoostPrefab;
	public GameObject GoldenGrubPrefab;
	
	/// <summary>
	/// Only element 0 of each prefab array is read when the caches are built in
	/// CreatePrefabCacheArray.
	/// </summary>
	public GameObject[] StraightPrefabs;
	public GameObject[] CornerRightPrefabs;
	public GameObject[] CornerLeftPrefabs;
	public GameObject[] IntersectionPrefabs;
	public GameObject[] JumpPrefabs;
	public GameObject[] SlidePrefabs;
	public GameObject[] ForcedSlidePrefabs;
	public GameObject[] GapPrefabs;
	public GameObject[] RunningLogPrefabs;
	public GameObject ForestPlatformWaterfallPrefab;
	
	public GameObject[] GullyStraightPrefabs;
	public GameObject[] GullyStraight2Prefabs;
	public GameObject[] GullyRightPrefabs;
	public GameObject[] GullyLeftPrefabs;
	public GameObject[] GullyIntersectionPrefabs;
	
	public GameObject[] GullyJumpAndSlidePrefabs;
	public GameObject[] EdgeLeftPrefabs;
	public GameObject[] EdgeRightPrefabs;
	
	public GameObject[] StageChangePrefabs;
	public GameObject[] StampedePrefabs;
	
	public GameObject[] InclineStartPrefabs;
	public GameObject[] InclineEndPrefabs;
	public GameObject[] InclinePrefabs;
	public GameObject[] InclineLeftPrefabs;
	public GameObject[] InclineRightPrefabs;
	
	public GameObject[] GullyExitPrefabs;
	public GameObject[] GiantRockPrefabs;
	public GameObject[] TripPrefabs;
	public GameObject[] DunePrefabs;
	public GameObject[] TreesPrefabs;
	
	public GameObject[] BaseJumpStartPrefabs;
	public GameObject[] BaseJumpEndPrefabs;
	public GameObject[] BaseJumpStraightPrefabs;
	public GameObject[] BaseJumpWaterfallPrefabs;
	public GameObject[] BaseJumpDoublePrefabs;
	public GameObject[] BaseJumpDouble2Prefabs;
	
	public GameObject[] RiverPrefabs;
	public GameObject[] River2Prefabs;
	public GameObject[] RiverStartPrefabs;
	public GameObject[] RiverEndPrefabs;
	public GameObject[] RiverCrocLeftPrefabs;
	public GameObject[] RiverCrocRightPrefabs;
	public GameObject[] RiverOverheadPrefabs;
	
	public GameObject HighScoreMarkerPrefab;
	/// <summary>
	/// Enabled by StartNewGame and disabled by OnGameOver, so the stampede sound only plays during
	/// a run.
	/// </summary>
	public List<AudioSource> StampedeSources = new List<AudioSource>();
	
	public AudioClip SfxLongRun;
	public AudioClip SfxBridgeBreak;
	public AudioClip[] VoBearEscape;
	public MusicManager MusicMgr;
	
	public Camera GUICamera;
	public bool IsDebuggingBaseJump;
	
	/// <summary>
	/// Recomputed each physics step as (currentSpeed - 15) / (35 - 15). It is 0 at the starting
	/// speed and 1 at the normal top speed. During a boost it goes above 1 (60 m/s gives 2.25), and
	/// during the stop after a fall it goes below 0.
	/// </summary>
	public static float SpeedRatio = 0.0f;
	
	/// <summary>
	/// Used both as the generated and as the displayed environment when a run starts.
	/// </summary>
	public GameWorld.Environment InitialEnvironment;
	
	public delegate void DistanceEventHandler(float distance);
	public static event DistanceEventHandler DistanceMarkerHit;
	
	/// <summary>
	/// The numeric value of each member indexes EnvironmentColors, FloorTextures,
	/// wasEnvironmentVisited and every per-environment cache array, so the order must match those
	/// arrays.
	/// </summary>
	public enum Environment
	{
		Forest,
		Sahara,
		Jungle,
		Patagonia,
		Swamp,
	}
	
	/// <summary>
	/// Stages run in this order within one environment. FillConnections advances by adding 1 and
	/// may add 1 again to skip River or Basejumping. Reaching StageCount starts a new environment
	/// at Platforms.
	/// </summary>
	public enum Stage
	{
		Platforms,
		Gully,
		River,
		Inclines,
		Basejumping,
		StageCount,
	}
	
	/// <summary>
	/// Assigned in Start, so callers that run before this component's Start get null.
	/// </summary>
	public static GameWorld Instance {
		get { return instance; }
	}
	/// <summary>
	/// What the player currently sees. It lags behind environmentBeingGenerated until OnExitGully
	/// or the end of a base jump copies the generated value across.
	/// </summary>
	public Environment EnvironmentBeingDisplayed {
		get { return environmentBeingDisplayed; }
	}
	public Stage StageBeingDisplayed {
		get { return stageBeingDisplayed; }
	}
	public Stage StageBeingGenerated {
		get { return stageBeingGenerated; }
	}
	
	/// <summary>
	/// Each Fire method checks for subscribers first, because invoking a C# event with no handlers
	/// throws a NullReferenceException.
	/// </summary>
	public static void FireEventStartTutorialStage()
	{
		if( startTutorialStage != null )
		{
			startTutorialStage();
		}
	}
	
	public static void FireEventEnterLeftTreasure()
	{
		if( enterLeftTreasure != null )
		{
			enterLeftTreasure();
		}
	}
	
	public static void FireEventEnterRightTreasure()
	{
		if( enterRightTreasure != null )
		{
			enterRightTreasure();
		}
	}
	
	/// <summary>
	/// FixedUpdate calls this each time distanceTravelled passes the next entry of MarkerDistances,
	/// passing that entry's value.
	/// </summary>
	public static void FireEventDistanceMarkerHit(float distance)
	{
		if( DistanceMarkerHit != null )
		{
			DistanceMarkerHit(distance);
		}
	}
	
	/// <summary>
	/// Every live piece in creation order. Rebasing, bridge and power-up changes, the golden grub
	/// purge and GetNearestPlatformToPlayer all walk this list. DestroyPlatform does not touch it,
	/// so callers remove a piece here before recycling it.
	/// </summary>
	private List<Transform> platformTransforms = new List<Transform>(64);
	/// <summary>
	/// Rebuilt on each new game from the upgrade levels. FillConnections picks one of these at
	/// random when a power-up is due.
	/// </summary>
	private List<PrefabCache> currentPowerUpCaches = new List<PrefabCache>();
	/// <summary>
	/// Coins currently tweening to the coin meter. They are parked off-screen when their tween
	/// completes, or all at once by RemoveAllCoinsMovingToMeter.
	/// </summary>
	private List<GameObject> coinsMovingToMeter = new List<GameObject>(32);
	
	/// <summary>
	/// Range for the number of straights in a run. Random.Range with ints excludes the upper bound,
	/// so 6 and 11 give 6 to 10. FillConnections reassigns both per stage type.
	/// </summary>
	private int minStraightConnections = 4;
	private int maxStraightConnections = 11;
	
	/// <summary>
	/// Range for the gap between obstacles, with the same exclusive upper bound: 4 and 6 give 4 or
	/// 5 eligible straights.
	/// </summary>
	private int minObstacleCountdown = 4;
	private int maxObstacleCountdown = 8;
	
	/// <summary>
	/// Counts down on eligible straights. When it reaches 0, GetPlatformPrefabCache places an
	/// obstacle and refills the counter.
	/// </summary>
	private int obstacleCountdown = 8;
	/// <summary>
	/// Obstacle chosen for the latest piece, or -1 for none. GetPlatformPrefabCache resets it on
	/// every call; FillConnections, FillAmbient and FillCollectibles read it right after. 999 marks
	/// the forest waterfall, which puts coins in the right lane.
	/// </summary>
	private int obstacleIndex = -1;
	
	/// <summary>
	/// Eligible straights left before the next power-up. After each placement it is refilled with
	/// 35 to 44.
	/// </summary>
	private int powerUpCountdown = 25;
	
	/// <summary>
	/// Pieces to skip before the next coin line starts, counted while isSpawningCollectibles is
	/// false.
	/// </summary>
	private int collectibleCountdown = 8;
	/// <summary>
	/// Distance still to cover before the next coin. It carries over from one piece to the next so
	/// coin spacing stays even across joins.
	/// </summary>
	private float collectibleRemainingSpace = CollectibleSpacing;
	
	private float multiplier = 10.0f;
	private float currentSpeed = MinSpeed; // meters per second
	private float currentMaxSpeed = NormalMaxSpeed;
	
	/// <summary>
	/// Speed caps in metres per second. Boosts, paragliding, boost fades and falls switch
	/// currentMaxSpeed among these and other values.
	/// </summary>
	private const float MinSpeed = 15.0f;
	private const float NormalMaxSpeed = 35.0f;
	private const float BoostMaxSpeed = 60.0f;
	private const float ParagliderMaxSpeed = 75.0f;
	
	/// <summary>
	/// At 0.1 m/s², climbing from 15 to 35 m/s takes 200 seconds of running.
	/// </summary>
	private const float NormalAcceleration = 0.1f;
	
	/// <summary>
	/// Seconds taken to blend fog and background from the old environment colour to the new one.
	/// </summary>
	private const float FogFadeTime = 2.0f;
	
	/// <summary>
	/// How far back, in local z, the chasing animals drift over the whole chase.
	/// </summary>
	private const float AnimalsChaseDistance = 1.0f;
	
	/// <summary>
	/// The animals' hop is a parabola lasting 0.5 s and peaking 1 unit high, and it starts 0.2 s
	/// after the player jumps.
	/// </summary>
	private const float AnimalsJumpTime = 0.5f;
	private const float AnimalsJumpHeight = 1.0f;
	private const float AnimalsJumpDelay = 0.2f;
	
	/// <summary>
	/// Coin spacing along a piece (multiplied by 1.5 in base jumps), the sideways offset of the
	/// left and right lanes, and the coin height above the piece.
	/// </summary>
	private const float CollectibleSpacing = 2.25f;
	private const float CollectibleSideOffset = 0.8f;
	private const float CollectibleBaseHeight = 0.5f;
	/// <summary>
	/// World tilt about X when leaving an incline start. OnEnterInclineEnd reverses it with the
	/// positive literal, and coins, power-ups and grubs on incline pieces are tilted by the same
	/// magnitude.
	/// </summary>
	private const float InclineAngle = -38.72f;
	
	/// <summary>
	/// A coin line stops after 20 coins, except in base jumps or on a treasure branch. The wait
	/// before the next line is 3 to 7 pieces because the upper bound is exclusive.
	/// </summary>
	private const int MaxCollectibleCount = 20;
	private const int MinCollectibleCountdown = 3;
	private const int MaxCollectibleCountdown = 8;
	
	/// <summary>
	/// Bounds of the first golden grub distance: 1000 m at level 0, rising by 4000 × level /
	/// MaxLevel.
	/// </summary>
	private const float MinGrubSpawnDistance = 1000f;
	private const float MaxGrubSpawnDistance = 5000f;
	
	private GameState gameState;
	
	/// <summary>
	/// Generation runs ahead of the screen, so each of these has a generated value and a displayed
	/// value; see the properties above.
	/// </summary>
	private Environment environmentBeingGenerated;
	private Environment environmentBeingDisplayed;
	
	private Stage stageBeingGenerated;
	private Stage stageBeingDisplayed;
	/// <summary>
	/// Stage before the latest stage change. It hides mining-cart tracks and stops grub placement
	/// after a river.
	/// </summary>
	private Stage previousStageBeingGenerated;
	
	private static GameWorld instance;
	
	/// <summary>
	/// Bounds for sectionsCountdown when a stage type picks a random count.
	/// </summary>
	private int minSectionsCountdown;
	private int maxSectionsCountdown;
	
	/// <summary>
	/// Runs left in the current stage. When a run ends with this at 0, FillConnections starts the
	/// next stage.
	/// </summary>
	private int sectionsCountdown = 3;
	private Quaternion initialCameraRotation;
	private Vector3 initialCameraPosition;
	private Vector3 initialCameraLocalPosition;
	
	/// <summary>
	/// Length of the run being generated. GetPlatformPrefabCache compares straightCount with it to
	/// find the first piece (equal) and the last piece (1).
	/// </summary>
	private int straightConnectionsForSection;
	
	/// <summary>
	/// True until the first incline start of the environment is reached. While true, a piece tagged
	/// Start ends a run in GetEndPiece and in the grub and marker searches.
	/// </summary>
	private bool isFirstIncline = true;
	/// <summary>
	/// Ledge pieces still to follow in a gully. While this is above 0, FillConnections does not
	/// count a piece against the run length, so ledges lengthen the run.
	/// </summary>
	private int ledgeCountdown;
	
	/// <summary>
	/// Index into MarkerDistances of the next distance to announce, or -1 once every entry has
	/// fired.
	/// </summary>
	private int distanceMarkerTargetIndex = 0;
	/// <summary>
	/// Yaw quarter turns. TurnWorld uses index 1 (90°) for left turns and index 3 (270°) for right
	/// turns.
	/// </summary>
	private static float[] RotationAmounts = {0f, 90f, 180f, 270f};
	private static float[] MarkerDistances = {250f, 500f, 750f, 1000f, 1500f, 2000f, 2500f, 3000f, 4000f, 5000f};
	
	private int coinsCollected;
	
	private int collectibleCount;
	private int collectibleSideIndex;
	
	/// <summary>
	/// Advances by 0.05 for each coin step, so each new coin's hover animation starts at a
	/// different phase.
	/// </summary>
	private float hoverTimer;
	/// <summary>
	/// Rate in m/s² toward currentMaxSpeed. Boosts, fades and falls set it so the change takes a
	/// fixed time.
	/// </summary>
	private float acceleration;
	private float preBoostSpeed;
	/// <summary>
	/// Speed saved by OnFall for a revive. -100 means nothing is saved, which OnDeath and
	/// OnSpiritOfAdventureEnabled detect with a greater-than-zero test.
	/// </summary>
	private float preDeathSpeed;
	/// <summary>
	/// Metres covered this run, including the 1.5× multiplier in base jumps and mining carts.
	/// Distance markers, scoring thresholds and grub and friend placement all measure against it.
	/// </summary>
	private float distanceTravelled;
	
	/// <summary>
	/// True once the longest-run marker has been placed, or from the start when the saved longest
	/// run is under 50 m.
	/// </summary>
	private bool isHighScoreMarkerDisplayed;
	
	/// <summary>
	/// Normal water height, restored whenever a stage that moves the water ends outside the swamp.
	/// </summary>
	private float initialFloorHeight;
	private float animalsJumpTimer;
	private float animalsChaseTimer;
	
	/// <summary>
	/// One flag per environment for the new-environment draw. Forest is set at start and never
	/// cleared.
	/// </summary>
	private bool[] wasEnvironmentVisited = new bool[EnvironmentCount];
	
	/// <summary>
	/// Endpoints and timer of the fog blend that FixedUpdate runs while isTransitioningEnvironment
	/// is true.
	/// </summary>
	private Color fromColor;
	private Color toColor;
	private float fogFadeTimer;
	private bool isTransitioningEnvironment;
	
	private bool areAnimalsJumping;
	private bool areAnimalsChasing;
	
	/// <summary>
	/// While true, the animals stop following the player. OnExitSlideBox clears it 0.5 s after
	/// entering.
	/// </summary>
	private bool isWithinSlideBox;
	
	/// <summary>
	/// Whether the current coin line is still being laid. The sliding distance is the line length
	/// already placed in the sliding pattern, so the sine weave continues across pieces.
	/// </summary>
	private bool isSpawningCollectibles;
	private float collectibleSlidingDistance;
	
	private bool isBoostEnabled;
	private bool isBoostFading;
	
	private bool isFirstSectionAfterEnvironmentChange;
	
	private bool isParagliderActive;
	
	/// <summary>
	/// Allows one stampede per environment's gully run. It is cleared only when a new environment
	/// is chosen.
	/// </summary>
	private bool doesSectionHaveStampede;
	
	private bool isInBaseJump;
	
	private bool isInMiningCart;
	
	/// <summary>
	/// Set while generating the 15-piece treasure branch of an intersection. The left flag records
	/// which exit holds it, for the treasure events and autorun.
	/// </summary>
	private bool isSpawningTreasure;
	private bool isTreasureSpawningOnLeft;
	
	/// <summary>
	/// Makes OnEnterGully act once per environment. FillConnections clears it when the next
	/// environment is drawn.
	/// </summary>
	private bool hasEnteredGully;
	
	private bool hasGeneratedFirstIncline;
	
	/// <summary>
	/// Collected grubs stop grub placement for the rest of the run. The spawned flag blocks a
	/// second grub until the placed one is recycled.
	/// </summary>
	private bool wasGoldenGrubCollected;
	private bool wasGoldenGrubSpawned;
	private float goldenGrubDistance;
	
	/// <summary>
	/// Tutorial step (-1 when off), runs left in the step, and the number of tutorial turns placed
	/// so far.
	/// </summary>
	private int tutorialIndex;
	private int tutorialSectionsCountdown;
	private int tutorialTurnIndex;
	
	/// <summary>
	/// Incremented on each gully exit. At game over, five or more earns the all-environments
	/// achievement.
	/// </summary>
	private int completedEnvironmentCount;
	
	/// <summary>
	/// Filled from the friends leaderboard after authentication and matched to aliases later.
	/// </summary>
	private List<FriendScore> friendScores = new List<FriendScore>();
	
	/// <summary>
	/// One leaderboard friend. The score arrives first and the alias later from OnPlayerDataLoaded,
	/// and markers need the alias set. The temp flags record, per branch of an intersection,
	/// whether this friend's marker was placed, so each branch shows it at most once.
	/// </summary>
	public class FriendScore
	{
		public string playerId;
		public string alias;
		public long score;
		public bool wasDisplayed;
		public bool tempWasDisplayedLeft;
		public bool tempWasDisplayedRight;
	}
	
	public delegate void GameWorldEventHandler();
	
	
	/// <summary>
	/// Pools built in InitializePrefabCaches. The per-environment arrays are indexed by
	/// (int)environmentBeingGenerated.
	/// </summary>
	public PrefabCache MegaCoinCache;
	public PrefabCache CoinMagnetCache;
	public PrefabCache BoostCache;
	
	public PrefabCache[] StraightCaches;
	public PrefabCache[] CornerRightCaches;
	public PrefabCache[] CornerLeftCaches;
	public PrefabCache[] IntersectionCaches;
	public PrefabCache[] JumpCaches;
	public PrefabCache[] SlideCaches;
	public PrefabCache[] ForcedSlideCaches;
	public PrefabCache[] GapCaches;
	public PrefabCache[] RunningLogCaches;
	public PrefabCache JungleWaterfallCache;
	public PrefabCache ForestPlatformWaterfallCache;
	
	public PrefabCache[] GullyStraightCaches;
	public PrefabCache[] GullyStraight2Caches;
	public PrefabCache[] GullyRightCaches;
	public PrefabCache[] GullyLeftCaches;
	public PrefabCache[] GullyIntersectionCaches;
	
	public PrefabCache[] GullyJumpAndSlideCaches;
	public PrefabCache[] EdgeLeftCaches;
	public PrefabCache[] EdgeRightCaches;
	
	public PrefabCache[] StageChangeCaches;
	public PrefabCache[] StampedeCaches;
	
	public PrefabCache[] InclineStartCaches;
	public PrefabCache[] InclineEndCaches;
	public PrefabCache[] InclineCaches;
	public PrefabCache[] InclineLeftCaches;
	public PrefabCache[] InclineRightCaches;
	
	public PrefabCache[] GullyExitCaches;
	public PrefabCache[] GiantRockCaches;
	public PrefabCache[] TripCaches;
	public PrefabCache[] DuneCaches;
	public PrefabCache[] TreesCaches;
	public PrefabCache CaveCache;
	
	public PrefabCache[] BaseJumpStartCaches;
	public PrefabCache[] BaseJumpEndCaches;
	public PrefabCache[] BaseJumpStraightCaches;
	public PrefabCache[] BaseJumpWaterfallCaches;
	public PrefabCache[] BaseJumpDoubleCaches;
	public PrefabCache[] BaseJumpDouble2Caches;
	
	public PrefabCache[] RiverCaches;
	public PrefabCache[] River2Caches;
	public PrefabCache[] RiverStartCaches;
	public PrefabCache[] RiverEndCaches;
	public PrefabCache[] RiverCrocLeftCaches;
	public PrefabCache[] RiverCrocRightCaches;
	public PrefabCache[] RiverOverheadCaches;
	public PrefabCache PatagoniaPillarCache;
	
	public PrefabCache ForestLoadingGapCache;
	
	/// <summary>
	/// Built once in InitializeTweenConfigs and reused for every tween. OnEnterBaseJumpEnd replaces
	/// the completion step of two of them each time it runs.
	/// </summary>
	private TweenConfig introMoveTweenConfig;
	private TweenConfig introRotateTweenConfig;
	private TweenConfig coinToMeterTweenConfig;
	private TweenConfig turnWorldCameraTweenConfig;
	private TweenConfig turnWorldAnimalsTweenConfig;
	private TweenConfig enterInclineCameraTweenConfig;
	private TweenConfig exitInclineCameraTweenConfig;
	private TweenConfig enterSlideBoxCameraOriginTweenConfig;
	private TweenConfig exitSlideBoxCameraOriginTweenConfig;
	private TweenConfig enterSlideBoxCameraTweenConfig;
	private TweenConfig exitSlideBoxCameraTweenConfig;
	private TweenConfig enterSlideBoxAnimalsTweenConfig;
	private TweenConfig enterBaseJumpCameraMoveTweenConfig;
	private TweenConfig enterBaseJumpEndCameraMoveInTweenConfig;
	private TweenConfig enterBaseJumpEndCameraMoveOutTweenConfig;
	private TweenConfig enterBaseJumpEndCameraRotateTweenConfig;
	private TweenConfig exitBaseJumpCameraMoveTweenConfig;
	private TweenConfig enterRiverCameraTweenConfig;
	private TweenConfig exitRiverCameraTweenConfig;
	
	/// <summary>
	/// Parent object of every cache, created outside the moving world so cached copies are not
	/// dragged along.
	/// </summary>
	private Transform preloadedCachesTransform;
	private Transform worldTransform;
	
	private Camera mainCamera;

	/// <summary>
	/// Subscribes to every gameplay and leaderboard event. OnDisable removes the same handlers,
	/// because these events are static and would otherwise keep calling a disabled world.
	/// </summary>
	void OnEnable()
	{
		Adventurer.beginTurn += TurnWorld;
		Adventurer.beginJump += OnJump;
		Adventurer.beginFall += OnFall;
		Adventurer.beginCrash += OnCrash;
        Adventurer.platformBroken += OnPlatformBroken;
		Adventurer.enterSlideBox += OnEnterSlideBox;
		Adventurer.enterTurnTrigger += OnEnterTurnTrigger;
		Adventurer.enterInclineStart += OnEnterInclineStart;
		Adventurer.exitInclineStart += OnExitInclineStart;
		Adventurer.enterInclineEnd += OnEnterInclineEnd;
		Adventurer.enterBaseJumpStart += OnEnterBaseJumpStart;
		Adventurer.exitBaseJumpStart += OnExitBaseJumpStart;
		Adventurer.enterBaseJumpEnd += OnEnterBaseJumpEnd;
		Adventurer.exitBaseJumpEnd += OnExitBaseJumpEnd;
		Adventurer.enterRiverStart += OnEnterRiverStart;
		Adventurer.exitRiverStart += OnExitRiverStart;
		Adventurer.enterRiverEnd += OnEnterRiverEnd;
		Adventurer.enterLoadingGap += OnEnterLoadingGap;
		Adventurer.enterGully += OnEnterGully;
		Adventurer.exitGully += OnExitGully;
		Adventurer.beginTrip += OnTrip;
		Adventurer.beginEaten += OnEaten;
		Adventurer.boostEnabled += OnBoostEnabled;
		Adventurer.boostFading += OnBoostFading;
        Adventurer.boostDisabled += OnBoostDisabled;
        Adventurer.death += OnDeath;
        Adventurer.spiritOfAdventureEnabled += OnSpiritOfAdventureEnabled;
		Collectible.collected += OnCollected;
		PowerUp.Collected += OnPowerUpCollected;
		GameState.StartNewGame += StartNewGame;
		GameState.GameOver += OnGameOver;
        F84GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;
        F84GameCenterManager.friendsScoresLoaded += OnFriendsScoresLoaded;
        F84GameCenterManager.playerDataLoaded += OnPlayerDataLoaded;
        
        // Authentication finishes asynchronously, and OnPlayerAuthenticated requests friend scores
        // when it succeeds.
        if( F84GameCenterBinding.isGameCenterAvailable )
        	F84GameCenterBinding.AuthenticateLocalPlayer();
        
        SessionStats.Instance.OnSessionStart();
		
		Debug.Log("Current Distance: " + GameState.Instance.CurrentDistance);
	}
	
	/// <summary>
	/// Mirrors OnEnable handler for handler, then ends the session and drops friend data; the data
	/// is reloaded after the next authentication.
	/// </summary>
	void OnDisable()
	{
		Adventurer.beginTurn -= TurnWorld;
		Adventurer.beginJump -= OnJump;
		Adventurer.beginFall -= OnFall;
		Adventurer.beginCrash -= OnCrash;
        Adventurer.platformBroken -= OnPlatformBroken;
		Adventurer.enterSlideBox -= OnEnterSlideBox;
		Adventurer.enterTurnTrigger -= OnEnterTurnTrigger;
		Adventurer.enterInclineStart -= OnEnterInclineStart;
		Adventurer.exitInclineStart -= OnExitInclineStart;
		Adventurer.enterInclineEnd -= OnEnterInclineEnd;
		Adventurer.enterBaseJumpStart -= OnEnterBaseJumpStart;
		Adventurer.exitBaseJumpStart -= OnExitBaseJumpStart;
		Adventurer.enterBaseJumpEnd -= OnEnterBaseJumpEnd;
		Adventurer.exitBaseJumpEnd -= OnExitBaseJumpEnd;
		Adventurer.enterRiverStart -= OnEnterRiverStart;
		Adventurer.exitRiverStart -= OnExitRiverStart;
		Adventurer.enterRiverEnd -= OnEnterRiverEnd;
		Adventurer.enterLoadingGap -= OnEnterLoadingGap;
		Adventurer.enterGully -= OnEnterGully;
		Adventurer.exitGully -= OnExitGully;
		Adventurer.beginTrip -= OnTrip;
		Adventurer.beginEaten -= OnEaten;
		Adventurer.boostEnabled -= OnBoostEnabled;
		Adventurer.boostFading -= OnBoostFading;
        Adventurer.boostDisabled -= OnBoostDisabled;
        Adventurer.death -= OnDeath;
        Adventurer.spiritOfAdventureEnabled -= OnSpiritOfAdventureEnabled;
		Collectible.collected -= OnCollected;
		PowerUp.Collected -= OnPowerUpCollected;
		GameState.StartNewGame -= StartNewGame;
		GameState.GameOver -= OnGameOver;
        F84GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        F84GameCenterManager.friendsScoresLoaded -= OnFriendsScoresLoaded;
        F84GameCenterManager.playerDataLoaded -= OnPlayerDataLoaded;
        
        SessionStats.Instance.OnSessionEnd();
		friendScores.Clear();
	}
    
    /// <summary>
    /// First step of a two-step friend load: request the top ten friend scores here, then request
    /// aliases in OnFriendsScoresLoaded.
    /// </summary>
    void OnPlayerAuthenticated()
    {
        Debug.Log("OnPlayerAuthenticated");
        // Cleared first so a repeated authentication does not add duplicate friends.
        friendScores.Clear();
        F84GameCenterBinding.RetrieveTopTenFriendsScores("com.lanvadex.survivalrun.meterstraveled");
    }
    
    /// <summary>
    /// Records each friend's id and score with every displayed flag set, so no marker appears until
    /// StartNewGame resets the flags, then requests aliases for the same ids. Nothing is stored
    /// when no scores arrive or the player is not authenticated.
    /// </summary>
    void OnFriendsScoresLoaded(PlayerScore[] playerScores)
    {
        Debug.Log("OnFriendsScoresLoaded");

        if( F84GameCenterBinding.isPlayerAuthenticated && playerScores.Length > 0 )
        {
        	string[] playerIds = new string[playerScores.Length];

        	Debug.Log("playerScores.Length = " + playerScores.Length);
	        for( int i = 0; i < playerScores.Length; i++ )
	        {
	        	playerIds[i] = playerScores[i].playerId;
				FriendScore friendScore = new FriendScore();
				friendScore.playerId = playerScores[i].playerId;
				friendScore.score = playerScores[i].score;
				friendScore.wasDisplayed = true;
				friendScore.tempWasDisplayedLeft = true;
				friendScore.tempWasDisplayedRight = true;
				friendScores.Add(friendScore);
	        }
	        
        	F84GameCenterBinding.LoadPlayerData(playerIds);
        }
    }
    
    /// <summary>
    /// Matches each returned alias to the stored friend with the same id; only the first match is
    /// set, and aliases with no matching friend are ignored.
    /// </summary>
    void OnPlayerDataLoaded(PlayerAlias[] playerAliases)
    {
    	Debug.Log("OnPlayerDataLoaded");
    	for( int i = 0; i < playerAliases.Length; i++ )
    	{
	    	for( int j = 0; j < friendScores.Count; j++ )
	    	{
	    		if( friendScores[j].playerId == playerAliases[i].playerId )
	    		{
	    			Debug.Log("Setting alias: " + playerAliases[i].alias);
	    			friendScores[j].alias = playerAliases[i].alias;
	    			break;
	    		}
	    	}
    	}
    }
    
    /// <summary>
    /// Caches the main camera and this transform before Start, and widens the field of view to 71
    /// when the camera is 1136 pixels high.
    /// </summary>
    void Awake()
    {
    	// With Retina screens, pixelHeight is 1136
    	mainCamera = Camera.main;
    	if( mainCamera.pixelHeight == 1136.0f )
    	{
	    	mainCamera.fieldOfView = 71.0f;
    	}
    	
    	worldTransform = transform;
    	
		// Needs an object tagged AudioListener that carries a MusicManager, otherwise GetComponent
		// is called on null.
		MusicMgr = GameObject.FindGameObjectWithTag("AudioListener").GetComponent<MusicManager>();
    }
	
	/// <summary>
	/// Runs after every Awake, so GameState.Instance and the scene transforms exist. It saves the
	/// camera pose and water height that StartNewGame restores, then builds caches and tween
	/// configs, which StartNewGame depends on.
	/// </summary>
	void Start()
	{
		gameState = GameState.Instance;
		instance = this;
		// The first water strip's starting height becomes the normal floor level, restored after
		// stages that raise or lower the water.
		initialFloorHeight = WaterTransforms[0].position.y;
		initialCameraRotation = CameraTransform.rotation;
		initialCameraPosition = CameraTransform.position;
		initialCameraLocalPosition = CameraTransform.localPosition;
		
		InitializePrefabCaches();
		InitializeTweenConfigs();
	}
	
	void OnApplicationPause(bool isPaused)
	{
		Debug.Log("OnApplicationPause: " + isPaused);
		SessionStats.Instance.OnApplicationPause(isPaused);
		if(isPaused)
		{
			// Application is paused
			GameState.Instance.SetString(GameState.SaveKey.LastTimeExited, System.DateTime.Now.ToString());
			GameState.Instance.WriteSaveDataToMemCard();
		}
		else
		{
			// The player just resumed the application
			GameState.Instance.CheckForNotification();
			// On resume, pending notifications are checked and a collection is forced before play
			// continues.
			GC.Collect();
		}
	}
	
	/// <summary>
	/// Returns one slot per environment. When the array's first prefab is set, it creates a named
	/// cache object under preloadedCachesTransform, fills it with cacheInitialSize copies, stores
	/// it in slot 0 and records its starting objects.
	/// </summary>
	private PrefabCache[] CreatePrefabCacheArray(GameObject[] prefabArray, int cacheInitialSize)
	{
		PrefabCache[] cacheArray = new PrefabCache[EnvironmentCount];
		if( prefabArray[0] != null )
		{
			GameObject cacheGameObject = new GameObject();
			cacheGameObject.transform.parent = preloadedCachesTransform;
			cacheGameObject.name = "Cache-" + prefabArray[0].name;
			cacheArray[0] = cacheGameObject.AddComponent<PrefabCache>();
			cacheArray[0].Initialize(prefabArray[0], cacheInitialSize, false);
			cacheArray[0].InitialObjects = new List<GameObject>(cacheArray[0].PrefabQueue);
		}
		
		return cacheArray;
	}
	
	/// <summary>
	/// Starts an additive async load of the background scene; FillConnections keeps the Gully stage
	/// locked until BackgroundLoader.IsLoadingComplete is true. Then it builds every pool.
	/// </summary>
	private void InitializePrefabCaches()
	{
		Application.backgroundLoadingPriority = ThreadPriority.Normal;
		Application.LoadLevelAdditiveAsync("BackgroundLoadingScene");
		
		preloadedCachesTransform = new GameObject("PreloadedCachesTransform").transform;
		
		GameObject cacheGameObject;
		
		cacheGameObject = new GameObject();
		cacheGameObject.transform.parent = preloadedCachesTransform;
		cacheGameObject.name = "Cache-CavePrefab";
		CaveCache = cacheGameObject.AddComponent<PrefabCache>();
		CaveCache.Initialize(CavePrefab, 1, false);
		
		
		cacheGameObject = new GameObject();
		cacheGameObject.transform.parent = preloadedCachesTransform;
		cacheGameObject.name = "Cache-MegaCoinPrefab";
		MegaCoinCache = cacheGameObject.AddComponent<PrefabCache>();
		MegaCoinCache.Initialize(MegaCoinPrefab, 1, true);
		
		cacheGameObject = new GameObject();
		cacheGameObject.transform.parent = preloadedCachesTransform;
		cacheGameObject.name = "Cache-CoinMagnetPrefab";
		CoinMagnetCache = cacheGameObject.AddComponent<PrefabCache>();
		CoinMagnetCache.Initialize(CoinMagnetPrefab, 1, true);
		
		cacheGameObject = new GameObject();
		cacheGameObject.transform.parent = preloadedCachesTransform;
		cacheGameObject.name = "Cache-BoostPrefab";
		BoostCache = cacheGameObject.AddComponent<PrefabCache>();
		BoostCache.Initialize(BoostPrefab, 1, false);
		
		// The second argument sets how many copies each pool makes up front: straights and gully
		// straights get 4, giant rocks 8, and most single-use pieces 1.
		StraightCaches = CreatePrefabCacheArray (StraightPrefabs, 4);
		CornerRightCaches = CreatePrefabCacheArray (CornerRightPrefabs, 1);
		CornerLeftCaches = CreatePrefabCacheArray (CornerLeftPrefabs, 1);
		IntersectionCaches = CreatePrefabCacheArray(IntersectionPrefabs, 1);
		
		
		JumpCaches = CreatePrefabCacheArray(JumpPrefabs, 3);
		SlideCaches = CreatePrefabCacheArray(SlidePrefabs, 2);
		ForcedSlideCaches = CreatePrefabCacheArray(ForcedSlidePrefabs, 2);
		GapCaches = CreatePrefabCacheArray(GapPrefabs, 1);
		RunningLogCaches = CreatePrefabCacheArray(RunningLogPrefabs, 1);
		
		JungleWaterfallCache = new PrefabCache();
		
		ForestPlatformWaterfallCache = new PrefabCache();
		
		GullyStraightCaches = CreatePrefabCacheArray(GullyStraightPrefabs, 4);
		GullyStraight2Caches = CreatePrefabCacheArray(GullyStraight2Prefabs, 4);
		GullyRightCaches = CreatePrefabCacheArray(GullyRightPrefabs, 2);
		GullyLeftCaches = CreatePrefabCacheArray(GullyLeftPrefabs, 2);
		GullyIntersectionCaches = CreatePrefabCacheArray(GullyIntersectionPrefabs, 2);
		
		GullyJumpAndSlideCaches = CreatePrefabCacheArray(GullyJumpAndSlidePrefabs, 2);
		EdgeLeftCaches = CreatePrefabCacheArray(EdgeLeftPrefabs, 2);
		EdgeRightCaches = CreatePrefabCacheArray(EdgeRightPrefabs, 2);
		
		StageChangeCaches = CreatePrefabCacheArray(StageChangePrefabs, 2);
		StampedeCaches = CreatePrefabCacheArray(StampedePrefabs, 1);
		
		InclineStartCaches = CreatePrefabCacheArray(InclineStartPrefabs, 1);
		InclineEndCaches = CreatePrefabCacheArray(InclineEndPrefabs, 1);
		InclineCaches = CreatePrefabCacheArray(InclinePrefabs, 2);
		InclineLeftCaches = CreatePrefabCacheArray(InclineLeftPrefabs, 1);
		InclineRightCaches = CreatePrefabCacheArray(InclineRightPrefabs, 1);
		
		GullyExitCaches = CreatePrefabCacheArray(GullyExitPrefabs, 1);
		GiantRockCaches = CreatePrefabCacheArray(GiantRockPrefabs, 8);
		TripCaches = CreatePrefabCacheArray(TripPrefabs, 1);
		DuneCaches = CreatePrefabCacheArray(DunePrefabs, 2);
		TreesCaches = CreatePrefabCacheArray(TreesPrefabs, 2);
		
		BaseJumpStartCaches = CreatePrefabCacheArray(BaseJumpStartPrefabs, 1);
		BaseJumpEndCaches = CreatePrefabCacheArray(BaseJumpEndPrefabs, 1);
		BaseJumpStraightCaches = CreatePrefabCacheArray(BaseJumpStraightPrefabs, 3);
		BaseJumpWaterfallCaches = CreatePrefabCacheArray(BaseJumpWaterfallPrefabs, 1);
		BaseJumpDoubleCaches = CreatePrefabCacheArray(BaseJumpDoublePrefabs, 1);
		BaseJumpDouble2Caches = CreatePrefabCacheArray(BaseJumpDouble2Prefabs, 1);
		
		RiverCaches = CreatePrefabCacheArray(RiverPrefabs, 1);
		River2Caches = CreatePrefabCacheArray(River2Prefabs, 1);
		RiverStartCaches = CreatePrefabCacheArray(RiverStartPrefabs, 1);
		RiverEndCaches = CreatePrefabCacheArray(RiverEndPrefabs, 1);
		RiverCrocLeftCaches = CreatePrefabCacheArray(RiverCrocLeftPrefabs, 1);
		RiverCrocRightCaches = CreatePrefabCacheArray(RiverCrocRightPrefabs, 1);
		RiverOverheadCaches = CreatePrefabCacheArray(RiverOverheadPrefabs, 1);
		PatagoniaPillarCache = new PrefabCache();
		
		
		
		ForestLoadingGapCache = new PrefabCache();
	}
	
	private void InitializeTweenConfigs()
	{
		// Intro start position: the camera's current position with z set to -15. It is used with
		// Go.from, so the camera flies from there to where it already is.
		Vector3 origin = CameraTransform.position;
		origin.z = -15f;
		introMoveTweenConfig = new TweenConfig()
			.localPosition(origin, false)
			.setEaseType(EaseType.CubicOut);
		
		// Rotates the camera origin back from the 180° intro spin. On completion it zeroes the
		// camera origin and restores the camera's saved rotation and position.
		introRotateTweenConfig = new TweenConfig()
			.rotation(new Vector3(0.0f, 0f, 0f))
			.setEaseType(EaseType.CubicIn)
			.onComplete(thisTween => {
				CameraOrigin.rotation = Quaternion.identity;
				CameraTransform.rotation = initialCameraRotation;
				CameraTransform.position = initialCameraPosition;
			});
		
		// The target position is read once here, so moving CoinTargetTransform later does not
		// change where coins fly. On completion the coin is parked at a random far-off point, its
		// child goes back to layer 10, and it leaves coinsMovingToMeter.
		coinToMeterTweenConfig = new TweenConfig()
			.position(CoinTargetTransform.position)
			.setEaseType(EaseType.CubicOut)
			.onComplete(thisTween => {
				Transform target = (Transform)((Tween)thisTween).target;
				float offscreen = UnityEngine.Random.Range(1000f, 2000f);
				target.position = new Vector3(offscreen, offscreen, -offscreen);
				target.GetChild(0).gameObject.layer = 10;
				coinsMovingToMeter.Remove(target.gameObject);
			});
		
		// TurnWorld sets the camera origin to the turn angle and tweens it back to zero, so the
		// view swings smoothly after the world has already snapped round.
		turnWorldCameraTweenConfig = new TweenConfig()
			.eulerAngles(Vector3.zero)
			.setEaseType(EaseType.CubicOut)
			.onComplete(thisTween => {
				CameraOrigin.rotation = Quaternion.identity;
			});
		
		turnWorldAnimalsTweenConfig = new TweenConfig()
			.eulerAngles(Vector3.zero)
			.setEaseType(EaseType.CubicOut);
		
		// Incline camera tilt: entering ends at -20° about X, and leaving eases back to zero and
		// then clears the rotation exactly.
		enterInclineCameraTweenConfig = new TweenConfig()
			.eulerAngles(new Vector3(-20f, 0f, 0f))
			.setEaseType(EaseType.Linear);
		
		exitInclineCameraTweenConfig = new TweenConfig()
			.eulerAngles(Vector3.zero)
			.setEaseType(EaseType.Linear)
			.onComplete(thisTween => {
				CameraOrigin.rotation = Quaternion.identity;
			});
		
		// Slide boxes drop the camera origin 1.75 units and tilt it -20°, and the exit config
		// returns both to zero.
		enterSlideBoxCameraOriginTweenConfig = new TweenConfig()
			.position(new Vector3(0.0f, -1.75f, 0.0f), false, true)
			.eulerAngles(new Vector3(-20f, 0f, 0f))
			.setEaseType(EaseType.CubicOut);
		
		exitSlideBoxCameraOriginTweenConfig = new TweenConfig()
			.position(Vector3.zero, false, true)
			.eulerAngles(Vector3.zero)
			.setEaseType(EaseType.Linear);
		
		
		enterSlideBoxCameraTweenConfig = new TweenConfig()
			.localEulerAngles(new Vector3(30f, 0f, 0f))
			.setEaseType(EaseType.CubicOut);
		
		exitSlideBoxCameraTweenConfig = new TweenConfig()
			.localEulerAngles(new Vector3(20f, 0f, 0f))
			.setEaseType(EaseType.Linear);
		
		// Animals fall back to z -20 while the player slides, out of view behind the camera.
		enterSlideBoxAnimalsTweenConfig = new TweenConfig()
			.position(new Vector3(0.0f, 0.0f, -20f))
			.setEaseType(EaseType.Linear);
		
		Vector3 look_down_pos = new Vector3(0.0f, -1f, 0.0f);
		// Entering a base jump lowers the camera origin by 1 and tilts it -20° while the world is
		// turned vertical.
		enterBaseJumpCameraMoveTweenConfig = new TweenConfig()
			.localPosition(look_down_pos, false, true)
			.eulerAngles(new Vector3(-20f, 0f, 0f))
			.setEaseType(EaseType.Linear);
		
		// The two halves of the dolly at the end of a base jump: in to local z -8, then back to 0.
		// OnEnterBaseJumpEnd chains them.
		enterBaseJumpEndCameraMoveInTweenConfig = new TweenConfig()
			.localPosition(new Vector3(0.0f, 0.0f, -8f), false, false, true)
			.setEaseType(EaseType.CubicOut);
		
		enterBaseJumpEndCameraMoveOutTweenConfig = new TweenConfig()
			.localPosition(new Vector3(0.0f, 0.0f, 0f), false, false, true)
			.setEaseType(EaseType.CubicOut);
		
		enterBaseJumpEndCameraRotateTweenConfig = new TweenConfig()
			.eulerAngles(new Vector3(-20f, 0f, 0f))
			.setEaseType(EaseType.Linear);
		
		exitBaseJumpCameraMoveTweenConfig = new TweenConfig()
			.localPosition(Vector3.zero, false, true)
			.eulerAngles(Vector3.zero)
			.setEaseType(EaseType.Linear);
		
		// Lowers the camera origin 0.95 units for the river ride; exitRiverCameraTweenConfig
		// returns it at the river's end.
		enterRiverCameraTweenConfig = new TweenConfig()
			.localPosition(new Vector3(0.0f, -0.95f, 0f), false, true);
		
		exitRiverCameraTweenConfig = new TweenConfig()
			.localPosition(Vector3.zero, false, true);
	}
	
	/// <summary>
	/// Resets everything for a new run and must follow Start, since it uses the caches, tween
	/// configs and saved camera pose. It stops pending invokes and tweens, recycles every piece,
	/// resets counters and flags, places the cave and fills two runs, sets visuals, then resets the
	/// animals and the adventurer.
	/// </summary>
	public void StartNewGame()
	{
		Debug.Log ("StartNewGame");
		// Cancels delayed calls left from the previous run, such as ShowTutorial, OnExitSlideBox
		// and BeginJump.
		CancelInvoke ();
		iTween.Stop ();
		Go.killAllTweens();
		
		mainCamera.gameObject.SetActiveRecursively(true);
		
		gameState.CurrentDistance = 0L;
		Time.timeScale = 1f;
		
		// Pieces are recycled before the list is cleared, because DestroyPlatform leaves
		// platformTransforms alone.
		foreach( Transform oldPlatformTransform in platformTransforms )
		{
			DestroyPlatform( oldPlatformTransform.gameObject );
		}
		platformTransforms.Clear();
		// The coins' tweens were killed just above, so the completion step that parks them is not
		// relied on; they are parked here instead.
		RemoveAllCoinsMovingToMeter();
		
		collectibleSpawner.ForceCleanup();
		
		SpeedRatio = 0f;
		
		environmentBeingGenerated = InitialEnvironment;
		environmentBeingDisplayed = InitialEnvironment;
		
		stageBeingGenerated = Stage.Platforms;
		stageBeingDisplayed = stageBeingGenerated;
		previousStageBeingGenerated = stageBeingDisplayed;
		
		// Default pacing: 3 or 4 runs per stage, 6 to 10 straights per run, and 4 or 5 straights
		// between obstacles. The first stage uses exactly 3 runs.
		minSectionsCountdown = 3;
		maxSectionsCountdown = 5;
		
		sectionsCountdown = 3;
		
		minStraightConnections = 6;
		maxStraightConnections = 11;
		
		minObstacleCountdown = 4;
		maxObstacleCountdown = 6;
		
		// The first obstacle comes after 8 eligible straights and the first power-up after 25.
		obstacleCountdown = 8;
		obstacleIndex = -1;
		
		powerUpCountdown = 25;
		
		ledgeCountdown = 0;
		
		acceleration = NormalAcceleration;
		
		distanceMarkerTargetIndex = 0;
		
		collectibleCount = 0;
		
		collectibleCountdown = 8;
		collectibleRemainingSpace = CollectibleSpacing;
		
		hoverTimer = 0f;
		
		distanceTravelled = 0.0f;
		
		isHighScoreMarkerDisplayed = false;
		// Runs shorter than 50 m count as already shown, so no longest-run marker is placed.
		if( gameState.LongestRun < 50L )
		{
			isHighScoreMarkerDisplayed = true;
		}
		
		multiplier = 10f;
		currentSpeed = MinSpeed;
		preBoostSpeed = currentSpeed;
		preDeathSpeed = -100f;
		currentMaxSpeed = NormalMaxSpeed;
		
		isTransitioningEnvironment = false;
		
		areAnimalsJumping = false;
		
		areAnimalsChasing = true;
		animalsChaseTimer = 0.0f;
		
		isSpawningCollectibles = false;
		isWithinSlideBox = false;
		collectibleSlidingDistance = 0.0f;
		
		isBoostEnabled = false;
		isBoostFading = false;
		
		isFirstIncline = true;
		isFirstSectionAfterEnvironmentChange = false;
		isParagliderActive = false;
		doesSectionHaveStampede = false;
		
		isInBaseJump = false;
		isInMiningCart = false;
		
		isSpawningTreasure = false;
		
		wasGoldenGrubCollected = false;
		wasGoldenGrubSpawned = false;
		
		hasEnteredGully = false;
		
		hasGeneratedFirstIncline = false;
		// Scales the grub distance with level. At half of MaxLevel it is 1000 + 0.5 × 4000 = 3000
		// m.
		float levelRatio = (float)gameState.CurrentLevel / GameState.MaxLevel;
		goldenGrubDistance = MinGrubSpawnDistance + levelRatio * 4000f;
		
		for( int i = 0; i < friendScores.Count; i++ )
		{
			FriendScore friendScore = friendScores[i];
			// With friend markers off, every flag is set true, which stops
			// CheckSectionForDistanceMarkers from placing any friend marker.
			friendScore.wasDisplayed = !gameState.AreFriendMarkersActive;
			friendScore.tempWasDisplayedLeft = !gameState.AreFriendMarkersActive;
			friendScore.tempWasDisplayedRight = !gameState.AreFriendMarkersActive;
			Debug.Log(friendScore.playerId + " / " + friendScore.alias + " / "+friendScore.score);
		}
		
		
		// -1 means no tutorial. Steps 0 to 3 steer run lengths, obstacles and coins in TurnWorld,
		// FillConnections and GetPlatformPrefabCache.
		tutorialIndex = gameState.IsTutorialActive ? 0 : -1;
		tutorialSectionsCountdown = 5;
		tutorialTurnIndex = 0;
		
		// Forest is marked visited and the reset loop in FillConnections starts at index 1, so
		// Forest is never drawn again as a new environment during the run.
		wasEnvironmentVisited[(int)Environment.Forest] = true;
		for( int i = 1; i < EnvironmentCount; i++ )
		{
			wasEnvironmentVisited[i] = false;
		}
		
		completedEnvironmentCount = 0;
		
		CollectibleSpawner.CurrentColorCount = 1;
		
		// Only power-ups with an upgrade level above 0 can appear. With an empty list, only
		// treasure mega coins and eagle coins are placed.
		currentPowerUpCaches.Clear();
		if( gameState.MegaCoinLevel > 0 )
			currentPowerUpCaches.Add( MegaCoinCache );
		if( gameState.CoinMagnetLevel > 0 )
			currentPowerUpCaches.Add( CoinMagnetCache );
		if( gameState.BoostLevel > 0 )
			currentPowerUpCaches.Add( BoostCache );
		
		
		// Origin carries the world's turns and slopes. The world transform and the platform
		// container are reset beneath it.
		Origin.rotation = Quaternion.identity;
		
		worldTransform.parent = Origin;
		worldTransform.position = Vector3.zero;
		worldTransform.rotation = Quaternion.identity;
		worldTransform.localScale = new Vector3(1f, 1f, 1f);
		
		PlatformContainerTransform.localPosition = Vector3.zero;
		
		CameraOrigin.position = Vector3.zero;
		CameraOrigin.rotation = Quaternion.identity;
		// The camera is unparented while its saved world pose is restored and then reparented, so
		// the restore is not offset by the camera origin's state.
		CameraTransform.parent = null;
		CameraTransform.rotation = initialCameraRotation;
		CameraTransform.position = initialCameraPosition;
		CameraTransform.parent = CameraOrigin;
		// The camera origin starts turned 180°, and the intro tweens rotate it to 0 over 4 s while
		// the camera moves in from z -15.
		CameraOrigin.rotation = Quaternion.Euler(0f, 180f, 0f);
		
		Go.from(CameraTransform, 4f, introMoveTweenConfig);
		Go.to(CameraOrigin, 4f, introRotateTweenConfig);
		
		
		// The cave is the first piece, placed at the world's local origin. Setting ParentCache
		// lets DestroyPlatform return it to CaveCache.
		GameObject platformGameObject = CaveCache.Spawn();
		PlatformPiece platformPiece = platformGameObject.GetComponent<PlatformPiece>();
		platformPiece.ParentCache = CaveCache;
		
		Transform platformTransform = platformGameObject.transform;
		platformTransform.parent = worldTransform;
		platformTransform.localPosition = Vector3.zero;
		platformTransform.localRotation = Quaternion.identity;
		
		platformTransforms.Add(platformTransform);
		
		// The first run after the cave has maxStraightConnections (11) straights, and the run
		// after that run's end piece gets 6.
		straightConnectionsForSection = maxStraightConnections;
		currentJointPiece = platformPiece;
		FillConnections(platformPiece, straightConnectionsForSection);
		
		straightConnectionsForSection = 6;
		// currentJointPiece is updated before each FillConnections call because FillConnections
		// reads its type when a run ends.
		currentJointPiece = GetEndPiece(platformPiece);
		FillConnections(currentJointPiece, straightConnectionsForSection);
		
		FillDistanceMarkers();
		FillGoldenGrubs();
		
		// Fog, background and floor texture switch at once here. Later environment changes blend
		// the fog over FogFadeTime.
		RenderSettings.fogColor = EnvironmentColors[(int)environmentBeingGenerated];
		mainCamera.backgroundColor = EnvironmentColors[(int)environmentBeingGenerated];
		
		FloorMaterial.SetTexture("_MainTex", FloorTextures[(int)environmentBeingGenerated]);
		
		for( int i = 0; i < WaterTransforms.Length; i++ )
		{
			Vector3 waterPosition = WaterTransforms[i].position;
			// Swamp water sits at y -3; every other environment uses the saved floor height.
			if( environmentBeingGenerated == Environment.Swamp )
			{
				waterPosition.y = -3f;
			}
			else
			{
				waterPosition.y = initialFloorHeight;
			}
			WaterTransforms[i].position = waterPosition;
		}
		
		AnimalsTransform.gameObject.SetActiveRecursively(true);
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);
		AnimalsTransform.rotation = Quaternion.identity;
		AnimalsTransform.GetChild(0).GetComponent<Animation>().Play();
		
		adventurer.Reset();
		
		
		
		foreach(AudioSource source in StampedeSources)
		{
			source.enabled = true;
		}
		
		if( gameState.IsTutorialActive )
		{
			// The first tutorial step appears 3.5 s into the 4 s intro.
			Invoke("ShowTutorial", 3.5f);
		}
	}
	
	/// <summary>
	/// Silences the stampede audio, stores the final distance, and reports the all-environments
	/// achievement when OnExitGully ran at least five times this run.
	/// </summary>
	private void OnGameOver()
	{
		foreach(AudioSource source in StampedeSources)
		{
			source.enabled = false;
		}
		
		GameState.Instance.CurrentDistance = (long)distanceTravelled;
		
		if( completedEnvironmentCount >= EnvironmentCount )
		{
			// Report GameCenter achievement
			F84GameCenterBinding.ReportAchievement("com.lanvadex.survivalrun.AllEnvironments", 1.0f);
			GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.AllEnvironments, true);
		}
	}
	
	
	void ShowTutorial()
	{
		FireEventStartTutorialStage();
	}
	
	/// <summary>
	/// Physics-step loop, skipped while crashing or dead except for the animals' hop. It moves
	/// speed toward currentMaxSpeed, slides the world back, follows the player sideways with the
	/// camera and animals, fires distance markers, rebases far-off coordinates, scrolls water,
	/// blends fog and adds score.
	/// </summary>
	void FixedUpdate()
	{
		if( adventurer.movementState != Adventurer.MovementState.Crashing &&
		    adventurer.movementState != Adventurer.MovementState.Dead )
		{
			// Update Speed
			if( currentSpeed > currentMaxSpeed )
			{
				currentSpeed -= acceleration * Time.deltaTime;
				if( currentSpeed < currentMaxSpeed )
				{
					currentSpeed = currentMaxSpeed;
					acceleration = NormalAcceleration;
					currentMaxSpeed = NormalMaxSpeed;
				}
			}
			else
			{
				// Below the cap, speed climbs and is clamped. A boost sets acceleration to the
				// gap, so 25 to 60 m/s at 35 m/s² arrives in about 1 s.
				currentSpeed += acceleration * Time.deltaTime;
				if( currentSpeed > currentMaxSpeed )
				{
					currentSpeed = currentMaxSpeed;
				}
			}
			
			
			SpeedRatio = (currentSpeed - MinSpeed) / (NormalMaxSpeed - MinSpeed);
			
			// Update World
			float speedModifier = 1f;
			// Base jumps and mining carts move the world half again as fast without changing
			// currentSpeed, so SpeedRatio and water speed do not see it.
			if( isInBaseJump || isInMiningCart )
			{
				speedModifier = 1.5f;
			}
			
			Vector3 pos = worldTransform.position;
			// Distance this step. At 20 m/s, a 0.02 s step moves the world 0.4 units back and adds
			// 0.4 to distanceTravelled.
			float dist = speedModifier * currentSpeed * Time.deltaTime;
			distanceTravelled += dist;
			pos.z -= dist;
			
			
			worldTransform.position = pos;
			
			gameState.CurrentDistance = (long)distanceTravelled;
			
			// Update Camera
			Vector3 cameraPosition = CameraOrigin.localPosition;
			// The camera origin follows the player's sideways position; in base jumps it follows
			// only three quarters of it.
			cameraPosition.x = Adventurer.AdventurerTransform.localPosition.x;
			if( isInBaseJump )
			{
				cameraPosition.x *= 0.75f;
			}
			CameraOrigin.localPosition = cameraPosition;
			
			// Update Animals Chase
			if( areAnimalsChasing && !isWithinSlideBox && adventurer.movementState != Adventurer.MovementState.Falling )
			{
				Vector3 animalsPosition = AnimalsTransform.localPosition;
				
				animalsPosition.x = Adventurer.AdventurerTransform.localPosition.x;
				
				animalsChaseTimer += Time.deltaTime;
				// The chase times out after 15 s, and then the animals are hidden.
				float chaseRatio = animalsChaseTimer / 15f;
				if( chaseRatio >= 1f )
				{
					chaseRatio = 1f;
					areAnimalsChasing = false;
					AnimalsTransform.gameObject.SetActiveRecursively(false);
				}
				
				// The animals drift from z 0 to -1 across the chase; at 7.5 s they are at -0.5.
				animalsPosition.z = -chaseRatio * AnimalsChaseDistance;
				
				AnimalsTransform.localPosition = animalsPosition;
			}
			
			
			// At most one marker fires per step. Indices advance in order, and -1 ends the checks.
			if( distanceMarkerTargetIndex != -1 && distanceTravelled > MarkerDistances[distanceMarkerTargetIndex] )
			{
				FireEventDistanceMarkerHit( MarkerDistances[distanceMarkerTargetIndex] );
				
				distanceMarkerTargetIndex++;
				if( distanceMarkerTargetIndex == MarkerDistances.Length )
				{
					distanceMarkerTargetIndex = -1;
				}
			}
			
			// Floating origin: when the world drifts more than 300 units on any axis, each listed
			// piece is shifted by the world's offset before the world returns to zero, so pieces
			// keep their positions while coordinates stay small. distanceTravelled is not
			// affected.
			if( pos.z < -300 || pos.z > 300 || pos.y < -300 || pos.y > 300 || pos.x < -300 || pos.x > 300 )
			{
				foreach( Transform platformTransform in platformTransforms )
				{
					platformTransform.position = platformTransform.position + worldTransform.position;
				}
				worldTransform.position = Vector3.zero;
			}
			
			// Update Water
			UpdateWater();
			
			// Update Environment Transition
			if( isTransitioningEnvironment )
			{
				// Colour moves linearly from fromColor to toColor over 2 s, reaching the midpoint
				// after 1 s.
				fogFadeTimer += Time.deltaTime;
				float ratioToTransition = fogFadeTimer / FogFadeTime;
				if( ratioToTransition >= 1f )
				{
					isTransitioningEnvironment = false;
					ratioToTransition = 1f;
				}
				
				Color curColor = Color.Lerp(fromColor, toColor, ratioToTransition);
				RenderSettings.fogColor = curColor;
				mainCamera.backgroundColor = curColor;
			}
			
			if( adventurer.movementState != Adventurer.MovementState.Falling )
			{
				// Score grows by distance times (level + 10), truncated each step: 0.5 m at level
				// 5 adds (long)7.5 = 7. Nothing is added while falling.
				gameState.CurrentScore += (long)(dist * (gameState.CurrentLevel + 10));
			}
		}
		
		// The hop continues even while crashing or dead, so animals already in the air land.
		if( areAnimalsJumping )
		{
			UpdateAnimalsJump();
		}
	}
	
	/// <summary>
	/// Scrolls each water strip back at currentSpeed and moves it 200 units ahead once it passes z
	/// -80, so the strips repeat endlessly.
	/// </summary>
	void UpdateWater()
	{
		for( int i = 0; i < WaterTransforms.Length; i++ )
		{
			Vector3 pos = WaterTransforms[i].localPosition;
			pos.z = pos.z - currentSpeed * Time.deltaTime;
			if( pos.z < -80f )
			{
				pos.z += 200f;
			}
	
			WaterTransforms[i].localPosition = pos;
		}
	}
	
	/// <summary>
	/// The height follows -4r² + 4r with r = timer / 0.5, which peaks at 1 unit when r = 0.5 (timer
	/// 0.25 s). When r reaches 1 the value is 0 and the hop ends.
	/// </summary>
	void UpdateAnimalsJump()
	{
		animalsJumpTimer += Time.deltaTime;
		
		float animalsJumpRatio = animalsJumpTimer / AnimalsJumpTime;
		animalsJumpRatio = -4f * animalsJumpRatio * animalsJumpRatio + 4f * animalsJumpRatio;
		if( animalsJumpRatio <= 0 )
		{
			animalsJumpRatio = 0;
			areAnimalsJumping = false;
		}
		
		Vector3 animalsPosition = AnimalsTransform.position;
		animalsPosition.y = animalsJumpRatio * AnimalsJumpHeight;
		AnimalsTransform.position = animalsPosition;
	}
	
	/// <summary>
	/// The animals hop 0.2 s after the player through BeginJump, so they appear to follow the jump.
	/// </summary>
	void OnJump()
	{
		Invoke("BeginJump", AnimalsJumpDelay);
	}
	
	/// <summary>
	/// Saves the speed for a revive, then sets the cap to 0 with a rate that stops the run in 0.5 s
	/// (30 m/s gives 60 m/s²). The animals walk 10 units back over 5.5 s.
	/// </summary>
	void OnFall()
	{
		preDeathSpeed = currentSpeed;
		currentMaxSpeed = 0.0f;
		acceleration = currentSpeed / 0.5f;
		
		Vector3 animalsPosition = AnimalsTransform.position;
		animalsPosition.z -= 10.0f;
		
		TweenConfig animalsRunDefaultTweenConfig = new TweenConfig()
			.position(animalsPosition)
			.setEaseType(EaseType.Linear);
		
		Go.to(AnimalsTransform, 5.5f, animalsRunDefaultTweenConfig);
	}
	
	/// <summary>
	/// Stops camera-origin tweens and the pending slide-box exit, so no turn or slide camera motion
	/// runs after a crash.
	/// </summary>
	void OnCrash()
	{
		Go.killAllTweensWithTarget(CameraOrigin);
		CancelInvoke("OnExitSlideBox");
	}
	
	/// <summary>
	/// A trip restarts the chase from the beginning and shows the animals again, facing forward.
	/// </summary>
	void OnTrip()
	{
		areAnimalsChasing = true;
		animalsChaseTimer = 0.0f;
		AnimalsTransform.rotation = Quaternion.identity;
		AnimalsTransform.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Stops the run animation and moves the animals onto the player's x, 1.5 units ahead, in 0.1
	/// s.
	/// </summary>
	void OnEaten()
	{
		Vector3 eatPosition = new Vector3(Adventurer.AdventurerTransform.position.x, 0.0f, 1.5f);

		AnimalsTransform.GetChild(0).GetComponent<Animation>().Stop();
		
		TweenConfig animalsEatTweenConfig = new TweenConfig()
			.position(eatPosition)
			.setEaseType(EaseType.Linear);
		
		Go.to(AnimalsTransform, 0.1f, animalsEatTweenConfig);
	}
	
	/// <summary>
	/// Swaps the intact model for the broken one and plays the exploding object's break animation
	/// at double normalized speed. The exploding object is hidden after 0.9 of the clip's length.
	/// </summary>
	void OnPlatformBroken(PlatformPiece brokenPlatform)
    {
        brokenPlatform.UnbrokenObject.SetActiveRecursively(false);
        brokenPlatform.BrokenObject.SetActiveRecursively(true);
        brokenPlatform.ExplodingObject.SetActiveRecursively(true);
        Animation animation = brokenPlatform.ExplodingObject.GetComponent<Animation>();
        animation["break"].normalizedSpeed = 2f;
        animation.Play("break");
        StartCoroutine( UpdateExplosion(brokenPlatform, animation["break"].length * 0.9f) );
    }
    
    /// <summary>
    /// Waits hideTime seconds on the coroutine, then hides the exploding object.
    /// </summary>
    IEnumerator UpdateExplosion(PlatformPiece brokenPlatform, float hideTime)
    {
        yield return new WaitForSeconds(hideTime);
        brokenPlatform.ExplodingObject.SetActiveRecursively(false);
        yield break;
    }
	
	/// <summary>
	/// Ignored while crashing or dead. Otherwise it tilts the camera to 30° at once, lowers the
	/// camera origin, and sends the animals back while the player slides.
	/// </summary>
	void OnEnterSlideBox()
	{
		if( adventurer.movementState != Adventurer.MovementState.Crashing &&
		    adventurer.movementState != Adventurer.MovementState.Dead )
		{
			isWithinSlideBox = true;

			CameraTransform.localRotation = Quaternion.Euler(30.0f, 0f, 0f);
			Go.to(CameraOrigin, 0.37f, enterSlideBoxCameraOriginTweenConfig);
			Go.to(AnimalsTransform, 0.15f, enterSlideBoxAnimalsTweenConfig);
			
			// 0.5 s later the camera comes back up. OnCrash cancels this invoke.
			Invoke("OnExitSlideBox", 0.5f);
		}
	}
	
	void OnExitSlideBox()
	{
		isWithinSlideBox = false;
		CameraTransform.localRotation = Quaternion.Euler(20.0f, 0f, 0f);
		Go.to(CameraOrigin, 0.37f, exitSlideBoxCameraOriginTweenConfig);
	}
	
	/// <summary>
	/// Raises the treasure event for the side FillConnections chose, only at intersections, without
	/// a boost and with the treasure map equipped. TurnWorld's autorun uses the same three
	/// conditions.
	/// </summary>
	void OnEnterTurnTrigger(PlatformPiece platform)
	{
		if( platform.PieceType == PlatformPiece.PlatformType.Intersection &&
		    !isBoostEnabled && gameState.IsGearEquipped(StoreItem.Gear.TreasureMap) )
		{
			if( isTreasureSpawningOnLeft )
			{
				FireEventEnterLeftTreasure();
			}
			else
			{
				FireEventEnterRightTreasure();
			}
		}
	}
	
	/// <summary>
	/// Acts once per environment while isFirstIncline is true. It ends the mining cart, parks the
	/// animals, drops the water far below, generates the next run, and marks the next run as the
	/// first after an environment change.
	/// </summary>
	void OnEnterInclineStart()
	{
		if( isFirstIncline )
		{
			isInMiningCart = false;
			
			areAnimalsChasing = false;
			
			AnimalsTransform.position = new Vector3(0f, 0f, -10f);
			
			for( int i = 0; i < WaterTransforms.Length; i++ )
			{
				Vector3 position = WaterTransforms[i].position;
				position.y = -100;
				WaterTransforms[i].position = position;
			}
			
			GeneratePlatformsAtEnvironmentChange();
			
			isFirstIncline = false;
			isFirstSectionAfterEnvironmentChange = true;
		}
	}

	/// <summary>
	/// Rebases the world so the pivot sits at the origin, then tilts Origin by InclineAngle about
	/// world X so the tilt turns about the pivot. The camera origin starts at -40° and tweens to
	/// -20° over 0.25 s.
	/// </summary>
	void OnExitInclineStart(Transform pivotTransform)
	{
		worldTransform.position = worldTransform.position - pivotTransform.position;
		Origin.Rotate(InclineAngle, 0f, 0f, Space.World);

		CameraOrigin.rotation = Quaternion.Euler(-40f, 0f, 0f);

		Go.to(CameraOrigin, 0.25f, enterInclineCameraTweenConfig);
	}
	
	/// <summary>
	/// Reverses the incline tilt about the new pivot and tweens the camera origin from 20° back to
	/// level.
	/// </summary>
	void OnEnterInclineEnd(Transform pivotTransform)
	{
		worldTransform.position = worldTransform.position - pivotTransform.position;
		Origin.Rotate(38.72f, 0f, 0f, Space.World);
		
		CameraOrigin.rotation = Quaternion.Euler(20.0f, 0f, 0f);
		
		Go.to(CameraOrigin, 0.25f, exitInclineCameraTweenConfig);
	}
	
	/// <summary>
	/// Stops the chase, drops the water far below, and generates the run after the base-jump start.
	/// </summary>
	void OnEnterBaseJumpStart()
	{
		areAnimalsChasing = false;
		
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);
		
		for( int i = 0; i < WaterTransforms.Length; i++ )
		{
			Vector3 position = WaterTransforms[i].position;
			position.y = -100;
			WaterTransforms[i].position = position;
		}
		
		GeneratePlatformsAtEnvironmentChange();
	}
	
	/// <summary>
	/// Rebases on the pivot and turns Origin -90° about world X so the drop runs along the movement
	/// axis. While isInBaseJump is set, FixedUpdate moves 1.5× faster and damps the camera's
	/// sideways follow.
	/// </summary>
	void OnExitBaseJumpStart(Transform pivotTransform)
	{
		isInBaseJump = true;

		worldTransform.position = worldTransform.position - pivotTransform.position;
		Origin.Rotate(-90f, 0f, 0f, Space.World);
		
		CameraOrigin.rotation = Quaternion.Euler(-60f, 0f, 0f);
		
		Go.to(CameraOrigin, 0.25f, enterBaseJumpCameraMoveTweenConfig);
	}
	
	/// <summary>
	/// Plays four chained 0.25 s camera tweens: dolly in, dolly out, rotate, move back. After the
	/// rotate step the world is rebased and turned back +90°, the next run is generated and the
	/// water restored; after the last step the base jump ends and the fog starts blending to the
	/// new environment.
	/// </summary>
	void OnEnterBaseJumpEnd(Transform pivotTransform)
	{
		// The completion steps are set on the shared configs each call, so the closures capture
		// this call's pivotTransform.
		enterBaseJumpEndCameraRotateTweenConfig.onComplete(thisTween => {
			worldTransform.position = worldTransform.position - pivotTransform.position;
			Origin.Rotate(90f, 0f, 0f, Space.World);
			
			GeneratePlatformsAtEnvironmentChange();
			
			for( int i = 0; i < WaterTransforms.Length; i++ )
			{
				Vector3 position = WaterTransforms[i].position;
				if( environmentBeingGenerated == Environment.Swamp )
				{
					position.y = -3f;
				}
				else
				{
					position.y = initialFloorHeight;
				}
				WaterTransforms[i].position = position;
			}
		});
		
		exitBaseJumpCameraMoveTweenConfig.onComplete(thisTween => {
			isInBaseJump = false;
			isTransitioningEnvironment = true;
			environmentBeingDisplayed = environmentBeingGenerated;
			adventurer.EndParachuting();
		});
		
		Tween tweenMoveIn = new Tween(CameraOrigin, 0.25f, enterBaseJumpEndCameraMoveInTweenConfig);
		Tween tweenMoveOut = new Tween(CameraOrigin, 0.25f, enterBaseJumpEndCameraMoveOutTweenConfig);
		Tween tweenRotateOut = new Tween(CameraOrigin, 0.25f, enterBaseJumpEndCameraRotateTweenConfig);
		Tween tweenMoveBack = new Tween(CameraOrigin, 0.25f, exitBaseJumpCameraMoveTweenConfig);
		
		TweenChain chainTween = new TweenChain();
		chainTween.append(tweenMoveIn).append(tweenMoveOut).append(tweenRotateOut).append(tweenMoveBack);
		chainTween.play();
	}
	
	void OnExitBaseJumpEnd(Transform pivotTransform)
	{
	}
	
	/// <summary>
	/// Stops the chase, parks the animals, and generates the run that follows the river start.
	/// </summary>
	void OnEnterRiverStart()
	{
		areAnimalsChasing = false;
		
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);
		
		GeneratePlatformsAtEnvironmentChange();
	}
	
	/// <summary>
	/// Leaving the river start ends the mining cart and lowers the camera for the river.
	/// </summary>
	void OnExitRiverStart()
	{
		isInMiningCart = false;
		
		Go.to(CameraOrigin, 0.25f, enterRiverCameraTweenConfig);
	}
	
	void OnEnterRiverEnd()
	{
		Go.to(CameraOrigin, 0.25f, exitRiverCameraTweenConfig);
	}
	
	/// <summary>
	/// A loading gap ends a run like a stage change, so the next run is generated here.
	/// </summary>
	void OnEnterLoadingGap()
	{
		GeneratePlatformsAtEnvironmentChange();
	}
	
	void OnEnterGully()
	{
		// Gully entry can arrive more than once, including from OrientWorldToNextSafePiece. Only
		// the first per environment acts, until FillConnections clears the flag when drawing the
		// next environment.
		if( hasEnteredGully )
		{
			return;
		}
		
		hasEnteredGully = true;
		// Re-arms the first-incline handling for this environment's later incline stage.
		isFirstIncline = true;
		hasGeneratedFirstIncline = false;
		
		GeneratePlatformsAtEnvironmentChange();
		
		for( int i = 0; i < WaterTransforms.Length; i++ )
		{
			Vector3 position = WaterTransforms[i].position;
			// Gully water sits far below at y -18.
			position.y = -18f;
			WaterTransforms[i].position = position;
		}
		
		// The mining cart runs only in forest gullies, without a paraglider, with the cart
		// equipped; GetIsGeneratingMiningCartGully uses the same rule for generation.
		if( environmentBeingGenerated == Environment.Forest &&
		    !isParagliderActive && gameState.IsGearEquipped(StoreItem.Gear.MiningCart) )
		{
			isInMiningCart = true;
		}
	}
	
	/// <summary>
	/// Leaving a gully shows the generated environment, starts the fog blend, counts a completed
	/// environment, generates the next run, and puts the water back at the level for the new
	/// environment.
	/// </summary>
	void OnExitGully()
	{
		isTransitioningEnvironment = true;
		environmentBeingDisplayed = environmentBeingGenerated;
		
		completedEnvironmentCount++;
		GeneratePlatformsAtEnvironmentChange();
		
		for( int i = 0; i < WaterTransforms.Length; i++ )
		{
			Vector3 position = WaterTransforms[i].position;
			if( environmentBeingGenerated == Environment.Swamp )
			{
				position.y = -3f;
			}
			else
			{
				position.y = initialFloorHeight;
			}
			WaterTransforms[i].position = position;
		}
		
		float randomValue = UnityEngine.Random.Range(0f, 1f);
		// A 20% chance to play a voice line.
		if( randomValue < 0.2f )
		{
			AudioMgr.Instance.PlayVO(VoBearEscape);
		}
	}
	
	/// <summary>
	/// Moves a collected coin to the screen point under the player as seen by the GUI camera, then
	/// tweens it to the coin meter over 0.5 s.
	/// </summary>
	void OnCollected(GameObject collectibleGameObject)
	{
		Transform collectibleTransform = collectibleGameObject.transform;
		
		Vector3 screenPoint = mainCamera.WorldToScreenPoint(Adventurer.AdventurerTransform.position);
		Vector3 targetPoint = GUICamera.ScreenToWorldPoint(screenPoint);
		targetPoint.z = 1f;
		
		// The coin goes back to the spawner's pool at once; it stays visible only for the flight
		// and is parked far off-screen when the tween completes.
		collectibleSpawner.Recycle(collectibleGameObject);
		
		collectibleTransform.position = targetPoint;
		
		coinsMovingToMeter.Add( collectibleGameObject );
		
		// The child switches to layer 14 for the flight; the completion step sets it back to 10.
		collectibleTransform.GetChild(0).gameObject.layer = 14;
		Go.to(collectibleTransform, 0.5f, coinToMeterTweenConfig);
	}
	
	/// <summary>
	/// Collecting the golden grub stops further grubs this run and recycles any other grub still
	/// attached to a listed piece.
	/// </summary>
	void OnPowerUpCollected(PowerUp.Type type)
	{
		if( type == PowerUp.Type.GoldenGrub )
		{
			wasGoldenGrubCollected = true;
			
			foreach( Transform platformTransform in platformTransforms )
			{
				PlatformPiece platformPiece = platformTransform.GetComponent<PlatformPiece>();
				if( platformPiece.AttachedPowerUp != null && platformPiece.AttachedPowerUp.PowerUpType == PowerUp.Type.GoldenGrub )
				{
					platformPiece.AttachedPowerUp.Recycle();
				}
			}
		}
	}
	
	/// <summary>
	/// The same parking steps as the coin tween's completion, taking the coin as an object
	/// parameter.
	/// </summary>
	void OnCoinCollectionComplete(object parameters)
	{
		GameObject collectibleGameObject = (GameObject)parameters;
		Transform collectibleTransform = collectibleGameObject.transform;
		float offscreen = UnityEngine.Random.Range(1000f, 2000f);
		collectibleTransform.position = new Vector3(offscreen, offscreen, -offscreen);
		collectibleTransform.GetChild(0).gameObject.layer = 10;
		coinsMovingToMeter.Remove( collectibleGameObject );
	}
	
	/// <summary>
	/// Parks every in-flight coin off-screen and empties the list. StartNewGame calls this after
	/// killing the tweens that would have done it.
	/// </summary>
	void RemoveAllCoinsMovingToMeter()
	{
		foreach( GameObject collectibleGameObject in coinsMovingToMeter )
		{
			Transform collectibleTransform = collectibleGameObject.transform;
			float offscreen = UnityEngine.Random.Range(1000f, 2000f);
			collectibleTransform.position = new Vector3(offscreen, offscreen, -offscreen);
			collectibleTransform.GetChild(0).gameObject.layer = 10;
		}
		
		coinsMovingToMeter.Clear();
	}
	
	/// <summary>
	/// Starts a boost or paraglider. The cap becomes 60 or 75 m/s, the animals are parked, bridges
	/// are updated, and for the paraglider the camera moves 2 up and 4 back.
	/// </summary>
	void OnBoostEnabled(bool isParaglider)
	{
		isBoostEnabled = true;
		isParagliderActive = isParaglider;
		preBoostSpeed = currentSpeed;
		
		if( isParaglider )
		{
			currentMaxSpeed = ParagliderMaxSpeed;
		}
		else
		{
			currentMaxSpeed = BoostMaxSpeed;
		}
		
		// The rate equals the gap, so the new cap is reached in about one second.
		acceleration = currentMaxSpeed - currentSpeed;

		areAnimalsChasing = false;
		
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);

		ShowBridges(isParagliderActive);
		
		if( isParaglider )
		{
			Vector3 paraglideCameraOffset = initialCameraLocalPosition;
			paraglideCameraOffset.y += 2f;
			paraglideCameraOffset.z -= 4f;
			CameraTransform.localPosition = paraglideCameraOffset;
		}
	}
	
	/// <summary>
	/// With no paraglider, every bridge is shown intact. Any power-up other than the golden grub is
	/// recycled either way.
	/// </summary>
	void ShowBridges( bool isParagliderActive )
	{
		foreach( Transform platformTransform in platformTransforms )
		{
			PlatformPiece platformPiece = platformTransform.GetComponent<PlatformPiece>();
			if( !isParagliderActive && platformPiece.BridgeGameObject != null )
			{
				platformPiece.BridgeGameObject.SetActiveRecursively(true);
				ShowBridge(platformPiece);
			}
			
			if( platformPiece.AttachedPowerUp != null && platformPiece.AttachedPowerUp.PowerUpType != PowerUp.Type.GoldenGrub )
			{
				platformPiece.AttachedPowerUp.Recycle();
			}
		}
	}
	
	/// <summary>
	/// For a paraglider the cap drops to 23 m/s and every bridge is shown intact again; a normal
	/// boost returns to the speed it started from. The rate is half the gap, so slowing takes about
	/// 2 s. The camera goes back to its normal offset.
	/// </summary>
	void OnBoostFading()
	{
		isBoostFading = true;
		if( isParagliderActive )
		{
			currentMaxSpeed = 23f;
			foreach( Transform platformTransform in platformTransforms )
			{
				PlatformPiece platformPiece = platformTransform.GetComponent<PlatformPiece>();
				if( platformPiece.BridgeGameObject != null )
				{
					platformPiece.BridgeGameObject.SetActiveRecursively(true);
					ShowBridge(platformPiece);
				}
			}
		}
		else
		{
			currentMaxSpeed = preBoostSpeed;
		}
		acceleration = (currentSpeed - currentMaxSpeed) * 0.5f;
		
		CameraTransform.localPosition = initialCameraLocalPosition;
	}
	
	/// <summary>
	/// Ends the boost by breaking every bridge: the first collider is re-enabled and the break
	/// animation plays at double speed. Bridges marked for the toboggan stay intact when the
	/// toboggan is equipped.
	/// </summary>
	void OnBoostDisabled()
	{
		isBoostEnabled = false;
		isBoostFading = false;
		
		foreach( Transform platformTransform in platformTransforms )
		{
			PlatformPiece platformPiece = platformTransform.GetComponent<PlatformPiece>();
			if( platformPiece.BridgeGameObject != null )
			{
				if( platformPiece.HasTobboganBridge &&
				    gameState.IsGearEquipped(StoreItem.Gear.Toboggan) )
				{
					continue;
				}
				platformPiece.BoxColliders[0].enabled = true;
				Animation bridgeAnimation = platformPiece.BridgeAnimation;
				bridgeAnimation["break"].time = 0.0f;
				bridgeAnimation["break"].speed = 2.0f;
				bridgeAnimation.Play("break");
				AudioMgr.Instance.PlayAtVolume(SfxBridgeBreak, 1.0f);
			}
		}
		
		isParagliderActive = false;
	}
	
	/// <summary>
	/// Starts the hop that FixedUpdate drives through UpdateAnimalsJump.
	/// </summary>
	void BeginJump()
	{
		areAnimalsJumping = true;
		animalsJumpTimer = 0.0f;
	}
	
	/// <summary>
	/// Handles a turn at currentJointPiece. It picks the branch for the swipe or for autorun, makes
	/// the player fall or crash when that branch is missing, and otherwise recycles the pieces
	/// behind and the unused branch, turns the world about the joint, and generates the run after
	/// the new branch.
	/// </summary>
	void TurnWorld(InputManager.SwipeDirection direction, bool isGully)
	{
		PlatformPiece newPlatformPiece = null;
		int rotationIndex = 0;
		
		if( adventurer.IsAutorunEnabled )
		{
			do
			{
				// Autorun keeps drawing straight, left or right until that branch exists. At a
				// treasure-map intersection it always takes the treasure side.
				int autorunIndex = UnityEngine.Random.Range(0, 3);
				if( currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection &&
				    !isBoostEnabled && gameState.IsGearEquipped(StoreItem.Gear.TreasureMap) )
				{
					autorunIndex = isTreasureSpawningOnLeft ? 1 : 2;
				}
				switch( autorunIndex )
				{
					case 0:
						newPlatformPiece = currentJointPiece.NextPiece;
						break;
					case 1:
						newPlatformPiece = currentJointPiece.LeftPiece;
						rotationIndex = 1;
						break;
					case 2:
						newPlatformPiece = currentJointPiece.RightPiece;
						rotationIndex = 3;
						break;
				}
			} while( newPlatformPiece == null );
		}
		else
		{
			if( direction == InputManager.SwipeDirection.Left )
			{
				newPlatformPiece = currentJointPiece.LeftPiece;
				rotationIndex = 1;
			}
			else if( direction == InputManager.SwipeDirection.Right )
			{
				newPlatformPiece = currentJointPiece.RightPiece;
				rotationIndex = 3;
			}
		}
		
		// No branch on that side: a gully turn crashes, anything else falls.
		if( newPlatformPiece == null )
		{
			if( isGully )
			{
				adventurer.BeginCrash();
			}
			else
			{
				adventurer.BeginFall();
			}
		}
		else
		{
			// Cleanup platforms before this piece
			DestroyPlatformsBeforePiece(currentJointPiece);
			
			// Cleanup platforms on the other turn (for an intersection only) from this piece
			if( currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection )
			{
				// At an intersection the branch not taken is recycled along its NextPiece chain.
				PlatformPiece startingNextPiece = currentJointPiece.RightPiece;
				if( newPlatformPiece == currentJointPiece.RightPiece )
				{
					startingNextPiece = currentJointPiece.LeftPiece;
				}
				DestroyPlatformsStartingFromPiece(startingNextPiece);
			}
			
			
			// Update the rotation
			if( rotationIndex > 0 )
			{
				// Rebase so the joint sits at the origin, then add the quarter turn to Origin's
				// yaw, so the world pivots on the joint.
				worldTransform.position = worldTransform.position - currentJointPiece.transform.position;
				Origin.rotation = Quaternion.Euler(0f, Origin.eulerAngles.y + RotationAmounts[rotationIndex], 0f);
				
				float targetAngle = RotationAmounts[rotationIndex];
				Vector3 eulerAngles = new Vector3(0f, targetAngle, 0f);
				
				CameraOrigin.rotation = Quaternion.Euler(eulerAngles);
				
				// Faster running gives a quicker camera swing. At 35 m/s, speedRatio = 20 / 60 ≈
				// 0.33, so the time is 0.2 + 0.67 × 0.2 ≈ 0.33 s; the animals turn in 95% of that.
				float speedRatio = (currentSpeed - MinSpeed) / BoostMaxSpeed;
				float accelerationRatio = 1f - speedRatio;
				float correctionTime = 0.2f + accelerationRatio * 0.2f;
				Go.to(CameraOrigin, correctionTime, turnWorldCameraTweenConfig);
				AnimalsTransform.rotation = Quaternion.Euler(0f, RotationAmounts[rotationIndex], 0f);
				Go.to(AnimalsTransform, 0.95f * correctionTime, turnWorldAnimalsTweenConfig);
			}
			
			// The new joint is the end of the chosen branch's run, and a fresh run length is drawn
			// before the tutorial may override it.
			currentJointPiece = GetEndPiece(newPlatformPiece);
			UpdateStraightConnectionsForSection();
			
			if( gameState.IsTutorialActive )
			{
				switch( tutorialIndex )
				{
					case 0:
						// Short platform to show turning
						straightConnectionsForSection = 6;
						break;
					case 1:
						// Long platform to show Jump
						straightConnectionsForSection = 24;
						break;
					case 2:
						// Long platform to show Slide
						straightConnectionsForSection = 24;
						break;
					case 3:
						// Long platform to show coins
						straightConnectionsForSection = 30;
						break;
				}
			}
			
			// The treasure flag is cleared before filling; FillConnections sets it again if the
			// new joint is an intersection with the map equipped.
			isSpawningTreasure = false;
			FillConnections(currentJointPiece, straightConnectionsForSection);
			FillDistanceMarkers();
			FillGoldenGrubs();
		}
	}
	
	/// <summary>
	/// Used at stage-change triggers instead of a turn. It recycles the pieces behind the joint,
	/// moves the joint to the end of the run that starts at its NextPiece, and fills the next run
	/// there. currentJointPiece.NextPiece must exist.
	/// </summary>
	public void GeneratePlatformsAtEnvironmentChange()
	{
		// Cleanup platforms before this piece
		DestroyPlatformsBeforePiece(currentJointPiece);
		
		currentJointPiece = GetEndPiece(currentJointPiece.NextPiece);
		UpdateStraightConnectionsForSection();
		
		isSpawningTreasure = false;
		FillConnections(currentJointPiece, straightConnectionsForSection);
		FillDistanceMarkers();
		FillGoldenGrubs();
	}
	
	void UpdateStraightConnectionsForSection()
	{
		// Ints exclude the upper bound, so the default 6 and 11 give 6 to 10, and a pointy stage's
		// 3 and 4 always give 3.
		straightConnectionsForSection = UnityEngine.Random.Range(minStraightConnections, maxStraightConnections);
	}
	
	/// <summary>
	/// Returns a piece and everything on it to the pools. Coins, the power-up, ambient items and
	/// distance markers are released; then colliders are re-enabled, links cleared, and the piece
	/// parented back to its cache.
	/// </summary>
	void DestroyPlatform(GameObject platformGameObject)
	{
		PlatformPiece platformPiece = platformGameObject.GetComponent<PlatformPiece>();
		
		Collectible[] collectibles = platformGameObject.GetComponentsInChildren<Collectible>();
		foreach (Collectible collectible in collectibles)
		{
			collectibleSpawner.Recycle(collectible.gameObject);
		}
		
		if( platformPiece.AttachedPowerUp != null )
		{
			if( platformPiece.AttachedPowerUp.PowerUpType == PowerUp.Type.GoldenGrub )
			{
				wasGoldenGrubSpawned = false;
				float levelRatio = (float)gameState.CurrentLevel / GameState.MaxLevel;
				// A grub that leaves unseen is rescheduled 15% of the normal distance ahead. At
				// half of MaxLevel that is 0.15 × 3000 = 450 m past the current distance.
				goldenGrubDistance = distanceTravelled + 0.15f * (MinGrubSpawnDistance + levelRatio * 4000f);
			}
			platformPiece.AttachedPowerUp.Recycle();
		}
		
		if( platformPiece.CachedItems != null )
		{
			foreach( CachedItem cachedItem in platformPiece.CachedItems )
			{
				cachedItem.ItemTransform.parent = cachedItem.ParentCache.CacheTransform;
				cachedItem.ParentCache.Recycle(cachedItem.gameObject);
			}
			platformPiece.CachedItems.Clear();
		}
		
		if( platformPiece.DistanceMarkers != null )
		{
			foreach (GameObject distanceMarker in platformPiece.DistanceMarkers)
			{
				Destroy(distanceMarker);
			}
			platformPiece.DistanceMarkers.Clear();
		}
		
		if( platformPiece.ParentCache != null )
		{
			// Need to set BoxCollider back to its active state for the world recycler
			foreach (BoxCollider boxCollider in platformPiece.BoxColliders)
			{
				boxCollider.enabled = true;
			}
			
			// Need to erase references so that platforms don't cause infinite loops
			platformPiece.PreviousPiece = null;
			platformPiece.NextPiece = null;
			platformPiece.LeftPiece = null;
			platformPiece.RightPiece = null;
			
			platformPiece.PlatformTransform.parent = platformPiece.ParentCache.CacheTransform;
			platformPiece.ParentCache.Recycle(platformGameObject);
		}
		else
		{
			// A piece with no ParentCache is destroyed outright.
			Debug.Log("ERROR: Destroying Platform: " + platformGameObject);
			Destroy(platformGameObject);
		}
	}
	
	/// <summary>
	/// Cuts the back link first, then walks the PreviousPiece links, removing each piece from
	/// platformTransforms and recycling it. The next link is read before DestroyPlatform clears it.
	/// </summary>
	void DestroyPlatformsBeforePiece(PlatformPiece platformPiece)
	{
		PlatformPiece previousPiece = platformPiece.PreviousPiece;
		platformPiece.PreviousPiece = null;
		while( previousPiece != null )
		{
			PlatformPiece cachedPreviousPiece = previousPiece;
			previousPiece = cachedPreviousPiece.PreviousPiece;
			platformTransforms.Remove(cachedPreviousPiece.PlatformTransform);
			DestroyPlatform(cachedPreviousPiece.gameObject);
		}
	}
	
	/// <summary>
	/// Walks NextPiece links from the given piece onward, removing and recycling each one. The
	/// given piece is included.
	/// </summary>
	void DestroyPlatformsStartingFromPiece(PlatformPiece platformPiece)
	{
		PlatformPiece nextPiece = platformPiece;
		while( nextPiece != null )
		{
			PlatformPiece cachedNextPiece = nextPiece;
			nextPiece = cachedNextPiece.NextPiece;
			platformTransforms.Remove(cachedNextPiece.PlatformTransform);
			DestroyPlatform(cachedNextPiece.gameObject);
		}
	}
	
	/// <summary>
	/// Shape of the coin line on one piece: flat, an arc over a jump, a sine weave while sliding,
	/// or a spiral in base jumps.
	/// </summary>
	private enum CollectibleSpawnState
	{
		Normal,
		Jumping,
		Sliding,
		BaseJumping,
	}
	
	private enum CoinPatternType
	{
		Straight,
		HorizontalWave,
		VerticalWave,
		Spiral,
	}
	
	/// <summary>
	/// Fills every exit of basePlatformPiece with a new piece and recurses into it, with
	/// straightCount counting down the straights left in the run. When the count reaches 0, the
	/// exit gets a turn or a stage-change piece and recursion stops. Stage, environment and counter
	/// fields change along the way.
	/// </summary>
	void FillConnections(PlatformPiece basePlatformPiece, int straightCount)
	{
		Transform basePlatformTransform = basePlatformPiece.transform;
		int connectionTransformLength = basePlatformPiece.ConnectionTransforms.Length;
		
		// Check to see if a treasure will spawn in this platform
		int treasureIndex = -1;
		// The run length is saved so the branch without treasure can go back to it after the
		// treasure branch changes it.
		int tempStraightCount = straightConnectionsForSection;
		if( connectionTransformLength == 3 &&
		    gameState.IsGearEquipped(StoreItem.Gear.TreasureMap) )
		{
			// 1 or 2: which exit of a three-connection piece gets the 15-piece treasure branch.
			treasureIndex = UnityEngine.Random.Range(1, 3);
		}
		
		// Connection 0 is the piece's own entry; every other connection gets a new piece, so an
		// intersection fills both branches.
		for( int i = 1; i < connectionTransformLength; i++ )
		{
			if( i == treasureIndex )
			{
				// Only spawn the treasure on the next loop
				isSpawningTreasure = true;
				isTreasureSpawningOnLeft = i == 1 ? true : false;
				straightConnectionsForSection = 15;
				straightCount = straightConnectionsForSection;
			}
			else if( treasureIndex != -1 )
			{
				isSpawningTreasure = false;
				straightConnectionsForSection = tempStraightCount;
				straightCount = straightConnectionsForSection;
			}
			
			PrefabCache newPrefabCache = null;
			
			int rotationIndex = 0;
			int platformTypeIndex = 0;
			
			bool isEnteringNewStage = false;
			// The run is finished, so this exit gets a turn or, when the stage's runs are used up,
			// a stage-change piece.
			if( straightCount == 0 )
			{
				if( gameState.IsTutorialActive )
				{
					// Each finished tutorial run counts down. When a step's runs are used, the
					// next step sets the obstacle and coin countdowns and schedules its message.
					tutorialSectionsCountdown--;
					if( tutorialSectionsCountdown == 0 )
					{
						tutorialIndex++;
						
						if( tutorialIndex == 1 )
						{
							tutorialSectionsCountdown = 1;
							obstacleCountdown = 10;
							
							Invoke("ShowTutorial", 12f-4.5f);
						}
						else if( tutorialIndex == 2 )
						{
							tutorialSectionsCountdown = 1;
							obstacleCountdown = 10;
							
							Invoke("ShowTutorial", 15f);
						}
						else if( tutorialIndex == 3 )
						{
							tutorialSectionsCountdown = 1;
							obstacleCountdown = 12;
							collectibleCountdown = 10;
							
							Invoke("ShowTutorial", 21f);
						}
						else if( tutorialIndex == 4 )
						{
							tutorialIndex = -1;
							obstacleCountdown = 10;
							
							Invoke("ShowTutorial", 19f);
						}
					}
				}
				else
				{
					// Do not decrement sectionsCountdown if the piece is an Intersection
					if( currentJointPiece.PieceType != PlatformPiece.PlatformType.Intersection )
					{
						sectionsCountdown--;
					}
				}
				
				// During the tutorial sectionsCountdown is not decremented, so no stage change
				// happens while it runs.
				if( sectionsCountdown == 0 )
				{
					// Enter a new STAGE
					previousStageBeingGenerated = stageBeingGenerated;
					stageBeingGenerated = stageBeingGenerated + 1;
					isEnteringNewStage = true;
					
					// Only debugging
					if( IsDebuggingBaseJump && stageBeingGenerated == Stage.Gully )
					{
						stageBeingGenerated = Stage.Basejumping;
					}
					
					bool wasBaseJumpingSkipped = false;
					
					// Background environments must load based on this check
					bool isBackgroundLoaded = BackgroundLoader.IsLoadingComplete;
					
					// Because the stage returns to Platforms, the Gully stage is retried at each
					// later stage change until loading finishes.
					if( stageBeingGenerated == Stage.Gully && !isBackgroundLoaded )
					{
						// Re-lock the world to platforms
						stageBeingGenerated = Stage.Platforms;
					}
					
					// The river is skipped on 50 of 100 rolls, which moves straight on to
					// Inclines.
					if( stageBeingGenerated == Stage.River &&
					    UnityEngine.Random.Range(0, 100) < 50 )
					{
						// Skip water stage
						stageBeingGenerated = stageBeingGenerated + 1;
					}
					else if( stageBeingGenerated == Stage.Basejumping &&
					         !IsDebuggingBaseJump )
					{
						// Base jumping is skipped in the swamp, while paragliding, or on 50 of 100
						// rolls.
						if( environmentBeingGenerated == Environment.Swamp ||
						    isParagliderActive ||
						    UnityEngine.Random.Range(0, 100) < 50 )
						{
							wasBaseJumpingSkipped = true;
							// Skip base jumping stage
							stageBeingGenerated = stageBeingGenerated + 1;
						}
					}
					
					Environment previousEnvironmentBeingGenerated = Environment.Forest;
					
					// A new environment is drawn. The loop repeats until it hits an unvisited one.
					// Once every flag is set, drawing Forest clears the flags of the other four
					// and the loop continues, so Forest itself is never picked again.
					if( stageBeingGenerated == Stage.StageCount )
					{
						// Enter a new ENVIRONMENT
						stageBeingGenerated = Stage.Platforms;
						
						fogFadeTimer = 0f;
						fromColor = EnvironmentColors[(int)environmentBeingGenerated];
						
						previousEnvironmentBeingGenerated = environmentBeingGenerated;
						
						doesSectionHaveStampede = false;
						hasEnteredGully = false;
						do
						{
							environmentBeingGenerated = (Environment)UnityEngine.Random.Range(0, EnvironmentCount);
							
							if( environmentBeingGenerated == Environment.Forest )
							{
								bool allWasVisited = true;
								for( int j = 0; j < EnvironmentCount; j++ )
								{
									if( !wasEnvironmentVisited[j] )
									{
										allWasVisited = false;
									}
								}
								
								if( allWasVisited )
								{
									// Every environment was visited, so allow all of them again
									for( int j = 1; j < EnvironmentCount; j++ )
									{
										wasEnvironmentVisited[j] = false;
									}
								}
							}
						} while( wasEnvironmentVisited[(int)environmentBeingGenerated] );
						
						wasEnvironmentVisited[(int)environmentBeingGenerated] = true;
						
						toColor = EnvironmentColors[(int)environmentBeingGenerated];
						
						FloorMaterial.SetTexture("_MainTex", FloorTextures[(int)environmentBeingGenerated]);
					}
					
					
					// Every new stage places its first obstacle after 2 eligible straights.
					obstacleCountdown = 2;
					
					// -1 means the stage switch below chooses the cache directly instead of
					// GetPlatformPrefabCache.
					platformTypeIndex = -1;
					
					switch( stageBeingGenerated )
					{
						case Stage.Platforms:
							isFirstSectionAfterEnvironmentChange = true;
							// The first piece of a new environment's Platforms stage is a loading
							// gap while loading is pending, a gully exit after a skipped base
							// jump, a swamp or a paraglider, and otherwise a plain straight.
							if( !isBackgroundLoaded )
							{
								newPrefabCache = ForestLoadingGapCache;
							}
							else if( wasBaseJumpingSkipped ||
							         previousEnvironmentBeingGenerated == Environment.Swamp ||
							         isParagliderActive )
							{
								newPrefabCache = GullyExitCaches[(int)previousEnvironmentBeingGenerated];
							}
							else
							{
								platformTypeIndex = 0;
							}
							break;
						case Stage.Gully:
							newPrefabCache = StageChangeCaches[(int)environmentBeingGenerated];
							break;
						case Stage.River:
							newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
							break;
						case Stage.Inclines:
							newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
							break;
						case Stage.Basejumping:
							newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
							break;
					}
					
					// 0 = Incline/Water/Base Jumping, 1 = default, 2 = pointy, 3 = river/flat
					int stageType = 2;
					// Before 3000 m the default type is 1; past it, type 2. River, incline and
					// base-jump stages force their own type, a boost forces 1, and otherwise a 50%
					// roll picks 0 or 1 for Platforms and 1 for Gully.
					if( distanceTravelled < 3000f )
					{
						stageType = 1;
					}
					
					if( stageBeingGenerated == Stage.River )
					{
						stageType = 3;
					}
					else if( stageBeingGenerated == Stage.Inclines )
					{
						stageType = 0;
					}
					else if( stageBeingGenerated == Stage.Basejumping )
					{
						stageType = 0;
					}
					else if( isBoostEnabled )
					{
						stageType = 1;
					}
					else if( UnityEngine.Random.Range(0, 2) == 0 )
					{
						if( stageBeingGenerated == Stage.Platforms )
						{
							stageType = UnityEngine.Random.Range(0, 2);
						}
						else if( stageBeingGenerated == Stage.Gully )
						{
							stageType = UnityEngine.Random.Range(1, 2);
						}
					}
					
					switch( stageType )
					{
						case 0: // Incline/Water/Base Jumping - few and long platform sections
							// Type 0 gives 1 or 2 runs (exclusive bound 3), forced to 1 for river
							// and base jumps, each run 10 to 13 straights long.
							sectionsCountdown = UnityEngine.Random.Range(1, minSectionsCountdown);
							if( stageBeingGenerated == Stage.River || 
							    stageBeingGenerated == Stage.Basejumping )
							{
								sectionsCountdown = 1;
							}
							
							minStraightConnections = 10;
							maxStraightConnections = 14;
							break;
						
						case 1: // Default
							// Type 1 gives 3 or 4 runs of 6 to 10 straights.
							sectionsCountdown = UnityEngine.Random.Range(minSectionsCountdown, maxSectionsCountdown);
							
							minStraightConnections = 6;
							maxStraightConnections = 11;
							break;
						
						case 2: // Pointy - more platform sections with short lengths
							// Type 2 gives 5 runs of exactly 3 straights.
							sectionsCountdown = maxSectionsCountdown;
							
							minStraightConnections = 3;
							maxStraightConnections = 4;
							break;
						
						case 3: // River - shorter length to quicken the plunge
							// Type 3 gives one run of 14 to 18 straights.
							sectionsCountdown = 1;
							
							minStraightConnections = 14;
							maxStraightConnections = 19;
							break;
						default:
							break;
					}
				}
				else
				{
					if( gameState.IsTutorialActive )
					{
						// The tutorial places two right corners first, then only left corners.
						if( tutorialTurnIndex < 2 )
						{
							platformTypeIndex = 2;
						}
						else
						{
							platformTypeIndex = 3;
						}
						tutorialTurnIndex++;
					}
					else
					{
						// Turn randomly
						platformTypeIndex = UnityEngine.Random.Range(1, 4);
					}
				}
			}
			
			if( platformTypeIndex != -1 )
			{
				newPrefabCache = GetPlatformPrefabCache(platformTypeIndex, basePlatformPiece, straightCount);
				
				if( platformTypeIndex == 0 )
				{
					// A straight attached to a turn piece is turned to face along that turn's
					// exit.
					rotationIndex = GetRotationIndexForStraightPiece(i, basePlatformPiece);
				}
			}
			
			
			// Generate a new platform to add to the world
			
			// Get the prefab from the cache and create it
			GameObject platformGameObject = newPrefabCache.Spawn();
			
			PlatformPiece platformPiece = platformGameObject.GetComponent<PlatformPiece>();
			platformPiece.ParentCache = newPrefabCache;
			
			Transform platformTransform = platformGameObject.transform;
			// Rotation is cleared before reparenting. Then the local yaw is the base's yaw plus
			// the quarter turn, rounded to a whole degree so repeated turns do not build up drift.
			platformTransform.rotation = Quaternion.identity;
			platformTransform.parent = worldTransform;
			platformTransform.localRotation = Quaternion.Euler(0f, Mathf.Round(basePlatformTransform.localEulerAngles.y + RotationAmounts[rotationIndex]), 0f);
			
			platformTransforms.Add(platformTransform);
			
			// The entry's offset from the pivot is measured after rotating, so placing the pivot
			// at the base exit minus that offset lands the new entry exactly on exit i.
			Transform newConnectionTransform = platformPiece.ConnectionTransforms[0];
			Vector3 newOffset = newConnectionTransform.position - platformTransform.position;
			
			Vector3 basePlatformConnection = basePlatformPiece.ConnectionTransforms[i].position;
			
			platformTransform.position = basePlatformConnection - newOffset;
			
			if( platformPiece.BridgeGameObject != null )
			{
				// A bridge is shown intact during Spirit of Adventure, on toboggan bridges with
				// the toboggan, or on 10 of 100 rolls with the construction hat. It is hidden
				// outside boosts and during an unfaded paraglider, and shown intact during other
				// boosts.
				if( adventurer.IsSpiritOfAdventureActive ||
				    (platformPiece.HasTobboganBridge && gameState.IsGearEquipped(StoreItem.Gear.Toboggan)) ||
				    (gameState.IsGearEquipped(StoreItem.Gear.ConstructionHat) && UnityEngine.Random.Range(0, 100) < 10) )
				{
					ShowBridge(platformPiece);
				}
				else if( !isBoostEnabled || (isParagliderActive && !isBoostFading) )
				{
					platformPiece.BridgeGameObject.SetActiveRecursively(false);
				}
				else
				{
					ShowBridge(platformPiece);
				}
			}
			
			if( platformPiece.TrackGameObject != null )
			{
				// Mining-cart tracks are hidden once the first incline is generated, while
				// paragliding, right after a river, or without the cart equipped.
				if( hasGeneratedFirstIncline ||
				    isParagliderActive ||
				    previousStageBeingGenerated == Stage.River ||
				    !gameState.IsGearEquipped(StoreItem.Gear.MiningCart) )
				{
					platformPiece.TrackGameObject.SetActiveRecursively(false);
				}
			}
			
			if( platformPiece.IsInclineStart )
			{
				hasGeneratedFirstIncline = true;
			}
			
			// A reused piece may have been broken earlier, so its broken and exploding parts are
			// hidden again.
			if( platformPiece.BrokenObject != null )
			{
				platformPiece.BrokenObject.SetActiveRecursively(false);
				platformPiece.ExplodingObject.SetActiveRecursively(false);
			}
			
			// Link up the objects
			switch( basePlatformPiece.PieceType )
			{
				// An intersection's exit 1 becomes its left branch and exit 2 its right. Corners
				// link one side, and every other type links straight ahead; TurnWorld and
				// GetEndPiece follow these links.
				case PlatformPiece.PlatformType.Intersection:
					if( i == 1 )
					{
						basePlatformPiece.LeftPiece = platformPiece;
					}
					else
					{
						basePlatformPiece.RightPiece = platformPiece;
					}
					break;
				case PlatformPiece.PlatformType.CornerRight:
					basePlatformPiece.RightPiece = platformPiece;
					break;
				case PlatformPiece.PlatformType.CornerLeft:
					basePlatformPiece.LeftPiece = platformPiece;
					break;
				default:
					basePlatformPiece.NextPiece = platformPiece;
					break;
			}
			
			platformPiece.PreviousPiece = basePlatformPiece;
			
			// Fill the environment scenery on the sides of the platforms
			FillAmbient(platformTransform, platformPiece, platformTypeIndex, straightCount);
			
			// Don't spawn coins if we are just entering a new stage/environment, too early
			if( !isEnteringNewStage )
			{
				// In the tutorial, coins only appear from step 3.
				if( !gameState.IsTutorialActive || tutorialIndex == 3 )
				{
					FillCollectibles(platformPiece);
				}
			}
			
			
			if( straightCount != 0 ) // Not reached end of straight piece connections
			{
				// Power-ups go only on straights away from both ends of the run with no obstacle,
				// outside the tutorial, boosts, paragliding and rivers. In base jumps they go only
				// on BaseJumpStraight pieces.
				if( platformTypeIndex == 0 && // Is straight piece
				    obstacleIndex == -1 && // No obstacle here
				    straightCount > 2 && straightCount < straightConnectionsForSection - 1 && // Not too close to edges of straight piece connections
				    !gameState.IsTutorialActive && !isBoostEnabled && adventurer.movementState != Adventurer.MovementState.Paragliding &&
				    stageBeingGenerated != Stage.River )
				{
					if( stageBeingGenerated != Stage.Basejumping ||
					    platformPiece.PieceType == PlatformPiece.PlatformType.BaseJumpStraight )
					{
						powerUpCountdown--;
						if( powerUpCountdown == 0 )
						{
							// Place a random active power up on top of the platform
							powerUpCountdown = UnityEngine.Random.Range(35, 45);
							if( currentPowerUpCaches.Count > 0 || isSpawningTreasure )
							{
								PrefabCache powerUpCache;
								if( isSpawningTreasure )
								{
									powerUpCache = MegaCoinCache;
								}
								else
								{
									powerUpCache = currentPowerUpCaches[UnityEngine.Random.Range(0, currentPowerUpCaches.Count)];
								}
								GameObject powerUpGameObject = powerUpCache.Spawn();
								PowerUp powerUp = powerUpGameObject.GetComponent<PowerUp>();
								powerUp.ParentCache = powerUpCache;
								platformPiece.AttachedPowerUp = powerUp;
								powerUp.ParentPlatform = platformPiece;
								
								// Midpoint between the entry and exit connections in the piece's
								// local space.
								Vector3 platformLocalEndPosition = platformPiece.ConnectionTransforms[1].localPosition;
								Vector3 platformSectionMidpoint = 0.5f * (platformLocalEndPosition - newConnectionTransform.localPosition);
								Vector3 localPosition = newConnectionTransform.localPosition + platformSectionMidpoint;
								
								float localXRotation = 0f;
								// Incline pieces lift it 0.7 and tilt it 38.72°, base-jump
								// straights push it 1 forward and tilt it 90°, and all others set
								// it 2.55 high.
								if( platformPiece.PieceType == PlatformPiece.PlatformType.Incline ||
								   platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeLeft ||
								    platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeRight )
								{
									localPosition.y += 0.7f;
									localXRotation = 38.72f;
								}
								else if( platformPiece.PieceType == PlatformPiece.PlatformType.BaseJumpStraight )
								{
									localPosition.z += 1;
									localXRotation = 90f;
								}
								else
								{
									localPosition.y = 2.55f;
								}
								
								powerUpGameObject.transform.parent = platformTransform;
								powerUpGameObject.transform.localPosition = localPosition;
								powerUpGameObject.transform.localRotation = Quaternion.Euler(localXRotation, 0f, 0f);
							}
						}
						
						// Not where a power-up was just placed: a piece tracks one for recycling.
						if( platformPiece.CanHaveEagleCoin && gameState.IsGearEquipped(StoreItem.Gear.SquirrelSuit) && platformPiece.AttachedPowerUp == null )
						{
							Debug.Log("Spawning Eagle Mega Coin");
							PrefabCache powerUpCache = MegaCoinCache;
							GameObject powerUpGameObject = powerUpCache.Spawn();
							PowerUp powerUp = powerUpGameObject.GetComponent<PowerUp>();
							powerUp.ParentCache = powerUpCache;
							platformPiece.AttachedPowerUp = powerUp;
							powerUp.ParentPlatform = platformPiece;
							
							Vector3 platformLocalEndPosition = platformPiece.ConnectionTransforms[1].localPosition;
							Vector3 platformSectionMidpoint = 0.5f * (platformLocalEndPosition - newConnectionTransform.localPosition);
							Vector3 localPosition = newConnectionTransform.localPosition + platformSectionMidpoint;
							
							// The eagle mega coin floats 5 units to a random side and 1 forward,
							// tilted 90°.
							localPosition.x = (UnityEngine.Random.Range(0, 2) == 1 ? -5 : 5);
							localPosition.z += 1;
							
							powerUpGameObject.transform.parent = platformTransform;
							powerUpGameObject.transform.localPosition = localPosition;
							powerUpGameObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
						}
					}
				}
				
				// While ledges are pending, the run length is not consumed, so the ledge pieces
				// add to the run.
				if( ledgeCountdown == 0 )
				{
					straightCount--;
				}
				FillConnections(platformPiece, straightCount);
			}
		}
	}
	
	/// <summary>
	/// True in a forest gully with the mining cart equipped and no paraglider; that limits gully
	/// obstacles to ledges.
	/// </summary>
	private bool GetIsGeneratingMiningCartGully()
	{
		if( environmentBeingGenerated == Environment.Forest &&
		    stageBeingGenerated == Stage.Gully &&
		    !isParagliderActive &&
		    gameState.IsGearEquipped(StoreItem.Gear.MiningCart) )
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Chooses the pool for one piece from platformTypeIndex, the stage, the environment and the
	/// position in the run. Straights are chosen by stage, with first and last pieces and obstacles
	/// decided by straightCount and obstacleCountdown. Index 1 to 3 gives an intersection or corner
	/// for platforms or gullies. It sets obstacleIndex for the caller.
	/// </summary>
	private PrefabCache GetPlatformPrefabCache(int platformTypeIndex, PlatformPiece basePlatformPiece, int straightCount)
	{
		PrefabCache newPrefabCache = null;
		
		// Cleared on every call so callers only see an obstacle chosen for this piece.
		obstacleIndex = -1;
		switch( platformTypeIndex )
		{
			case -1:
				break;
			
			case 0: // Straight Platforms
				if( stageBeingGenerated == Stage.River )
				{
					// A river run starts and ends with dedicated pieces; crocodiles and overhead
					// obstacles appear only between them.
					if( straightCount == straightConnectionsForSection )
					{
						newPrefabCache = RiverStartCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount == 1 )
					{
						newPrefabCache = RiverEndCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount < straightConnectionsForSection - 1 && straightCount > 1 && !isSpawningTreasure )
					{
						obstacleCountdown--;
						if( obstacleCountdown == 0 )
						{
							obstacleCountdown = UnityEngine.Random.Range(minObstacleCountdown, maxObstacleCountdown);
							obstacleIndex = UnityEngine.Random.Range(0, 3);
							switch( obstacleIndex )
							{
								case 0:
									newPrefabCache = RiverCrocLeftCaches[(int)environmentBeingGenerated];
									break;
								case 1:
									newPrefabCache = RiverCrocRightCaches[(int)environmentBeingGenerated];
									break;
								case 2:
									newPrefabCache = RiverOverheadCaches[(int)environmentBeingGenerated];
									break;
							}
						}
						else if( UnityEngine.Random.Range(0, 100) > 50 )
						{
							newPrefabCache = RiverCaches[(int)environmentBeingGenerated];
						}
						else
						{
							newPrefabCache = River2Caches[(int)environmentBeingGenerated];
						}
					}
					else if( UnityEngine.Random.Range(0, 100) > 50 )
					{
						newPrefabCache = RiverCaches[(int)environmentBeingGenerated];
					}
					else
					{
						newPrefabCache = River2Caches[(int)environmentBeingGenerated];
					}
				}
				else if( stageBeingGenerated == Stage.Inclines )
				{
					// An incline run also starts fresh whenever it hangs off an intersection.
					if( straightCount == straightConnectionsForSection ||
					    basePlatformPiece.PieceType == PlatformPiece.PlatformType.Intersection )
					{
						newPrefabCache = InclineStartCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount == 1 )
					{
						newPrefabCache = InclineEndCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount < straightConnectionsForSection - 3 && straightCount > 2 && !isSpawningTreasure )
					{
						obstacleCountdown--;
						if( obstacleCountdown == 0 )
						{
							obstacleCountdown = UnityEngine.Random.Range(minObstacleCountdown, maxObstacleCountdown);
							obstacleIndex = UnityEngine.Random.Range(0, 2);
							switch( obstacleIndex )
							{
								case 0:
									newPrefabCache = InclineLeftCaches[(int)environmentBeingGenerated];
									break;
								case 1:
									newPrefabCache = InclineRightCaches[(int)environmentBeingGenerated];
									break;
							}
						}
						else
						{
							newPrefabCache = InclineCaches[(int)environmentBeingGenerated];
						}
					}
					else
					{
						newPrefabCache = InclineCaches[(int)environmentBeingGenerated];
					}
				}
				else if( stageBeingGenerated == Stage.Basejumping )
				{
					if( straightCount == straightConnectionsForSection )
					{
						newPrefabCache = BaseJumpStartCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount == 1 )
					{
						newPrefabCache = BaseJumpEndCaches[(int)environmentBeingGenerated];
					}
					else if( straightCount < straightConnectionsForSection - 1 && straightCount > 1 && !isSpawningTreasure )
					{
						obstacleCountdown--;
						if( obstacleCountdown == 0 )
						{
							// In base jumps a double obstacle comes every second eligible piece.
							obstacleCountdown = 2;
							if( UnityEngine.Random.Range(0, 100) > 50 )
							{
								newPrefabCache = BaseJumpDouble2Caches[(int)environmentBeingGenerated];
							}
							else
							{
								newPrefabCache = BaseJumpDoubleCaches[(int)environmentBeingGenerated];
							}
						}
						else if( UnityEngine.Random.Range(0, 100) > 65 )
						{
							newPrefabCache = BaseJumpWaterfallCaches[(int)environmentBeingGenerated];
						}
						else
						{
							newPrefabCache = BaseJumpStraightCaches[(int)environmentBeingGenerated];
						}
					}
					else if( UnityEngine.Random.Range(0, 100) > 50 )
					{
						newPrefabCache = BaseJumpWaterfallCaches[(int)environmentBeingGenerated];
					}
					else
					{
						newPrefabCache = BaseJumpStraightCaches[(int)environmentBeingGenerated];
					}
				}
				
				else if( straightCount < straightConnectionsForSection - 2 && straightCount > 3 ) // Keep obstacles away from the ends of the straight pieces
				{
					// The countdown pauses in the first tutorial step and on treasure branches.
					if( tutorialIndex != 0 && !isSpawningTreasure )
					{
						obstacleCountdown--;
					}
					
					if( obstacleCountdown == 0 )
					{
						obstacleCountdown = UnityEngine.Random.Range(minObstacleCountdown, maxObstacleCountdown);
						if( stageBeingGenerated == Stage.Platforms )
						{
							// Forest, jungle and swamp allow case 5, the waterfall or the slide.
							int obstacleLimit = 5;
							if( environmentBeingGenerated == Environment.Forest || 
							    environmentBeingGenerated == Environment.Jungle || 
							    environmentBeingGenerated == Environment.Swamp )
							{
								obstacleLimit = 6;
							}
							
							obstacleIndex = UnityEngine.Random.Range(0, obstacleLimit);
							
							// Don't do forced slide while running on paraglider
							if( isParagliderActive && obstacleIndex == 2 )
							{
								obstacleIndex = 1;
							}
							
							// Force the tutorial to display certain obstacles
							else if( tutorialIndex == 1 )
							{
								obstacleIndex = UnityEngine.Random.Range(0, 2);
							}
							else if( tutorialIndex == 2 )
							{
								obstacleIndex = 2;
							}
							else if( tutorialIndex == 3 )
							{
								obstacleIndex = 3;
							}
							
							switch( obstacleIndex )
							{
								case 0:
									newPrefabCache = JumpCaches[(int)environmentBeingGenerated];
									break;
								case 1:
									newPrefabCache = GapCaches[(int)environmentBeingGenerated];
									break;
								case 2:
									newPrefabCache = ForcedSlideCaches[(int)environmentBeingGenerated];
									obstacleCountdown = maxObstacleCountdown; // Give more time for the player to get under
									break;
								case 3:
									newPrefabCache = RunningLogCaches[(int)environmentBeingGenerated];
									break;
								case 4:
									newPrefabCache = TripCaches[(int)environmentBeingGenerated];
									break;
								case 5:
									if( environmentBeingGenerated == Environment.Forest )
									{
										newPrefabCache = ForestPlatformWaterfallCache;
										// 999 tells FillCollectibles to put this piece's coins in
										// the right lane.
										obstacleIndex = 999;
									}
									else
									{
										newPrefabCache = SlideCaches[(int)environmentBeingGenerated];
									}
									break;
							}
						}
						else
						{
							int obstacleLimit;
							
							// While paragliding or in a mining-cart gully, only left and right
							// ledges can be drawn.
							if( isParagliderActive || GetIsGeneratingMiningCartGully() )
							{
								obstacleLimit = 2;
							}
							else
							{
								obstacleLimit = 4;
							}
							
							// A pending ledge repeats the side of the base piece: left after a
							// LedgeLeft base, right otherwise.
							if( ledgeCountdown > 0 )
							{
								ledgeCountdown--;
								if( basePlatformPiece.PieceType == PlatformPiece.PlatformType.LedgeLeft )
								{
									obstacleIndex = 0;
								}
								else
								{
									obstacleIndex = 1;
								}
							}
							else
							{
								obstacleIndex = UnityEngine.Random.Range(0, obstacleLimit);
								if( stageBeingGenerated == Stage.Gully &&
								    obstacleIndex <= 1 )
								{
									// 2 or 3 more ledges follow the first.
									ledgeCountdown = UnityEngine.Random.Range(2, 4);
									// For now, we are ensuring NO obstacles while in a ledge
									obstacleCountdown = 1;
								}
							}
							
							switch( obstacleIndex )
							{
								case 0: 
									newPrefabCache = EdgeLeftCaches[(int)environmentBeingGenerated];
									break;
								case 1:
									newPrefabCache = EdgeRightCaches[(int)environmentBeingGenerated];
									break;
								case 2:
									newPrefabCache = GullyJumpAndSlideCaches[(int)environmentBeingGenerated];
									break;
								case 3:
									// The third gully obstacle depends on the environment: a
									// stampede once per gully in forest, Sahara and swamp, a
									// pillar bridge in Patagonia, and a waterfall slide elsewhere.
									if( environmentBeingGenerated == Environment.Forest ||
									    environmentBeingGenerated == Environment.Sahara ||
									    environmentBeingGenerated == Environment.Swamp )
									{
										// Cave - Stampede
										if( !doesSectionHaveStampede )
										{
											doesSectionHaveStampede = true;
											newPrefabCache = StampedeCaches[(int)environmentBeingGenerated];
										}
										else if( UnityEngine.Random.Range(0, 100) > 50 )
										{
											newPrefabCache = GullyStraight2Caches[(int)environmentBeingGenerated];
										}
										else
										{
											newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
										}
									}
									else if( environmentBeingGenerated == Environment.Patagonia )
									{
										// Wobbly Bridge
										newPrefabCache = PatagoniaPillarCache;
									}
									else
									{
										// Waterfall - Slide
										newPrefabCache = JungleWaterfallCache;
									}
									break;
							}
						}
						
						if( gameState.IsTutorialActive )
						{
							obstacleCountdown = 5; // Force straight platforms for tutorial
						}
					}
					else if( stageBeingGenerated == Stage.Platforms )
					{
						newPrefabCache = StraightCaches[(int)environmentBeingGenerated];
					}
					else if( UnityEngine.Random.Range(0, 100) > 50 )
					{
						newPrefabCache = GullyStraight2Caches[(int)environmentBeingGenerated];
					}
					else
					{
						newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
					}
				}
				else if( stageBeingGenerated == Stage.Platforms )
				{
					newPrefabCache = StraightCaches[(int)environmentBeingGenerated];
				}
				else if( stageBeingGenerated == Stage.Gully )
				{
					if( UnityEngine.Random.Range(0, 100) > 50 )
					{
						newPrefabCache = GullyStraight2Caches[(int)environmentBeingGenerated];
					}
					else
					{
						newPrefabCache = GullyStraightCaches[(int)environmentBeingGenerated];
					}
				}
				else if( stageBeingGenerated == Stage.River )
				{
					if( UnityEngine.Random.Range(0, 100) > 50 )
					{
						newPrefabCache = RiverCaches[(int)environmentBeingGenerated];
					}
					else
					{
						newPrefabCache = River2Caches[(int)environmentBeingGenerated];
					}
				}
				
				break;
			
			case 1: // Intersection
				if( stageBeingGenerated == Stage.Platforms )
				{
					newPrefabCache = IntersectionCaches[(int)environmentBeingGenerated];
				}
				else
				{
					newPrefabCache = GullyIntersectionCaches[(int)environmentBeingGenerated];
				}
				break;
					
			case 2: // Corner Right
				if( stageBeingGenerated == Stage.Platforms )
				{
					newPrefabCache = CornerRightCaches[(int)environmentBeingGenerated];
				}
				else
				{
					newPrefabCache = GullyRightCaches[(int)environmentBeingGenerated];
				}
				break;
			
			case 3: // Corner Left
				if( stageBeingGenerated == Stage.Platforms )
				{
					newPrefabCache = CornerLeftCaches[(int)environmentBeingGenerated];
				}
				else
				{
					newPrefabCache = GullyLeftCaches[(int)environmentBeingGenerated];
				}
				break;
		}
		
		// A missing pool is only logged here; the caller then calls Spawn on null.
		if( newPrefabCache == null )
		{
			Debug.Log("ERROR: stageBeingGenerated=" + stageBeingGenerated + " / straightCount=" + straightCount + " / environmentBeingGenerated=" + environmentBeingGenerated + " / platformTypeIndex=" + platformTypeIndex + " / obstacleIndex=" + obstacleIndex);
		}
		
		return newPrefabCache;
	}
	
	/// <summary>
	/// Shows a bridge intact: the first box collider is turned off and the break animation is held
	/// at frame 0 with speed 0. OnBoostDisabled plays the same clip forward to break it.
	/// </summary>
	void ShowBridge(PlatformPiece platformPiece)
	{
		platformPiece.BoxColliders[0].enabled = false;
		Animation splintersAnimation = platformPiece.BridgeAnimation;
		splintersAnimation["break"].time = 0.0f;
		splintersAnimation["break"].speed = 0.0f;
		splintersAnimation.Play("break");
	}
	
	/// <summary>
	/// Lays coins on one piece when a coin line is active; otherwise it counts down to the next
	/// line. Spacing, lane, count and sliding distance carry across pieces through fields.
	/// </summary>
	void FillCollectibles(PlatformPiece platformPiece)
	{
		// In base jumps the line is on for every piece except StraightNoCoins pieces.
		if( stageBeingGenerated == Stage.Basejumping )
		{
			isSpawningCollectibles = (platformPiece.PieceType != PlatformPiece.PlatformType.StraightNoCoins);
		}

		if( isSpawningCollectibles )
		{
			// Intersections and no-coin pieces end the line, and the next one starts after 2
			// pieces.
			if( platformPiece.PieceType == PlatformPiece.PlatformType.Intersection ||
			    platformPiece.PieceType == PlatformPiece.PlatformType.StraightNoCoins )
			{
				isSpawningCollectibles = false;
				collectibleCountdown = 2;
				return;
			}
			
			int collectibleIndex = 0;
			Transform platformTransform = platformPiece.transform;
			
			// The line runs from the entry connection to the exit connection in the piece's local
			// space.
			Vector3 startPosition = platformPiece.ConnectionTransforms[0].localPosition;
			Vector3 endPosition = platformPiece.ConnectionTransforms[1].localPosition;
			CollectibleSpawnState targetSpawnState = CollectibleSpawnState.Normal;
			
			float platformLength = (endPosition - startPosition).magnitude;
				
			CoinPatternType coinPatternType = CoinPatternType.Straight;
			
			// On a corner or intersection the first leg goes from the entry to the piece's centre;
			// the loop below adds the leg toward the exit.
			if( GetIsTurnPlatform(platformPiece) )
			{
				endPosition = Vector3.zero;
			}
			else
			{
				// Special circumstances where spawning should be hard coded
				switch( platformPiece.PieceType )
				{
					case PlatformPiece.PlatformType.Gap:
						targetSpawnState = CollectibleSpawnState.Jumping;
						break;
					case PlatformPiece.PlatformType.Jump:
						targetSpawnState = CollectibleSpawnState.Jumping;
						break;
					case PlatformPiece.PlatformType.Stampede:
						targetSpawnState = CollectibleSpawnState.Jumping;
						break;
					case PlatformPiece.PlatformType.SlideAndJump:
						targetSpawnState = UnityEngine.Random.Range(0,2)%2==0 ? CollectibleSpawnState.Jumping : CollectibleSpawnState.Sliding;
						break;
					case PlatformPiece.PlatformType.LedgeLeft:
						collectibleSideIndex = 1;
						break;
					case PlatformPiece.PlatformType.InclineLedgeLeft:
						collectibleSideIndex = 1;
						break;
					case PlatformPiece.PlatformType.LedgeRight:
						collectibleSideIndex = 2;
						break;
					case PlatformPiece.PlatformType.InclineLedgeRight:
						collectibleSideIndex = 2;
						break;
					case PlatformPiece.PlatformType.Incline:
						collectibleSideIndex = 0;
						targetSpawnState = CollectibleSpawnState.Sliding;
						break;
					case PlatformPiece.PlatformType.Divider:
						collectibleSideIndex = UnityEngine.Random.Range(1, 3);
						break;
					case PlatformPiece.PlatformType.BaseJumpStraight:
						collectibleSideIndex = 0;
						coinPatternType = CoinPatternType.Spiral;
						targetSpawnState = CollectibleSpawnState.BaseJumping;
						break;
				}
			}
			
			if( obstacleIndex == 999 )
			{
				collectibleSideIndex = 2;
			}
			
			// Hard-code centered coins while running on the cart
			bool isMiningCartGully = false;
			if( environmentBeingGenerated == Environment.Forest &&
			    stageBeingGenerated == Stage.Gully &&
			    !isParagliderActive &&
			    gameState.IsGearEquipped(StoreItem.Gear.MiningCart) )
			{
				isMiningCartGully = true;
			}
			if( isMiningCartGully )
			{
				collectibleSideIndex = 0;
			}
			
			// Lane 1 puts coins 0.8 units left and lane 2 puts them 0.8 units right; lane 0 keeps
			// the entry's x.
			switch( collectibleSideIndex )
			{
				case 1:
					startPosition.x = -CollectibleSideOffset;
					endPosition.x = -CollectibleSideOffset;
					break;
				case 2:
					startPosition.x = CollectibleSideOffset;
					endPosition.x = CollectibleSideOffset;
					break;
			}
			
			// Rivers and dividers use lanes twice as wide, 1.6 units.
			if( stageBeingGenerated == Stage.River ||
			    platformPiece.PieceType == PlatformPiece.PlatformType.Divider )
			{
				startPosition.x *= 2f;
				endPosition.x *= 2f;
			}
			
			// On corners the centre point moves into the lane on the turn's axis, mirrored for
			// right corners.
			if( platformPiece.PieceType == PlatformPiece.PlatformType.CornerLeft ||
			    platformPiece.PieceType == PlatformPiece.PlatformType.CornerRight )
			{
				switch( collectibleSideIndex )
				{
					case 1:
						endPosition.z = -CollectibleSideOffset;
						break;
					case 2:
						endPosition.z = CollectibleSideOffset;
						break;
				}
				
				if( platformPiece.PieceType == PlatformPiece.PlatformType.CornerRight )
				{
					endPosition.z *= -1;
				}
			}
			
			// Base jumps and rivers keep the connection heights; other stages raise coins 0.5
			// units.
			if( stageBeingGenerated != Stage.Basejumping && stageBeingGenerated != Stage.River )
			{
				startPosition.y += CollectibleBaseHeight;
				endPosition.y += CollectibleBaseHeight;
			}
			
			Vector3 newCollectiblePosition = startPosition;
			Vector3 directionNormalized = (endPosition - startPosition).normalized;
			
			// Centre of the base-jump spiral, 1 unit ahead of the entry.
			float spiralCenterZ = startPosition.z + 1;
			
			bool finishedFilling = false;
			
			do 
			{
				hoverTimer += 0.05f;
				
				// Steps forward by the leftover or full spacing. With an end at 5, the coins go at
				// 2.25 and 4.5; the step to 6.75 overshoots by 1.75, which becomes the leftover,
				// so the next piece's first coin lands 1.75 in and keeps the 2.25 spacing.
				newCollectiblePosition = newCollectiblePosition + (collectibleRemainingSpace * directionNormalized);
				Vector3 diff = endPosition - newCollectiblePosition;
				float dot = Vector3.Dot(directionNormalized, diff); // Negative means that newCollectiblePosition has passed endPosition
				// An overshoot of up to 0.9 still places a coin slightly past the end.
				if( dot < -0.9f )
				{
					collectibleRemainingSpace = diff.magnitude;
					
					// The first overshoot ends a straight piece. On a corner it starts the second
					// leg; an intersection ends the line.
					if( collectibleIndex == 0 )
					{
						collectibleIndex++;
						if( !GetIsTurnPlatform(platformPiece) )
						{
							finishedFilling = true;
						}
						else
						{
							if( platformPiece.PieceType == PlatformPiece.PlatformType.Intersection )
							{
								finishedFilling = true;
								isSpawningCollectibles = false;
							}
							else
							{
								// Do not stop filling collectibles
								newCollectiblePosition = endPosition;
								// Second leg: from the centre toward the exit, at base coin
								// height, with z held at the centre's value.
								startPosition = endPosition;
								endPosition = platformPiece.ConnectionTransforms[1].localPosition;
								endPosition.y = CollectibleBaseHeight;
								endPosition.z = startPosition.z;
								directionNormalized = (endPosition - startPosition).normalized;
								
								newCollectiblePosition = newCollectiblePosition + (collectibleRemainingSpace * directionNormalized);
								collectibleRemainingSpace = CollectibleSpacing;
							}
						}
					}
					else
					{
						finishedFilling = true;
					}
					
				}
				else
				{
					// Within a piece the next step is the full spacing, 3.375 in base jumps.
					collectibleRemainingSpace = CollectibleSpacing;
					if( stageBeingGenerated == Stage.Basejumping )
					{
						collectibleRemainingSpace *= 1.5f;
					}
				}
				
				if( !finishedFilling )
				{
				
					switch( targetSpawnState )
					{
						// Height follows -4r² + 4r along the piece. On a 10-unit jump, a coin at 5
						// units has r = 0.5, so it sits at 0.5 + 1 × 2 = 2.5.
						case CollectibleSpawnState.Jumping:
							float platformSpawnDistance = (newCollectiblePosition - startPosition).magnitude;
							float jumpRatio = platformSpawnDistance / platformLength;
							float jumpArc = -4f * jumpRatio * jumpRatio + 4f * jumpRatio;
							if( jumpArc < 0f )
							{
								targetSpawnState = CollectibleSpawnState.Normal;
							}
							
							float maxJumpHeight = 2.0f;
							newCollectiblePosition.y = CollectibleBaseHeight + jumpArc * maxJumpHeight;
							break;
						
						// x follows one full sine cycle every three piece lengths, continuing from
						// earlier pieces through collectibleSlidingDistance, so the weave swings
						// between x -1 and 1.
						case CollectibleSpawnState.Sliding: 
							float platformSpawnDistanceForSliding = (newCollectiblePosition - startPosition).magnitude;
							float slidingCollectibleFactor = (collectibleSlidingDistance + platformSpawnDistanceForSliding) / (3.0f * platformLength);
							float slidingHorizontalRatio = Mathf.Sin(2.0f * Mathf.PI * slidingCollectibleFactor );
							
							newCollectiblePosition.x = slidingHorizontalRatio;
							if( slidingHorizontalRatio > 1f || slidingHorizontalRatio < -1f )
							{
								targetSpawnState = CollectibleSpawnState.Normal;
								collectibleSlidingDistance = 0.0f;
							}
							break;
						
						// Coins circle the spiral centre with radius 2.65, making 1.5 turns over
						// the piece's vertical span. At factor 0, x = -2.65 at the centre z; at
						// factor 1/6 the angle is 90°, so x ≈ 0 and z = centre + 2.65.
						case CollectibleSpawnState.BaseJumping:
							
							float platformSpawnDistanceForBaseJump = newCollectiblePosition.y - startPosition.y;
							float totalSinCycles = 1.5f;
							float collectibleBaseJumpFactor = platformSpawnDistanceForBaseJump / platformLength;
							
							bool hasHorizontalWave = coinPatternType == CoinPatternType.HorizontalWave ||
								coinPatternType == CoinPatternType.VerticalWave ||
								coinPatternType == CoinPatternType.Spiral;
							
							bool hasVerticalWave = coinPatternType == CoinPatternType.VerticalWave ||
								coinPatternType == CoinPatternType.Spiral;
							
							if( hasHorizontalWave )
							{
								newCollectiblePosition.x = -2.65f * Mathf.Cos(totalSinCycles * 2f * Mathf.PI * collectibleBaseJumpFactor);
							}
							
							if( hasVerticalWave )
							{
								newCollectiblePosition.z = spiralCenterZ + 2.65f * Mathf.Sin(totalSinCycles * 2f * Mathf.PI * collectibleBaseJumpFactor);
							}
							break;
					}
					
					GameObject collectibleGameObject = collectibleSpawner.Spawn();
					Transform collectibleTransform = collectibleGameObject.transform;
					collectibleTransform.parent = platformTransform;
					collectibleTransform.localPosition = newCollectiblePosition;
					
					float localZRotation = 0f;
					if( platformPiece.PieceType == PlatformPiece.PlatformType.Incline ||
					    platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeLeft ||
					    platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeRight )
					{
						localZRotation = 38.72f;
					}
					
					// Base-jump coins face 90° up, first-leg coins are turned 90° in yaw,
					// second-leg coins are not turned, and incline coins tilt 38.72° on z.
					if( platformPiece.PieceType == PlatformPiece.PlatformType.BaseJumpStraight )
					{
						collectibleTransform.localRotation = Quaternion.Euler(90f, 0f, localZRotation);
					}
					else if( collectibleIndex == 0 )
					{
						collectibleTransform.localRotation = Quaternion.Euler(0f, 90f, localZRotation);
					}
					else
					{
						collectibleTransform.localRotation = Quaternion.Euler(0f, 0f, localZRotation);
					}
					
					// A line stops after 20 coins except in base jumps or on a treasure branch.
					collectibleCount++;
					if( collectibleCount >= MaxCollectibleCount &&
					    stageBeingGenerated != Stage.Basejumping &&
					    !isSpawningTreasure )
					{
						finishedFilling = true;
						isSpawningCollectibles = false;
					}
					
					
					Collectible collectible = collectibleGameObject.GetComponent<Collectible>();
					collectible.HoverAnimation.enabled = true;
					collectible.HoverAnimation.Play();
					// The hover phase comes from hoverTimer, so neighbouring coins bob out of
					// step.
					collectible.HoverAnimationState.normalizedTime = hoverTimer;
				}
			} while( !finishedFilling );
			
			// The piece's length is added so the sliding weave continues on the next piece.
			collectibleSlidingDistance += platformLength;
		}
		else
		{
			collectibleCountdown--;
			if( collectibleCountdown == 0 )
			{
				isSpawningCollectibles = true;

				int collectibleSideLeftIndexLimit = 0;
				if( gameState.IsTutorialActive && tutorialIndex == 3 )
				{
					// Hardcode straight coins during tutorial
					collectibleSideLeftIndexLimit = 1;
				}

				// Picks lane 0 (centre), 1 (left) or 2 (right); the tutorial's coin step excludes
				// the centre.
				collectibleSideIndex = UnityEngine.Random.Range(collectibleSideLeftIndexLimit, 3);
				collectibleCountdown = UnityEngine.Random.Range(MinCollectibleCountdown, MaxCollectibleCountdown);
				collectibleRemainingSpace = CollectibleSpacing;
				collectibleCount = 0;
			}
		}
	}
	
	/// <summary>
	/// Adds side scenery on the Platforms stage and in swamp gullies, registering each item with
	/// the piece so DestroyPlatform returns it to its pool.
	/// </summary>
	void FillAmbient(Transform childPlatformTransform, PlatformPiece childPlatformPiece, int childTypeIndex, int straightCount )
	{
		bool isCave = (environmentBeingGenerated == Environment.Swamp && stageBeingGenerated == Stage.Gully);
		if( stageBeingGenerated == Stage.Platforms || isCave )
		{
			PrefabCache newPrefabCache = null;
			
			// Spawn trees and a giant rock on specific platform pieces
			if( childTypeIndex > 0 )
			{
				// Turn pieces get trees 15 to 30 units ahead in forest, jungle and swamp, plus a
				// giant rock on 49 rolls in 100.
				if( environmentBeingGenerated == Environment.Forest ||
				    environmentBeingGenerated == Environment.Jungle ||
				    environmentBeingGenerated == Environment.Swamp )
				{
					newPrefabCache = TreesCaches[(int)environmentBeingGenerated];
					GameObject treesEnvGameObject = newPrefabCache.Spawn();
					CachedItem cachedItem = treesEnvGameObject.GetComponent<CachedItem>();
					cachedItem.ParentCache = newPrefabCache;
					childPlatformPiece.AddCachedItem(cachedItem);
					Transform treesEnvTransform = treesEnvGameObject.transform;
					treesEnvTransform.parent = childPlatformTransform;
					float treeOffsetZ = UnityEngine.Random.Range(15f, 30f);
					treesEnvTransform.localRotation = Quaternion.identity;
					treesEnvTransform.localPosition = new Vector3(0f, 0f, treeOffsetZ);
				}
				
				if( UnityEngine.Random.Range(0, 100) > 50 )
				{
					newPrefabCache = GiantRockCaches[(int)environmentBeingGenerated];
					GameObject giantRockEnvGameObject = newPrefabCache.Spawn();
					CachedItem cachedItem = giantRockEnvGameObject.GetComponent<CachedItem>();
					cachedItem.ParentCache = newPrefabCache;
					childPlatformPiece.AddCachedItem(cachedItem);
					Transform giantRockTransform = giantRockEnvGameObject.transform;
					giantRockTransform.parent = childPlatformTransform;
					float giantRockOffsetX = UnityEngine.Random.Range(-2f, 2f);
					float giantRockOffsetY = UnityEngine.Random.Range(-15f, -5f);
					float giantRockOffsetZ = UnityEngine.Random.Range(15f, 20f);
					giantRockTransform.localPosition = new Vector3(giantRockOffsetX, giantRockOffsetY, giantRockOffsetZ);
					giantRockTransform.localRotation = Quaternion.identity;
				}
			}
			// Spawn rocks, mesas, and dunes alongside the platforms
			else if( obstacleIndex == -1 && straightCount > 1 && straightCount < straightConnectionsForSection - 1 )
			{
				// Each draw below picks one of four values, and only two of them place an item, so
				// each item appears half the time.
				int environmentLimit = 4;
				
				// Trees go on every other straight, where straightCount is even.
				if( straightCount % 2 == 0 )
				{
					if( environmentBeingGenerated == Environment.Forest ||
					    environmentBeingGenerated == Environment.Jungle ||
					    environmentBeingGenerated == Environment.Swamp )
					{
						newPrefabCache = TreesCaches[(int)environmentBeingGenerated];
						GameObject treesEnvGameObject = newPrefabCache.Spawn();
						CachedItem cachedItem = treesEnvGameObject.GetComponent<CachedItem>();
						cachedItem.ParentCache = newPrefabCache;
						childPlatformPiece.AddCachedItem(cachedItem);
						Transform treesEnvTransform = treesEnvGameObject.transform;
						treesEnvTransform.parent = childPlatformTransform;
						
						Quaternion localRotation = Quaternion.identity;
						if( environmentBeingGenerated == Environment.Jungle &&
						    UnityEngine.Random.Range(0, 2) == 0 )
						{
							localRotation = Quaternion.Euler(0f, 180f, 0f);
						}
						treesEnvTransform.localRotation = localRotation;
						
						treesEnvTransform.localPosition = Vector3.zero;
					}
				}
				
				if( !isCave )
				{
					int environmentIndex = UnityEngine.Random.Range(0, environmentLimit);
					
					switch( environmentIndex )
					{
						case 0:
							newPrefabCache = GiantRockCaches[(int)environmentBeingGenerated];
							GameObject giantRock1EnvGameObject = newPrefabCache.Spawn();
							CachedItem cachedItem1 = giantRock1EnvGameObject.GetComponent<CachedItem>();
							cachedItem1.ParentCache = newPrefabCache;
							childPlatformPiece.AddCachedItem(cachedItem1);
							Transform giantRock1Transform = giantRock1EnvGameObject.transform;
							giantRock1Transform.parent = childPlatformTransform;
							// Case 0 puts the rock 6.15 to 10 units to the right and 5 to 15
							// below; case 1 mirrors it to the left.
							float giantRock1OffsetX = UnityEngine.Random.Range(6.15f, 10.0f);
							float giantRock1OffsetY = UnityEngine.Random.Range(-15f, -5f);
							giantRock1Transform.localPosition = new Vector3(giantRock1OffsetX, giantRock1OffsetY, 0f);
							giantRock1Transform.localRotation = Quaternion.identity;
							break;
						case 1:
							newPrefabCache = GiantRockCaches[(int)environmentBeingGenerated];
							GameObject giantRock2EnvGameObject = newPrefabCache.Spawn();
							CachedItem cachedItem = giantRock2EnvGameObject.GetComponent<CachedItem>();
							cachedItem.ParentCache = newPrefabCache;
							childPlatformPiece.AddCachedItem(cachedItem);
							Transform giantRockTransform = giantRock2EnvGameObject.transform;
							giantRockTransform.parent = childPlatformTransform;
							float giantRockOffsetX = UnityEngine.Random.Range(-6.15f, -10.0f);
							float giantRockOffsetY = UnityEngine.Random.Range(-15f, -5f);
							giantRockTransform.localPosition = new Vector3(giantRockOffsetX, giantRockOffsetY, 0f);
							giantRockTransform.localRotation = Quaternion.identity;
							break;
					}
					
					environmentIndex = UnityEngine.Random.Range(0, environmentLimit);
					switch( environmentIndex )
					{
						case 0:
							// Dunes sit just left or right of centre and up to 5 units below; the
							// left one is turned 180°.
							newPrefabCache = DuneCaches[(int)environmentBeingGenerated];
							GameObject env3GameObject = newPrefabCache.Spawn();
							CachedItem cachedItem3 = env3GameObject.GetComponent<CachedItem>();
							cachedItem3.ParentCache = newPrefabCache;
							childPlatformPiece.AddCachedItem(cachedItem3);
							Transform env3Transform = env3GameObject.transform;
							env3Transform.parent = childPlatformTransform;
							float env3OffsetX = UnityEngine.Random.Range(-3f, 1f);
							
							float env3OffsetY = UnityEngine.Random.Range(-5f, 0f);
							env3Transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
							env3Transform.localPosition = new Vector3(env3OffsetX, env3OffsetY, 0f);
							break;
						case 1:
							newPrefabCache = DuneCaches[(int)environmentBeingGenerated];
							GameObject env4EnvGameObject = newPrefabCache.Spawn();
							CachedItem cachedItem4 = env4EnvGameObject.GetComponent<CachedItem>();
							cachedItem4.ParentCache = newPrefabCache;
							childPlatformPiece.AddCachedItem(cachedItem4);
							Transform env4Transform = env4EnvGameObject.transform;
							env4Transform.parent = childPlatformTransform;
							float env4OffsetX = UnityEngine.Random.Range(-1f, 3f);
							
							float env4OffsetY = UnityEngine.Random.Range(-5f, 0f);
							env4Transform.localRotation = Quaternion.identity;
							env4Transform.localPosition = new Vector3(env4OffsetX, env4OffsetY, 0f);
							break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Corners and intersections are the pieces where the path turns.
	/// </summary>
	bool GetIsTurnPlatform(PlatformPiece platform)
	{
		PlatformPiece.PlatformType pieceType = platform.PieceType;
		if( pieceType == PlatformPiece.PlatformType.Intersection ||
		    pieceType == PlatformPiece.PlatformType.CornerRight ||
		    pieceType == PlatformPiece.PlatformType.CornerLeft )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Linear search for the piece's index in platformTransforms. The loop has no bound, so the
	/// piece must be in the list.
	/// </summary>
	int GetPieceIndex(PlatformPiece platform)
	{
		int j = 0;
		for( Transform platformTransform = platform.transform; platformTransform != platformTransforms[j]; j++ );
		return j;
	}
	
	/// <summary>
	/// Places at most one golden grub on the run after the current joint, once the estimated
	/// distance there passes goldenGrubDistance. It is skipped after collection, while one is
	/// already placed, in Zen mode and after a river.
	/// </summary>
	void FillGoldenGrubs()
	{
		if( wasGoldenGrubCollected || wasGoldenGrubSpawned || gameState.ZenModeActive || previousStageBeingGenerated == Stage.River )
		{
			return; // Once to grub is collected, we won't spawn again this session or if already spawned this session
		}
		
		
		bool wasSpawned = false;
		// The joint's distance from the origin, where the player runs, approximates how far ahead
		// it is.
		float distanceToCurrentJoint = currentJointPiece.PlatformTransform.position.magnitude;

		// Collect in the middle, left, or right
		if( currentJointPiece.PieceType == PlatformPiece.PlatformType.Straight ||
		    currentJointPiece.PieceType == PlatformPiece.PlatformType.Gap )
		{
			wasSpawned = CheckSectionForGoldenGrubs(currentJointPiece.NextPiece, distanceToCurrentJoint, true);
		}
		else
		{
			if( currentJointPiece.PieceType == PlatformPiece.PlatformType.Straight ||
			    currentJointPiece.PieceType == PlatformPiece.PlatformType.Gap ||
			    currentJointPiece.PieceType == PlatformPiece.PlatformType.CornerLeft ||
			    currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection )
			{
				bool spawnedInLeftSection = CheckSectionForGoldenGrubs(currentJointPiece.LeftPiece, distanceToCurrentJoint, true);
				if( spawnedInLeftSection )
				{
					wasSpawned = true;
				}
			}
			
			if( currentJointPiece.PieceType == PlatformPiece.PlatformType.CornerRight ||
			    currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection )
			{
				bool spawnedInRightSection = CheckSectionForGoldenGrubs(currentJointPiece.RightPiece, distanceToCurrentJoint, false);
				if( spawnedInRightSection )
				{
					wasSpawned = true;
				}
			}
		}
		
		if( wasSpawned )
		{
			wasGoldenGrubSpawned = true;
		}
	}
	
	/// <summary>
	/// Walks one branch's run from its first piece until the end or a section tag. A grub goes on
	/// the first piece that lies past goldenGrubDistance, has no power-up and has no box colliders.
	/// Returns whether one was placed.
	/// </summary>
	bool CheckSectionForGoldenGrubs(PlatformPiece basePlatformPiece, float distanceToCurrentJoint, bool isLeft)
	{
		bool wasSpawned = false;

		Vector3 previousPiecePosition = basePlatformPiece.PreviousPiece.PlatformTransform.position;
		PlatformPiece platformPiece = basePlatformPiece;
		while( platformPiece.NextPiece != null )
		{
			// Distance from the joint to this piece's exit, added to the distance already run and
			// the joint's distance ahead.
			float distanceFromCurrentPiece = Vector3.Distance(previousPiecePosition, platformPiece.ConnectionTransforms[1].position);
			float spawnDistance = distanceTravelled + distanceToCurrentJoint + distanceFromCurrentPiece;
			if( spawnDistance > goldenGrubDistance && 
			    platformPiece.AttachedPowerUp == null && 
			    platformPiece.BoxColliders.Length == 0 )
			{
				wasSpawned = true;
				// Grubs are instantiated rather than pooled and hang from the entry connection, 2
				// units along the piece.
				GameObject goldenGrubGameObject = Instantiate(GoldenGrubPrefab) as GameObject;
				goldenGrubGameObject.transform.parent = platformPiece.ConnectionTransforms[0];
				platformPiece.AttachedPowerUp = goldenGrubGameObject.GetComponent<PowerUp>();
				
				Vector3 direction = (platformPiece.ConnectionTransforms[1].localPosition - platformPiece.ConnectionTransforms[0].localPosition).normalized;
				Vector3 localPosition = 2f * direction;
				
				float localZRotation = 0f;
				if( platformPiece.PieceType == PlatformPiece.PlatformType.Incline ||
				    platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeLeft ||
				    platformPiece.PieceType == PlatformPiece.PlatformType.InclineLedgeRight )
				{
					localPosition.y += 1;
					localZRotation = 38.72f;
				}
				else if( previousStageBeingGenerated == Stage.Basejumping && 
				         (platformPiece.PieceType == PlatformPiece.PlatformType.BaseJumpStraight || 
				          platformPiece.PieceType == PlatformPiece.PlatformType.StraightNoCoins) )
				{
					localPosition.z += 1;
					localZRotation = 90f;
				}
				else
				{
					localPosition.y = 2.55f;
				}
				
				goldenGrubGameObject.transform.localPosition = localPosition;
				goldenGrubGameObject.transform.localRotation = Quaternion.Euler(localZRotation, 0f, 0f);
				
				break;
			}
			
			platformPiece = platformPiece.NextPiece;
			if( platformPiece.NextPiece != null )
			{
				string tag = platformPiece.tag;
				if( tag == "Enter" || tag == "Exit" || ( tag == "Start" && isFirstIncline ) )
				{
					// Stop searching at the end of this straight section
					break;
				}
			}
		}
		
		return wasSpawned;
	}
	
	/// <summary>
	/// At a corner or intersection joint, scans each branch for longest-run and friend markers.
	/// Afterwards, any friend shown on either branch is marked displayed.
	/// </summary>
	void FillDistanceMarkers()
	{
		bool wasSpawned = false;
		float distanceToCurrentJoint = currentJointPiece.PlatformTransform.position.magnitude;
		
		if( currentJointPiece.PieceType == PlatformPiece.PlatformType.CornerLeft ||
			currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection )
		{
			bool wasSpawnedInLeftPiece = CheckSectionForDistanceMarkers(currentJointPiece.LeftPiece, distanceToCurrentJoint, true);
			if( wasSpawnedInLeftPiece )
			{
				wasSpawned = true;
			}
		}
		
		if( currentJointPiece.PieceType == PlatformPiece.PlatformType.CornerRight ||
			currentJointPiece.PieceType == PlatformPiece.PlatformType.Intersection )
		{
			bool wasSpawnedInRightPiece = CheckSectionForDistanceMarkers(currentJointPiece.RightPiece, distanceToCurrentJoint, false);
			if( wasSpawnedInRightPiece )
			{
				wasSpawned = true;
			}
		}
		
		if( wasSpawned )
		{
			isHighScoreMarkerDisplayed = true;
		}
		
		for( int i = 0; i < friendScores.Count; i++ )
		{
			FriendScore friendScore = friendScores[i];
			if( friendScore.tempWasDisplayedLeft || friendScore.tempWasDisplayedRight )
			{
				friendScore.wasDisplayed = true;
			}
		}
	}
	
	/// <summary>
	/// Walks one branch's run like the grub search. The longest-run marker goes on the first piece
	/// whose estimated distance passes the saved best. Friend markers go on pieces past each
	/// friend's score, at most once per branch. Returns whether the longest-run marker was placed.
	/// </summary>
	bool CheckSectionForDistanceMarkers(PlatformPiece basePlatformPiece, float distanceToCurrentJoint, bool isLeft)
	{
		bool wasSpawned = false;
		Vector3 previousPiecePosition = basePlatformPiece.PreviousPiece.PlatformTransform.position;
		
		PlatformPiece platformPiece = basePlatformPiece;
		while( platformPiece.NextPiece != null )
		{
			float distanceFromCurrentPiece = Vector3.Distance(previousPiecePosition, platformPiece.ConnectionTransforms[1].position);
			// At 900 m run, with the joint 40 m ahead and this piece ending 12 m past it, the
			// estimate is 952; a best of 950 puts the marker here.
			float distanceMarkerSpawnDistance = distanceTravelled + distanceToCurrentJoint + distanceFromCurrentPiece;
			if( !isHighScoreMarkerDisplayed && !wasSpawned && distanceMarkerSpawnDistance > gameState.LongestRun && !gameState.ZenModeActive )
			{
				wasSpawned = true;
				SpawnDistanceMarker("LONGEST RUN!", platformPiece);
			}
			else
			{
				for( int i = 0; i < friendScores.Count; i++ )
				{
					bool wasDisplayed = false;
					// After an intersection, each branch checks its own flag. Otherwise the left
					// flag stands for both, and placing a marker sets both flags.
					if( basePlatformPiece.PreviousPiece.PieceType == PlatformPiece.PlatformType.Intersection )
					{
						if( (isLeft && friendScores[i].tempWasDisplayedLeft) ||
						    (!isLeft && friendScores[i].tempWasDisplayedRight) )
						{
							wasDisplayed = true;
						}
					}
					else if( friendScores[i].tempWasDisplayedLeft )
					{
						// Not an intersection
						wasDisplayed = true;
					}
					
					if( !wasDisplayed && friendScores[i].alias != null &&
					    distanceMarkerSpawnDistance > friendScores[i].score && !gameState.ZenModeActive )
					{
						FriendScore friendScore = friendScores[i];
						if( basePlatformPiece.PreviousPiece.PieceType == PlatformPiece.PlatformType.Intersection )
						{
							if( isLeft )
							{
								friendScore.tempWasDisplayedLeft = true;
							}
							else
							{
								friendScore.tempWasDisplayedRight = true;
							}
						}
						else
						{
							friendScore.tempWasDisplayedLeft = true;
							friendScore.tempWasDisplayedRight = true;
						}
						SpawnDistanceMarker(friendScores[i].alias, platformPiece);
					}
				}
			}
			
			platformPiece = platformPiece.NextPiece;
			if( platformPiece.NextPiece != null )
			{
				string tag = platformPiece.tag;
				if( tag == "Enter" || tag == "Exit" || ( tag == "Start" && isFirstIncline ) )
				{
					// Stop searching at the end of this straight section
					break;
				}
			}
		}
		
		return wasSpawned;
	}
	
	/// <summary>
	/// Creates a marker titled with the given text, registers it with the piece so DestroyPlatform
	/// removes it, and hangs it from the entry connection 2 units along the piece and 1 unit up.
	/// </summary>
	void SpawnDistanceMarker(string title, PlatformPiece currentPiece)
	{
		GameObject scoreMarkerGameObject = Instantiate(HighScoreMarkerPrefab) as GameObject;
		scoreMarkerGameObject.GetComponent<ScoreMarker>().ScoreText.Text = title;
		currentPiece.AddDistanceMarker(scoreMarkerGameObject);
		scoreMarkerGameObject.transform.parent = currentPiece.ConnectionTransforms[0];
		Vector3 direction = (currentPiece.ConnectionTransforms[1].localPosition - currentPiece.ConnectionTransforms[0].localPosition).normalized;
		Vector3 localPosition = 2f * direction;
		localPosition.y = 1f;
		scoreMarkerGameObject.transform.localPosition = localPosition;
		scoreMarkerGameObject.transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Follows NextPiece to the end of the run. It stops early at a piece tagged Enter, Exit,
	/// Loading, or Start before the first incline, provided that piece is not the last.
	/// </summary>
	PlatformPiece GetEndPiece(PlatformPiece basePlatformPiece)
	{
		if( basePlatformPiece == null )
		{
			Debug.Log("ERROR: piece is null");
		}
		
		PlatformPiece lastPiece = basePlatformPiece;
		while( lastPiece.NextPiece != null )
		{
			lastPiece = lastPiece.NextPiece;
			if( lastPiece.NextPiece != null )
			{
				string tag = lastPiece.tag;
				if( tag == "Enter" || tag == "Exit" || tag == "Loading" || ( tag == "Start" && isFirstIncline ) )
				{
					// Stop filling at the end of a section or loading gap
					break;
				}
			}
		}
		return lastPiece;
	}
	
	/// <summary>
	/// Yaw index for a straight hung off a turn. An intersection exit with positive local x turns
	/// 90°, others 270°; right corners give 90°, left corners 270°, and other pieces 0.
	/// </summary>
	int GetRotationIndexForStraightPiece(int transformIndex, PlatformPiece basePlatformPiece)
	{
		int rotationIndex = 0;
		
		switch( basePlatformPiece.PieceType )
		{
			case PlatformPiece.PlatformType.Intersection:
				Vector3 connectionPosition = basePlatformPiece.ConnectionTransforms[transformIndex].localPosition;
				if( connectionPosition.x > 0f )
				{
					rotationIndex = 1;
				}
				else
				{
					rotationIndex = 3;
				}
				break;
			
			case PlatformPiece.PlatformType.CornerRight:
				rotationIndex = 1;
				break;
			case PlatformPiece.PlatformType.CornerLeft:
				rotationIndex = 3;
				break;
		}
		
		return rotationIndex;
	}
	
	/// <summary>
	/// Returns the first listed piece whose entry is behind z 0 and whose exit is ahead of it,
	/// which is the piece under the player; null if none.
	/// </summary>
	public PlatformPiece GetNearestPlatformToPlayer()
	{
		foreach( Transform platformTransform in platformTransforms )
		{
			PlatformPiece piece = platformTransform.GetComponent<PlatformPiece>();
			Vector3 startConnectionPoint = piece.ConnectionTransforms[0].position;
			if( startConnectionPoint.z < 0f )
			{
				Vector3 endConnectionPoint = piece.ConnectionTransforms[1].position;               
				if( endConnectionPoint.z > 0f )
				{
					return piece;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Puts the player back on the course after a revive. It picks a piece near deathPlatform by
	/// its type or tag and shifts the world so that piece sits at the origin, running the turn,
	/// gully, incline or base-jump handlers where the death piece requires them.
	/// </summary>
	public void OrientWorldToNextSafePiece(PlatformPiece deathPlatform)
	{
		PlatformPiece piece = null;
		CameraTransform.localPosition = initialCameraLocalPosition;
		
		// A plain straight without a collider is reused as it is.
		if( deathPlatform.PieceType == PlatformPiece.PlatformType.Straight &&
		    deathPlatform.collider == null )
		{
			piece = deathPlatform;
			worldTransform.position = worldTransform.position - piece.transform.position;
		}
		else if( GetIsTurnPlatform(deathPlatform) )
		{
			// On a turn piece the world turns through TurnWorld; right corners go right,
			// intersections pick a side at random, and everything else goes left.
			InputManager.SwipeDirection direction = InputManager.SwipeDirection.Left;
			piece = deathPlatform.LeftPiece;
			if( deathPlatform.PieceType == PlatformPiece.PlatformType.CornerRight ||
			    (deathPlatform.PieceType == PlatformPiece.PlatformType.Intersection && UnityEngine.Random.Range(0, 2) == 1) )
			{
				direction = InputManager.SwipeDirection.Right;
				piece = deathPlatform.RightPiece;
			}
			
			TurnWorld(direction, false);
			worldTransform.position = worldTransform.position - piece.transform.position;
		}
		else if( deathPlatform.PieceType == PlatformPiece.PlatformType.LedgeLeft ||  deathPlatform.PieceType == PlatformPiece.PlatformType.LedgeRight ||
		         deathPlatform.PieceType == PlatformPiece.PlatformType.InclineLedgeLeft || deathPlatform.PieceType == PlatformPiece.PlatformType.InclineLedgeRight )
		{
			PlatformPiece cachedPiece = deathPlatform;
			// From a ledge, the world steps forward along z until it reaches the first piece that
			// is not a ledge, keeping the current x and y.
			do
			{
				// Snap to the first platform NOT a platform ledge and off the ledge
				piece = cachedPiece.NextPiece;
				cachedPiece = piece;
				
				Vector3 newOrigin = worldTransform.position;
				newOrigin.z = worldTransform.position.z - piece.transform.position.z;
				worldTransform.position = newOrigin;
			} while(
				   	piece.PieceType == PlatformPiece.PlatformType.LedgeLeft || piece.PieceType == PlatformPiece.PlatformType.LedgeRight
			    	|| piece.PieceType == PlatformPiece.PlatformType.InclineLedgeLeft || piece.PieceType == PlatformPiece.PlatformType.InclineLedgeRight
			   		);
		}
		else if( deathPlatform.transform.FindChild("EnterCollider") != null )
		{
			OnEnterGully();
			piece = deathPlatform.NextPiece;
			worldTransform.position = worldTransform.position - piece.transform.position;
		}
		else if( deathPlatform.tag == "Start" )
		{
			OnEnterInclineStart();
			piece = deathPlatform.NextPiece;
			worldTransform.position = worldTransform.position - piece.transform.position;
		}
		else if( deathPlatform.tag == "BaseStart" )
		{
			// At a base-jump start, the first collider is turned off and the exit handler runs
			// with the exit connection as pivot.
			deathPlatform.BoxColliders[0].enabled = false;
			OnExitBaseJumpStart(deathPlatform.ConnectionTransforms[1]);
		}
		else
		{
			piece = deathPlatform.NextPiece;
			// In a base jump only z is rebased, so the player's sideways position in the drop is
			// kept.
			if( isInBaseJump )
			{
				Vector3 revisedPosition = new Vector3(0f, 0f, piece.transform.position.z);
				worldTransform.position = worldTransform.position - revisedPosition;
			}
			else
			{
				worldTransform.position = worldTransform.position - piece.transform.position;
			}
		}
	}
	
	/// <summary>
	/// Revive: parks the animals and, when OnFall saved a speed, restores it with the cap just 0.1
	/// above, then shows every bridge intact.
	/// </summary>
	void OnSpiritOfAdventureEnabled()
	{
		areAnimalsChasing = false;
		
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);
		
		if( preDeathSpeed > 0f )
		{
			currentSpeed = preDeathSpeed;
			currentMaxSpeed = currentSpeed + 0.1f;
			preDeathSpeed = -100f;
		}
		
		ShowBridges(false);
	}
	
	/// <summary>
	/// Parks the animals and restores the speed saved by OnFall, if any, clearing the saved value.
	/// </summary>
	void OnDeath()
	{
		areAnimalsChasing = false;
		
		AnimalsTransform.position = new Vector3(0f, 0f, -10f);
		
		if( preDeathSpeed > 0f )
		{
			currentSpeed = preDeathSpeed;
			preDeathSpeed = -100f;
		}
	}
}
