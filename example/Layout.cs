/*
 * Builds two scene roots. Layout holds objects whose components carry Android or Nook flags, a
 * header sprite, an aligned title and a two-mesh price tag. Ambient holds a fan turning in real
 * time, a stampede and three gator animations. StampedeObject is public and also builds the
 * stampede that Run hands to GameWorld. Mesh gives the price tag its sized meshes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Objects that carry the layout components and the ambient animation.
/// </summary>
public static class Layout
{
	public static void Build(Dictionary<string, Transform> panels)
	{
		Transform root = Blank.Object("Layout").transform;
		Blank.Object("NookHidden", root).AddComponent<DisableIf>().Nook = true;
		Blank.Object("AndroidHidden", root).AddComponent<DisableIf>().Android = true;
		// The object sits at local y 1 and its moveBy is (0, -1, 0), so the two together come to y
		// 0.
		MoveIf move = Blank.Object("AndroidMoved", root, 0f, 1f, 0f).AddComponent<MoveIf>();
		move.Android = true;
		move.Nook = true;
		move.moveBy = new Vector3(0f, -1f, 0f);
		SpriteText label = Blank.Text("PlatformLabel", root, "App Store");
		ModifyTextIf modify = label.gameObject.AddComponent<ModifyTextIf>();
		modify.spriteText = label;
		modify.Android = true;
		modify.newText = "Google Play";
		// A second ModifyTextIf on the same label and SpriteText, so the label holds one
		// replacement text per flagged platform while its own text stays "App Store".
		ModifyTextIf nook = label.gameObject.AddComponent<ModifyTextIf>();
		nook.spriteText = label;
		nook.Nook = true;
		nook.newText = "Nook Store";

		GameObject header = Blank.Object("HeaderBar", root);
		header.AddComponent<Sprite>().height = 1f;
		header.AddComponent<ClampSpriteHorizontal>();

		AlignObject align = Blank.Object("CenteredTitle", root).AddComponent<AlignObject>();
		align.leftValue = -2f;
		align.rightValue = 6f;

		AlignAndPositionMeshes meshes = Blank.Object("PriceTag", root).AddComponent<AlignAndPositionMeshes>();
		meshes.leftMeshGameObject = Mesh("CoinIcon", meshes.transform, 1f);
		// The mesh widths 1 and 3 plus the 0.5 gap add up to 4.5 units.
		meshes.rightMeshGameObject = Mesh("PriceDigits", meshes.transform, 3f);
		meshes.spaceBetweenMeshes = 0.5f;

		Transform ambient = Blank.Object("Ambient").transform;
		RotateTransform fan = Blank.Object("Fan", ambient).AddComponent<RotateTransform>();
		fan.axis = RotateTransform.RotationAxis.Y;
		fan.Speed = 90f;
		// The menus freeze time, so the ornament turns in real time.
		fan.useRealTime = true;
		StampedeObject("MenuStampede").transform.parent = ambient;
		SwampStampede gators = Blank.Object("SwampGators", ambient).AddComponent<SwampStampede>();
		gators.GatorAnimations = new Animation[3];
		for (int i = 0; i < 3; i++)
			gators.GatorAnimations[i] = Blank.With<Animation>("Gator" + i, gators.transform);
	}

	static GameObject Mesh(string name, Transform parent, float width)
	{
		GameObject go = Blank.Object(name, parent);
		// The mesh has no vertices; only its bounds carry a size, centred on the pivot and
		// measuring width by 1 by 0.
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, new Vector3(width, 1f, 0f)) };
		go.AddComponent<MeshRenderer>();
		return go;
	}

	/// <summary>Animals that run from x 50 to x -50 and wrap back.</summary>
	public static Stampede StampedeObject(string name)
	{
		GameObject go = Blank.Object(name);
		go.AddComponent<AudioSource>();
		Stampede stampede = go.AddComponent<Stampede>();
		// Start is at x 50 and End at x -50; the three animals sit between them at x 40, 10 and
		// -20 (40 - 30 i).
		stampede.StartTransform = Blank.Object("Start", go.transform, 50f, 0f, 0f).transform;
		stampede.EndTransform = Blank.Object("End", go.transform, -50f, 0f, 0f).transform;
		stampede.AnimalTransforms = new Transform[3];
		for (int i = 0; i < 3; i++)
			stampede.AnimalTransforms[i] = Blank.Object("Animal" + i, go.transform, 40f - 30f * i, 0f, 0f).transform;
		stampede.SndSfxStampede = new AudioClip { name = "Stampede" };
		return stampede;
	}
}
