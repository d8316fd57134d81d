/*
 * Builds the run's scene objects and wires them into a GameWorld. These are the runner with its
 * input, a coin spawner, the animals, the water, the floor material and textures, camera
 * references, and one blank prefab per environment for each prefab array. FillPrefabArrays holds
 * the per-environment factories, and Set writes each array by field name through reflection.
 * Track, GullyEntry and InclineStart add the extras some pieces need. Blank.Fill runs last, so it
 * only fills what the assignments left null or empty, plus the named VoBearEscape array. The
 * gameplay panel is filled the same way and then given its buttons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Type = PlatformPiece.PlatformType;
using Shape = Prefabs.Shape;

/// <summary>
/// The run: GameWorld with its transforms, colours and every prefab array (one blank prefab per
/// environment), the runner, the coin spawner and the gameplay panel.
/// </summary>
public static class Run
{
	static readonly Color[] EnvironmentColors =
	{
		new Color(0.4f, 0.6f, 0.4f), new Color(0.9f, 0.8f, 0.5f), new Color(0.2f, 0.5f, 0.2f), new Color(0.8f, 0.9f, 1f), new Color(0.4f, 0.4f, 0.3f)
	};

	public static void Build(Dictionary<string, Transform> panels, MusicManager music, Camera guiCamera, Transform cameraOrigin, Transform mainCamera)
	{
		Transform origin = Blank.Object("Origin").transform;
		Adventurer adventurer = Blank.With<Adventurer>("Adventurer");
		// The input manager sits on the runner's own object.
		adventurer.gameObject.AddComponent<InputManager>();
		adventurer.CurrentAdventurerMesh = Blank.Object("AdventurerMesh-0", adventurer.transform).transform;

		CollectibleSpawner spawner = Blank.With<CollectibleSpawner>("CollectibleSpawner");
		spawner.CoinPrefab = Prefabs.Coin();

		// The animals start 10 units behind the origin along z, with one Animation child named
		// Bear.
		GameObject animals = Blank.Object("Animals", null, 0f, 0f, -10f);
		Blank.With<Animation>("Bear", animals.transform);

		GameWorld world = Blank.With<GameWorld>("GameWorld");
		world.adventurer = adventurer;
		world.collectibleSpawner = spawner;
		world.Origin = origin;
		world.CameraOrigin = cameraOrigin;
		world.CameraTransform = mainCamera;
		world.AnimalsTransform = animals.transform;
		// A child of the GUI camera at (2.5, 4.5, 10), so it moves with that camera.
		world.CoinTargetTransform = Blank.Object("CoinTarget", guiCamera.transform, 2.5f, 4.5f, 10f).transform;
		world.PlatformContainerTransform = Blank.Object("Platforms", world.transform).transform;
		world.EnvironmentColors = EnvironmentColors;
		// Two water objects at y -2, one at z 0 and one 100 units further on.
		world.WaterTransforms = new[] { Blank.Object("Water0", null, 0f, -2f, 0f).transform, Blank.Object("Water1", null, 0f, -2f, 100f).transform };
		world.FloorMaterial = new Material(Shader.Find("Diffuse")) { name = "Floor" };
		world.FloorTextures = new Texture[GameWorld.EnvironmentCount];
		// One 1x1 texture per environment, named Floor- followed by the environment's enum name.
		for (int i = 0; i < GameWorld.EnvironmentCount; i++)
			world.FloorTextures[i] = new Texture2D(1, 1) { name = "Floor-" + (GameWorld.Environment)i };
		world.MusicMgr = music;
		world.GUICamera = guiCamera;

		world.CavePrefab = Prefabs.Platform("Cave", Type.Straight);
		world.MegaCoinPrefab = Prefabs.PowerUpPrefab(PowerUp.Type.MegaCoin);
		world.CoinMagnetPrefab = Prefabs.PowerUpPrefab(PowerUp.Type.CoinMagnet);
		world.BoostPrefab = Prefabs.PowerUpPrefab(PowerUp.Type.Boost);
		world.GoldenGrubPrefab = Prefabs.PowerUpPrefab(PowerUp.Type.GoldenGrub);
		world.HighScoreMarkerPrefab = Prefabs.ScoreMarkerPrefab();
		world.ForestPlatformWaterfallPrefab = Prefabs.Platform("ForestPlatformWaterfall", Type.LedgeRight, obstacle: true);
		// All the per-environment arrays are filled before Blank.Fill, which would otherwise give
		// each of them a single blank entry.
		FillPrefabArrays(world);

		Stampede stampede = Layout.StampedeObject("GullyStampede");
		// The stampede's own AudioSource, added by Layout.StampedeObject, joins the world's
		// stampede sources.
		world.StampedeSources.Add(stampede.GetComponent<AudioSource>());
		// VoBearEscape gets two entries; everything assigned above is kept.
		Blank.Fill(world, "VoBearEscape", 2);

		GameplayPanel gameplay = panels["GameplayPanel"].gameObject.AddComponent<GameplayPanel>();
		// Fill comes before the buttons, which are children only and are set in no field.
		Blank.Fill(gameplay);
		foreach (string button in new[] { "PauseButton", "ParagliderButton", "SuperParagliderButton" })
			Blank.Button(button, gameplay.transform);
	}

	static void FillPrefabArrays(GameWorld world)
	{
		// Each call makes one prefab per environment, and the name carries the environment, as in
		// Straight- followed by its enum name.
		Set(world, "StraightPrefabs", e => Prefabs.Platform("Straight-" + e, Type.Straight));
		Set(world, "CornerRightPrefabs", e => Prefabs.Platform("CornerRight-" + e, Type.CornerRight, shape: Shape.CornerRight));
		Set(world, "CornerLeftPrefabs", e => Prefabs.Platform("CornerLeft-" + e, Type.CornerLeft, shape: Shape.CornerLeft));
		Set(world, "IntersectionPrefabs", e => Prefabs.Platform("Intersection-" + e, Type.Intersection, shape: Shape.Intersection));
		Set(world, "JumpPrefabs", e => Prefabs.Breakable("Jump-" + e, Type.Jump));
		Set(world, "SlidePrefabs", e => Prefabs.Breakable("Slide-" + e, Type.Slide));
		Set(world, "ForcedSlidePrefabs", e => Prefabs.Platform("ForcedSlide-" + e, Type.ForcedSlide, obstacle: true));
		// Only the Patagonia gap has a toboggan bridge.
		Set(world, "GapPrefabs", e => Prefabs.Gap("Gap-" + e, e == GameWorld.Environment.Patagonia));
		Set(world, "RunningLogPrefabs", e => Prefabs.Platform("RunningLog-" + e, Type.RunningLog, obstacle: true));
		Set(world, "GullyStraightPrefabs", e => Track(Prefabs.Platform("GullyStraight-" + e, Type.Straight), e));
		Set(world, "GullyStraight2Prefabs", e => Track(Prefabs.Platform("GullyStraight2-" + e, Type.Straight), e));
		Set(world, "GullyRightPrefabs", e => Prefabs.Platform("GullyRight-" + e, Type.CornerRight, shape: Shape.CornerRight));
		Set(world, "GullyLeftPrefabs", e => Prefabs.Platform("GullyLeft-" + e, Type.CornerLeft, shape: Shape.CornerLeft));
		Set(world, "GullyIntersectionPrefabs", e => Prefabs.Platform("GullyIntersection-" + e, Type.Intersection, shape: Shape.Intersection));
		Set(world, "GullyJumpAndSlidePrefabs", e => Prefabs.Platform("GullyJumpAndSlide-" + e, Type.SlideAndJump, obstacle: true));
		Set(world, "EdgeLeftPrefabs", e => Prefabs.Platform("EdgeLeft-" + e, Type.LedgeLeft, obstacle: true));
		Set(world, "EdgeRightPrefabs", e => Prefabs.Platform("EdgeRight-" + e, Type.LedgeRight, obstacle: true));
		Set(world, "StageChangePrefabs", e => GullyEntry("StageChange-" + e));
		Set(world, "StampedePrefabs", e => Prefabs.Platform("Stampede-" + e, Type.Stampede, obstacle: true));
		Set(world, "InclineStartPrefabs", e => InclineStart("InclineStart-" + e));
		// Tags mark special pieces: InclineEnd, Exit, BaseStart, BaseEnd, RiverStart and RiverEnd
		// here, and Enter and Start in the helpers below.
		Set(world, "InclineEndPrefabs", e => Prefabs.Platform("InclineEnd-" + e, Type.Straight, "InclineEnd", shape: Shape.ShortSlope));
		Set(world, "InclinePrefabs", e => Prefabs.Platform("Incline-" + e, Type.Incline, shape: Shape.Slope));
		Set(world, "InclineLeftPrefabs", e => Prefabs.Platform("InclineLeft-" + e, Type.InclineLedgeLeft, obstacle: true, shape: Shape.Slope));
		Set(world, "InclineRightPrefabs", e => Prefabs.Platform("InclineRight-" + e, Type.InclineLedgeRight, obstacle: true, shape: Shape.Slope));
		Set(world, "GullyExitPrefabs", e => Prefabs.Platform("GullyExit-" + e, Type.Straight, "Exit"));
		Set(world, "GiantRockPrefabs", e => Prefabs.Scenery("GiantRock-" + e));
		Set(world, "TripPrefabs", e => Prefabs.Platform("Trip-" + e, Type.Trip, obstacle: true));
		Set(world, "DunePrefabs", e => Prefabs.Scenery("Dune-" + e));
		Set(world, "TreesPrefabs", e => Prefabs.Scenery("Trees-" + e));
		Set(world, "BaseJumpStartPrefabs", e => Prefabs.Platform("BaseJumpStart-" + e, Type.Straight, "BaseStart", obstacle: true));
		// The other base-jump pieces drop 10 units between their connections; this end piece drops
		// only 1.
		Set(world, "BaseJumpEndPrefabs", e => Prefabs.Platform("BaseJumpEnd-" + e, Type.StraightNoCoins, "BaseEnd", shape: Shape.ShortDrop));
		Set(world, "BaseJumpStraightPrefabs", e => Prefabs.Platform("BaseJumpStraight-" + e, Type.BaseJumpStraight, shape: Shape.Drop));
		Set(world, "BaseJumpWaterfallPrefabs", e => Prefabs.Platform("BaseJumpWaterfall-" + e, Type.BaseJumpStraight, shape: Shape.Drop));
		Set(world, "BaseJumpDoublePrefabs", e => Prefabs.Platform("BaseJumpDouble-" + e, Type.Divider, obstacle: true, shape: Shape.Drop));
		Set(world, "BaseJumpDouble2Prefabs", e => Prefabs.Platform("BaseJumpDouble2-" + e, Type.Divider, obstacle: true, shape: Shape.Drop));
		Set(world, "RiverPrefabs", e => Prefabs.Platform("River-" + e, Type.Straight));
		Set(world, "River2Prefabs", e => Prefabs.Platform("River2-" + e, Type.Straight));
		Set(world, "RiverStartPrefabs", e => Prefabs.Platform("RiverStart-" + e, Type.Straight, "RiverStart"));
		Set(world, "RiverEndPrefabs", e => Prefabs.Platform("RiverEnd-" + e, Type.Straight, "RiverEnd"));
		Set(world, "RiverCrocLeftPrefabs", e => Prefabs.Platform("RiverCrocLeft-" + e, Type.RiverCrocLeft, obstacle: true));
		Set(world, "RiverCrocRightPrefabs", e => Prefabs.Platform("RiverCrocRight-" + e, Type.RiverCrocRight, obstacle: true));
		Set(world, "RiverOverheadPrefabs", e => Prefabs.Platform("RiverOverhead-" + e, Type.RiverOverhead, obstacle: true));
	}

	static void Set(GameWorld world, string field, Func<GameWorld.Environment, GameObject> make)
	{
		// The array length is GameWorld.EnvironmentCount, and index i holds the environment with
		// that enum value.
		GameObject[] prefabs = new GameObject[GameWorld.EnvironmentCount];
		for (int i = 0; i < prefabs.Length; i++)
			prefabs[i] = make((GameWorld.Environment)i);
		// The name must match a public instance field. A misspelt name makes GetField return null,
		// so the SetValue call throws NullReferenceException. A field that is not of type
		// GameObject[] makes SetValue throw ArgumentException.
		typeof(GameWorld).GetField(field, BindingFlags.Public | BindingFlags.Instance).SetValue(world, prefabs);
	}

	// The forest gully has the mining cart's rails.
	static GameObject Track(GameObject prefab, GameWorld.Environment environment)
	{
		// Only the forest gets a track; the other environments' prefabs are returned unchanged.
		if (environment == GameWorld.Environment.Forest)
			prefab.GetComponent<PlatformPiece>().TrackGameObject = PlayerLoop.MakePrefab(Blank.Object("Track", prefab.transform));
		return prefab;
	}

	static GameObject GullyEntry(string name)
	{
		GameObject prefab = Prefabs.Platform(name, Type.Straight, "Enter");
		// The collider sits on its own child rather than on the root, which gets none because
		// obstacle is false.
		GameObject enterCollider = Blank.Object("EnterCollider", prefab.transform);
		enterCollider.AddComponent<BoxCollider>();
		return PlayerLoop.MakePrefab(prefab);
	}

	static GameObject InclineStart(string name)
	{
		GameObject prefab = Prefabs.Platform(name, Type.Straight, "Start");
		// Tagged Start and flagged as an incline start; otherwise it is a plain straight.
		prefab.GetComponent<PlatformPiece>().IsInclineStart = true;
		return prefab;
	}
}
