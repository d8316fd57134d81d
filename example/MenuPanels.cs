/*
 * Adds each menu panel's script to its panel transform, looked up by name in the panels
 * dictionary, where a missing name throws KeyNotFoundException. Each panel's fields get blank
 * objects, lists, a hill path and shared references. Explicit assignments come first and
 * Blank.Fill last, so Fill only fills what is still null or empty, though an array named in Fill's
 * lengths is replaced anyway. The pause and quit panels share the music manager's AudioSource, and
 * the stats panel shares the game over hill. List and ObjectiveItemPrefab build the scroll lists
 * and the objective item prefab.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu panels under the UIPanelManager: main menu, level select, pause, quit, game over,
/// objectives, options and stats.
/// </summary>
public static class MenuPanels
{
	public static void Build(Dictionary<string, Transform> panels, MusicManager music, Camera guiCamera, int musicSources)
	{
		AudioSource menuSource = music.GetComponent<AudioSource>();

		Transform main = panels["MainMenuPanel"];
		MainMenuPanel mainMenu = main.gameObject.AddComponent<MainMenuPanel>();
		mainMenu.LogoGameObject = Blank.Object("Logo", main, 0f, 3f, 0f);
		mainMenu.BearGameObject = Blank.Object("Bear", main, -1.5f, -2f, 0f);
		mainMenu.ZennoroGameObject = Blank.Object("Zennoro", main, 1.5f, -2f, 0f);
		mainMenu.TopBG = Blank.Object("TopBG", main, 0f, 4f, 0f);
		mainMenu.BottomBG = Blank.Object("BottomBG", main, 0f, -4f, 0f);
		// The logo shrinks on tall screens (640x1136 is 0.5625).
		AspectRatioScaler logoScaler = mainMenu.LogoGameObject.AddComponent<AspectRatioScaler>();
		logoScaler.forRatioBetween = new Vector2(0.55f, 0.6f);
		logoScaler.scaleBy = new Vector3(0.9f, 0.9f, 0.9f);
		logoScaler.moveBy = new Vector3(0f, 0.25f, 0f);
		// MusicSources gets exactly musicSources entries; with 0 it becomes an empty array rather
		// than one blank entry.
		Blank.Fill(mainMenu, "MusicSources", musicSources);
		// These buttons are children only and are set in no field; the host finds them by name to
		// tap them.
		foreach (string button in new[] { "PlayButton", "StoreButton", "OptionsButton", "StatsButton", "AchievementsButton" })
			Blank.Button(button, main);

		Transform levelSelect = panels["LevelSelectPanel"];
		LevelSelectPanel level = levelSelect.gameObject.AddComponent<LevelSelectPanel>();
		level.ScrollList = List("LevelPages", levelSelect, "Page0", "Page1");
		level.IconMarkers = new[] { Blank.Object("LeftGearMarker", levelSelect, -1f, -3f, 0f).transform, Blank.Object("RightGearMarker", levelSelect, 1f, -3f, 0f).transform };
		level.GearIcons = new GameObject[12];
		for (int i = 0; i < 12; i++)
			level.GearIcons[i] = Blank.Object("GearIcon-" + (StoreItem.Gear)(i + 1), levelSelect);
		Blank.Fill(level, "QuestionIcons", 2);

		Transform pause = panels["PausePanel"];
		PausePanel pausePanel = pause.gameObject.AddComponent<PausePanel>();
		// The objective item gets four Icons before the panel's own Fill runs, and that Fill then
		// leaves NextObjective alone because it is already set.
		pausePanel.NextObjective = Blank.Fill(Blank.With<ObjectiveItem>("NextObjective", pause), "Icons", 4);
		pausePanel.MenuSource = menuSource;
		Blank.Fill(pausePanel);

		Transform quit = panels["QuitPanel"];
		quit.gameObject.AddComponent<QuitPanel>().MenuSource = menuSource;

		Transform gameOver = panels["GameOverPanel"];
		gameOver.gameObject.AddComponent<AudioSource>();
		GameOverPanel over = gameOver.gameObject.AddComponent<GameOverPanel>();
		over.GreenHillGameObject = Blank.Object("GreenHill", gameOver, 0f, -1f, 0f);
		// A child of the hill, so it moves with the hill.
		over.ZennoroGameObject = Blank.Object("ZennoroGameObject", over.GreenHillGameObject.transform);
		// On tall screens the hill moves up, after the panel's first enable has cached its path.
		AspectRatioScaler hillScaler = over.GreenHillGameObject.AddComponent<AspectRatioScaler>();
		hillScaler.forRatioBetween = new Vector2(0.55f, 0.6f);
		// Unit scale, so on tall screens the hill only rises by 0.5.
		hillScaler.scaleBy = Vector3.one;
		hillScaler.moveBy = new Vector3(0f, 0.5f, 0f);
		over.HillPath = HillPath("GameOverHillPath");
		over.mainMenuPanel = mainMenu;
		over.MusicMgr = music;
		Blank.Fill(over, "VoRecapGood", 2, "VoRecapBad", 2);

		Transform objectives = panels["ObjectivesPanel"];
		ObjectivesPanel objectivesPanel = objectives.gameObject.AddComponent<ObjectivesPanel>();
		objectivesPanel.ScrollList = List("ObjectivesList", objectives);
		// Each call builds a new prefab, so the objectives and earned panels hold separate items.
		objectivesPanel.ItemPrefab = ObjectiveItemPrefab();
		Blank.Fill(objectivesPanel);

		Transform earned = panels["ObjectivesEarnedPanel"];
		ObjectivesEarnedPanel earnedPanel = earned.gameObject.AddComponent<ObjectivesEarnedPanel>();
		earnedPanel.ScrollList = List("EarnedList", earned);
		earnedPanel.ItemPrefab = ObjectiveItemPrefab();
		earnedPanel.Slidebar = Blank.With<Scrollbar>("Slidebar", Blank.Object("SlidebarHolder", earned, 3f, 0f, 0f).transform);
		// The slidebar points at the same list object as the panel.
		earnedPanel.Slidebar.ScrollList = earnedPanel.ScrollList;

		Transform options = panels["OptionsPanel"];
		OptionsPanel optionsPanel = options.gameObject.AddComponent<OptionsPanel>();
		optionsPanel.GUICamera = guiCamera;
		optionsPanel.MusicMgr = music;
		optionsPanel.optionsList = List("OptionsList", options, "MusicOption", "SoundOption", "SensitivityOption", "TutorialOption", "FriendMarkersOption", "ZenModeOption", "GameCenterOption", "RateOption");
		// Game Center and the App Store rating are not on Android.
		foreach (GameObject item in optionsPanel.optionsList.sceneItems)
			if (item.name == "GameCenterOption" || item.name == "RateOption")
				item.AddComponent<DisableIf>().Android = true;
		// Fill keeps optionsList, which is already set, and only sizes MusicSources.
		Blank.Fill(optionsPanel, "MusicSources", musicSources);

		Transform stats = panels["StatsPanel"];
		StatsPanel statsPanel = stats.gameObject.AddComponent<StatsPanel>();
		// The stats panel reuses the game over hill object itself, not a copy.
		statsPanel.GreenHillGameObject = over.GreenHillGameObject;
		statsPanel.TopBGGameObject = Blank.Object("StatsTopBG", stats);
		Blank.Object("Cloud0", statsPanel.TopBGGameObject.transform);
		Blank.Object("Cloud1", statsPanel.TopBGGameObject.transform);
		Blank.Fill(statsPanel);
	}

	/// <summary>A scroll list whose scene items are blank list items with these names.</summary>
	public static UIScrollList List(string name, Transform parent, params string[] items)
	{
		UIScrollList list = Blank.With<UIScrollList>(name, parent);
		// With no names the list gets an empty scene item array; each item gets a
		// UIListItemContainer.
		list.sceneItems = new GameObject[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			list.sceneItems[i] = Blank.Object(items[i], list.transform);
			list.sceneItems[i].AddComponent<UIListItemContainer>();
		}
		return list;
	}

	static iTweenPath HillPath(string name)
	{
		iTweenPath path = Blank.With<iTweenPath>(name);
		path.pathName = name;
		// Four nodes rise from left to right, from (-3, -2) to (3, 1.5). The object has no parent,
		// and its pathName equals its name.
		path.nodes = new List<Vector3> { new Vector3(-3f, -2f, 0f), new Vector3(-1f, -1f, 0f), new Vector3(1f, 0f, 0f), new Vector3(3f, 1.5f, 0f) };
		return path;
	}

	static GameObject ObjectiveItemPrefab()
	{
		// Icons gets four entries before the item becomes a prefab.
		ObjectiveItem item = Blank.Fill(Blank.With<ObjectiveItem>("ObjectiveItem"), "Icons", 4);
		item.gameObject.AddComponent<UIListItemContainer>();
		return PlayerLoop.MakePrefab(item.gameObject);
	}
}
