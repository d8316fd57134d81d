using UnityEngine;
using Type = PlatformPiece.PlatformType;

/// <summary>
/// Blank prefabs for the run. A platform's pivot is its middle. Straights run 10 m along +z
/// (entry [0] at z -5, exit [1] at z 5) on a 4 m wide track; corners and intersections are 8 m
/// squares with the left exit at x -4 and the right at x 4; incline pieces slope down at 38.72
/// degrees and base-jump pieces drop straight down, so that GameWorld's turn of the world lays
/// them flat ahead.
/// </summary>
public static class Prefabs
{
	public enum Shape
	{
		Straight,
		CornerLeft,
		CornerRight,
		Intersection,
		Slope,
		ShortSlope,
		Drop,
		ShortDrop
	}

	public const float TrackHalfWidth = 2f;

	static readonly Vector3 SlopeDirection = new Vector3(0f, -Mathf.Sin(38.72f * Mathf.Deg2Rad), Mathf.Cos(38.72f * Mathf.Deg2Rad));

	public static GameObject Platform(string name, Type type, string tag = "Untagged", bool obstacle = false, Shape shape = Shape.Straight)
	{
		GameObject root = new GameObject(name);
		root.tag = tag;
		PlatformPiece piece = root.AddComponent<PlatformPiece>();
		piece.PieceType = type;
		Vector3[] connections;
		switch (shape)
		{
		case Shape.CornerLeft: connections = new[] { new Vector3(0f, 0f, -4f), new Vector3(-4f, 0f, 0f) }; break;
		case Shape.CornerRight: connections = new[] { new Vector3(0f, 0f, -4f), new Vector3(4f, 0f, 0f) }; break;
		case Shape.Intersection: connections = new[] { new Vector3(0f, 0f, -4f), new Vector3(-4f, 0f, 0f), new Vector3(4f, 0f, 0f) }; break;
		case Shape.Slope: connections = new[] { SlopeDirection * -5f, SlopeDirection * 5f }; break;
		case Shape.ShortSlope: connections = new[] { SlopeDirection * -0.5f, SlopeDirection * 0.5f }; break;
		case Shape.Drop: connections = new[] { new Vector3(0f, 5f, 0f), new Vector3(0f, -5f, 0f) }; break;
		case Shape.ShortDrop: connections = new[] { new Vector3(0f, 0.5f, 0f), new Vector3(0f, -0.5f, 0f) }; break;
		default: connections = new[] { new Vector3(0f, 0f, -5f), new Vector3(0f, 0f, 5f) }; break;
		}
		piece.ConnectionTransforms = new Transform[connections.Length];
		for (int i = 0; i < connections.Length; i++)
			piece.ConnectionTransforms[i] = Blank.Object("Connection" + i, root.transform, connections[i].x, connections[i].y, connections[i].z).transform;
		if (obstacle)
			root.AddComponent<BoxCollider>();
		return PlayerLoop.MakePrefab(root);
	}

	/// <summary>A gap the runner must jump, unless its bridge is shown (its first collider off).</summary>
	public static GameObject Gap(string name, bool tobogganBridge)
	{
		GameObject root = Platform(name, Type.Gap, obstacle: true);
		PlatformPiece piece = root.GetComponent<PlatformPiece>();
		piece.BridgeGameObject = Blank.Object("Bridge", root.transform);
		piece.BridgeAnimation = piece.BridgeGameObject.AddComponent<Animation>();
		piece.HasTobboganBridge = tobogganBridge;
		return PlayerLoop.MakePrefab(root);
	}

	/// <summary>An obstacle a Hercules or a Hatchet breaks.</summary>
	public static GameObject Breakable(string name, Type type)
	{
		GameObject root = Platform(name, type, obstacle: true);
		PlatformPiece piece = root.GetComponent<PlatformPiece>();
		piece.UnbrokenObject = Blank.Object("Unbroken", root.transform);
		piece.BrokenObject = Blank.Object("Broken", root.transform);
		piece.ExplodingObject = Blank.Object("Exploding", root.transform);
		piece.ExplodingObject.AddComponent<Animation>();
		return PlayerLoop.MakePrefab(root);
	}

	public static GameObject Scenery(string name)
	{
		GameObject root = new GameObject(name);
		root.AddComponent<CachedItem>();
		return PlayerLoop.MakePrefab(root);
	}

	public static GameObject PowerUpPrefab(PowerUp.Type type)
	{
		GameObject root = new GameObject(type.ToString());
		root.AddComponent<PowerUp>().PowerUpType = type;
		return PlayerLoop.MakePrefab(root);
	}

	public static GameObject Coin()
	{
		GameObject root = new GameObject("Coin");
		Collectible coin = root.AddComponent<Collectible>();
		coin.HoverAnimation = root.AddComponent<Animation>();
		Blank.Object("CoinMesh", root.transform);
		return PlayerLoop.MakePrefab(root);
	}

	public static GameObject ScoreMarkerPrefab()
	{
		GameObject root = new GameObject("ScoreMarker");
		root.AddComponent<ScoreMarker>().ScoreText = Blank.Text("ScoreText", root.transform);
		return PlayerLoop.MakePrefab(root);
	}
}
