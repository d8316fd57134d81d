using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scenes, built from blank placeholders and wired the way the game's scripts expect:
/// "GameplayScene" (menus, the run, the Facebook web objects, layout and ambient objects) and
/// "BackgroundLoadingScene" (the BackgroundLoader).
/// </summary>
public static class Scenes
{
	public static readonly string[] PanelNames =
	{
		"MainMenuPanel", "LevelSelectPanel", "GameplayPanel", "PausePanel", "QuitPanel", "GameOverPanel",
		"ObjectivesPanel", "ObjectivesEarnedPanel", "StorePanel", "MoreCoinsPanel", "OptionsPanel", "StatsPanel"
	};

	public static void Register()
	{
		PlayerLoop.RegisterScene("GameplayScene", BuildGameplayScene);
		PlayerLoop.RegisterScene("BackgroundLoadingScene", BuildBackgroundLoadingScene);
	}

	/// <summary>The first scene: the loader object with Test.</summary>
	public static void BuildLoaderScene()
	{
		Blank.With<Test>("Loader");
	}

	static void BuildBackgroundLoadingScene()
	{
		BackgroundLoader loader = Blank.With<BackgroundLoader>("BackgroundLoader");
		loader.JungleWaterfallPrefab = Prefabs.Platform("JungleWaterfall", PlatformPiece.PlatformType.Slide, obstacle: true);
		loader.PatagoniaPillarPrefab = Prefabs.Platform("PatagoniaPillar", PlatformPiece.PlatformType.Divider, obstacle: true);
		loader.ForestLoadingGapPrefab = Prefabs.Platform("ForestLoadingGap", PlatformPiece.PlatformType.StraightNoCoins, tag: "Loading");
	}

	static void BuildGameplayScene()
	{
		// Audio: the listener with the game music and the menu source, and the music player.
		GameObject listener = Blank.Object("AudioListener");
		listener.tag = "AudioListener";
		listener.AddComponent<AudioListener>();
		MusicManager music = listener.AddComponent<MusicManager>();
		listener.AddComponent<AudioSource>().clip = new AudioClip { name = "MenuLoop" };
		GameObject musicPlayer = Blank.Object("Music Player");
		foreach (string set in new[] { "Set1", "Set2" })
		{
			AudioSource source = musicPlayer.AddComponent<AudioSource>();
			source.clip = new AudioClip { name = set };
			source.playOnAwake = false;
		}
		int musicSources = 2 + musicPlayer.GetComponents<AudioSource>().Length;

		// Cameras: the run's main camera under its origin, and the GUI camera.
		Transform cameraOrigin = Blank.Object("CameraOrigin").transform;
		GameObject mainCamera = Blank.Object("Main Camera", cameraOrigin, 0f, 3f, -6f);
		mainCamera.tag = "MainCamera";
		mainCamera.transform.localRotation = Quaternion.Euler(20f, 0f, 0f);
		mainCamera.AddComponent<Camera>().orthographic = false;
		Camera guiCamera = Blank.With<Camera>("GUICamera");
		guiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);

		GameObject ui = Blank.Object("UI");
		InGameNotification notification = Blank.Fill(Blank.With<InGameNotification>("InGameNotification", ui.transform));
		notification.tag = "InGameNotification";
		notification.transform.localPosition = new Vector3(1000f, 1000f, 1000f);
		foreach (string button in new[] { "DismissButton", "TweetButton", "NoThanksButton" })
			Blank.Button(button, button == "DismissButton" ? notification.normalButtonSet : notification.twitterButtonSet);

		UIPanelManager manager = Blank.With<UIPanelManager>("UIPanelManager", ui.transform);
		Dictionary<string, Transform> panels = new Dictionary<string, Transform>();
		foreach (string name in PanelNames)
			panels[name] = Blank.Object(name, manager.transform).transform;

		MenuPanels.Build(panels, music, guiCamera, musicSources);
		Run.Build(panels, music, guiCamera, cameraOrigin, mainCamera.transform);
		Store.Build(panels);
		WebBuild.Build(guiCamera);
		Layout.Build(panels);
	}
}
