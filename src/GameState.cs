using UnityEngine;
using System.Collections.Generic;
using PreviewLabs;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class GameState
{
	public enum GameNotification
	{
		UpdateNote,
		SherpaNote,
		GearNote,
		CharacterNote,
		SupplyDropNote,
		FacebookNote,
		TwitterNote
	}
	
	public struct ObjectiveRange
	{
		public int RangeStart;
		public int RangeEnd;
		
		public ObjectiveRange(int _rangeStart, int _rangeEnd)
		{
			RangeStart = _rangeStart;
			RangeEnd = _rangeEnd;
		}
	}
	
	// delegate and event to notify anyone /
	// interested in when the game has changed /
	// to a new state.
	public delegate void GameStateEventHandler();
	public static event GameStateEventHandler StartNewGame;
	public static event GameStateEventHandler GameOver;
	
	public enum SaveKey
	{
		Coins,
		Multiplier,
		
		ObjectivesCompleted,
		
		HighestScore,
		LongestRun,
		MostCoins,
		
		TotalGames,
		TotalDistance,
		TotalCoins,
		TotalJumps,
		TotalSlides,
		
		CurrentCharacter,
		
		MegaCoinLevel,
		CoinMagnetLevel,
		BoostLevel,
		CoinValueLevel,
		
		ResurrectCount,
		HeadStartCount,
		SuperHeadStartCount,
		
		Character0,
		Character1,
		Character2,
		Character3,
		Character4,
		Character5,
		Character6,
		
		Wallpaper0,
		Wallpaper1,
		Wallpaper2,
		
		SingleScore0,
		SingleScore1,
		SingleScore2,
		SingleScore3,
		SingleScore4,
		SingleScore5,
		SingleScore6,
		
		NoPowerUp0,
		NoPowerUp1,
		
		TotalScore0,
		TotalScore1,
		
		TotalCoins0,
		TotalCoins1,
		TotalCoins2,
		TotalCoins3,
		
		Upgrade0,
		Upgrade1,
		
		Jump,
		Slide,
		
		AllEnvironments,
		Resurrect,
		
		HeadStart,
		SuperHeadStart,
		
		CurrentLevel,
		DistanceInCurrentLevel,
		
		MusicVolume,
		SoundVolume,
		
		IsTutorialActive,
		AreFriendMarkersActive,
		IsLikedOnFacebook,
		
		TotalScore,
		
		ObjectiveNone,
		
		Version,
		
		LaunchCount,
		TargetLaunchCountForRate,
		
		Wallpaper3,
		
		ZenModeActive,
		
		CurrentGear0,
		CurrentGear1,
		GearCoinCounter,
		GearConstructionHat,
		GearHikingBoots,
		GearToboggan,
		GearFlare,
		GearGPS,
		GearMiningCart,
		GearKayak,
		GearTreasureMap,
		GearMarathonNumber,
		GearRocketShoes,
		GearSquirrelSuit,
		
		SpiritOfAdventureCount,
		HerculesCount,
		HatchetCount,
		SuperChopperCount,
		
		FlagDefault,
		FlagAustralia,
		FlagCanada,
		FlagChina,
		FlagDenmark,
		FlagFrance,
		FlagGermany,
		FlagGreece,
		FlagIreland,
		FlagItaly,
		FlagMexico,
		FlagNewZealand,
		FlagRussia,
		FlagSpain,
		FlagSwitzerland,
		FlagUK,
		FlagUSA,
		
		CurrentFlag,
				
		Character7,
		Character8,
		Character9,
		Character10,
		Character11,
		Character12,
		
		Sensitivity,
		
		LikedF84GamesOnFacebook,
		
		GrubCount,
		
		SupplyDropsBought,
		
		TotalGrubs,
		
		StoreEntrances,
		CharacterChanges,
		AppStarts,
		DaysSinceLastFacebookNotification,
		
		TotalGearBought,
		
		GrubNotificationDisplayed,
		
		TotalPlayTime,
		
		TotalNumberOfRuns,
		TotalIAPs,
		TotalSherpasUsed,
		SoAsBought,
		HerculesUsed,
		TotalDoubleJumps,
		AlligatorPitsJumped,
		
		Consumables1,
		Consumables2,
		
		SuperResurrect,
		
		DoubleJump1,
		DoubleJump2,
		
		AlligatorJump1,
		AlligatorJump2,
		
		GearBought1,
		GearBought2,
		
		LastTimeExited
	}
	
    public const string CurrentVersion = "1.2.0";
	
	public static bool NOOK = false;
	public static bool FACEBOOK = false;
	
	public const string RC4Pass = "RC4_PASSWORD_PLACEHOLDER";

	private static GameState instance;
	
	private static string[] objectiveTitles = new string[MaxObjectiveCount];
	private static string[] objectiveDescriptions = new string[MaxObjectiveCount];
	private static int[] objectiveIconIndices = new int[MaxObjectiveCount];

	// Note sure if I like this here.
	// Maybe better returning gameplay variables only?
#region non-persistent data
	private long currentScore = 0;
	private long currentDistance = 0;
	private int currentCoins = 0;
#endregion
	
#region persistent data
			
#region NEW!!! objectives
	public const int FirstObjectiveIndex = (int)SaveKey.SingleScore0;
	public const int LastObjectiveIndex = (int)SaveKey.SuperHeadStart;
	public const int MaxObjectiveCount = LastObjectiveIndex - FirstObjectiveIndex + 1 + (int)SaveKey.GearBought2 - (int)SaveKey.Consumables1 + 1;
	private bool[] objectivesEarned = new bool[MaxObjectiveCount];
#endregion
	private List<SaveKey> objectivesLastEarned = new List<SaveKey>();
	public long CoinsEarned = 0;
	public long CoinsSpent = 0;
	public int GrubsEarned = 0;
	public int GrubsSpent = 0;
	private int currentLevel = 0;
	public const int MaxLevel = 75;
	private int multiplier = -1;
	
	private int megaCoinLevel = -1;
	private int coinMagnetLevel = -1;
	private int boostLevel = -1;
	private int coinValueLevel = -1;
	
	private long longestRun = -1;
	
	private bool isTutorialActive = true;
	private bool areFriendMarkersActive = true;
	private bool zenModeActive = false;
	
	private int currentCharacter = -1;
	private StoreItem.Gear[] currentGear = new StoreItem.Gear[2];

#endregion persistent data
	
	// singelton pattern
	private GameState ()
	{
        Application.targetFrameRate = 60;
		
		SetBool(SaveKey.Character0, true);
		SetBool(SaveKey.FlagDefault, true);
		
		isTutorialActive = GetBool(SaveKey.IsTutorialActive, true);
		areFriendMarkersActive = GetBool(SaveKey.AreFriendMarkersActive, true);
		zenModeActive = GetBool(SaveKey.ZenModeActive, false);
		
		currentGear[0] = (StoreItem.Gear)GetInt(SaveKey.CurrentGear0);
		currentGear[1] = (StoreItem.Gear)GetInt(SaveKey.CurrentGear1);
		
		if(Version != CurrentVersion)
		{
			Version = CurrentVersion;
		}
		
		if (Application.platform == RuntimePlatform.Android) {
			NOOK = isNook();
		}
		
		if (NOOK && Coins == 0 && TotalCoins == 0 && Application.platform == RuntimePlatform.Android) {
			Coins = TotalCoins += 50000;
		}
		
		GetInGameNotification();
		
		InitializeObjectives();
		
		AppStarts++;
		
		if(AppStarts % 15 == 0)
		{
			// check if we still need to forcibly notify the user
			if(IsLikedOnFacebook == false || LikedF84GamesOnFacebook == false)
			{
				DisplayInGameNotification(GameNotification.FacebookNote);
			}
		}
	}
		
	//
	// Public properties
	//
	
	// this is an event handler for when the running game 
	// raises the GameOver event. We have to setup our event
	// handler for when the GameOver event gets fired and call
	// the GameOver() method. This then fires all the associated events /
	// that are subscribed to this event.
	
	public static GameState Instance
	{
		get 
		{
			if (instance == null)
			{
				instance = new GameState();
			}
			return instance;
		}
	}
	
	public static void FireEventStartNewGame()
	{
		Debug.Log("FireEventStartNewGame");
		
		// we're starting a new game so reset these
		Instance.CurrentScore = 0;
		Instance.CurrentDistance = 0;
		Instance.CurrentCoins = 0;
		
		Instance.ObjectivesLastEarned.Clear();
		
		// Fire the StartNewGame event
		if (StartNewGame != null)
			StartNewGame();
		System.GC.Collect();
	}
	
	public static void FireEventGameOver()
	{
		if (GameState.GameOver != null)
				GameOver();
		
		// Turn off camera
		Camera.mainCamera.gameObject.SetActiveRecursively(false);
		
		// Fire the GameOver Sequence
		if(Instance.ObjectivesLastEarned.Count > 0)
		{
			UIPanelManager.instance.BringIn("ObjectivesEarnedPanel");
		}
		else
		{
			UIPanelManager.instance.DismissImmediate();
			UIPanelManager.instance.BringIn("GameOverPanel");
		}
		
		Debug.Log("FireEventGameOver.WriteSaveDataToMemCard");
        Instance.WriteSaveDataToMemCard();
	}
	
	public long Coins
	{
		get { return GetLong(SaveKey.Coins); }
		set 
		{
			long delta = value - GetLong(SaveKey.Coins);
			
			if(delta >= 0)
			{
				CoinsEarned += delta;
			}
			else
			{
				CoinsSpent += -delta;
			}
			
			SetLong(SaveKey.Coins, value); 
		}
	}
	
	public int ObjectivesCompleted
	{
		get { return GetInt(SaveKey.ObjectivesCompleted); }
		set { SetInt(SaveKey.ObjectivesCompleted, value); }
	}
	
	public long HighestScore
	{
		get { return GetLong(SaveKey.HighestScore); }
		set { SetLong(SaveKey.HighestScore, value); }
	}
	
	public long LongestRun
	{
		get 
		{
			if(longestRun == -1)
			{
				longestRun = GetLong(SaveKey.LongestRun);
			}
			
			return longestRun; 
		}
		set 
		{ 
			longestRun = value;
			SetLong(SaveKey.LongestRun, value);
		}
	}
	
	public long MostCoins
	{
		get { return GetLong(SaveKey.MostCoins); }
		set { SetLong(SaveKey.MostCoins, value); }
	}
	
	public int TotalGames
	{
		get { return GetInt(SaveKey.TotalGames); }
		set { SetInt(SaveKey.TotalGames, value); }
	}
	
	public long TotalDistance
	{
		get { return GetLong(SaveKey.TotalDistance); }
		set { SetLong(SaveKey.TotalDistance, value); }
	}
	
	public long TotalCoins
	{
		get { return GetLong(SaveKey.TotalCoins); }
		set { SetLong(SaveKey.TotalCoins, value); }
	}
	
	public int TotalJumps
	{
		get { return GetInt(SaveKey.TotalJumps); }
		set { SetInt(SaveKey.TotalJumps, value); }
	}
	
	public int CurrentCharacter
	{
		get 
		{
			if(currentCharacter == -1)
			{
				currentCharacter = GetInt(SaveKey.CurrentCharacter);
			}
			
			return currentCharacter; 
		}
		set 
		{
			currentCharacter = value;
			SetInt(SaveKey.CurrentCharacter, value); 
			
			CharacterChanges++;
			
			if(CharacterChanges == 3)
			{
				DisplayInGameNotification(GameNotification.CharacterNote);
			}
		}
	}
	
	public static int GetCharacterIndex(SaveKey saveKey)
	{
		return ((int)saveKey <= (int)SaveKey.Character6) ? ((int)saveKey - (int)SaveKey.Character0) : 
		7 + ((int)saveKey - (int)SaveKey.Character7);
	}
	
	public int TotalSlides
	{
		get { return GetInt(SaveKey.TotalSlides); }
		set { SetInt(SaveKey.TotalSlides, value); }
	}
	
	public long TotalScore
	{
		get { return GetLong(SaveKey.TotalScore); }
		set { SetLong(SaveKey.TotalScore, value); }
	}
	
	public long CurrentScore
	{
		get { return currentScore; }
		set { currentScore = value; }
	}
	public long CurrentDistance
	{
		get { return currentDistance; }
		set { currentDistance = value; }
	}
	
	public int CurrentCoins
	{
		get { return currentCoins; }
		set { currentCoins = value; }
	}
	
	public int MegaCoinLevel
	{
		get 
		{
			if(megaCoinLevel == -1)
			{
				megaCoinLevel = GetInt(SaveKey.MegaCoinLevel);
			}
			return megaCoinLevel; 
		}
		set 
		{
			megaCoinLevel = value;
			SetInt(SaveKey.MegaCoinLevel, value); 
		}
	}
	
	public int CoinMagnetLevel
	{
		get 
		{
			if(coinMagnetLevel == -1)
			{
				coinMagnetLevel = GetInt(SaveKey.CoinMagnetLevel);
			}
			return coinMagnetLevel; 
		}
		set 
		{ 
			coinMagnetLevel = value;
			SetInt(SaveKey.CoinMagnetLevel, value); 
		}
	}
	
	public int BoostLevel
	{
		get
		{
			if(boostLevel == -1)
			{
				boostLevel = GetInt(SaveKey.BoostLevel);
			}
			return boostLevel; 
		}
		set 
		{
			boostLevel = value; 
			SetInt(SaveKey.BoostLevel, value); 
		}
	}
	
	public int CoinValueLevel
	{
		get 
		{ 
			if(coinValueLevel == -1)
			{
				coinValueLevel = GetInt(SaveKey.CoinValueLevel);
			}
			return coinValueLevel; 
		}
		set 
		{
			coinValueLevel = value; 
			SetInt(SaveKey.CoinValueLevel, value); 
		}
	}
	
	public int CurrentLevel
	{
		get 
		{
			if(currentLevel == 0)
			{
				currentLevel = GetInt(SaveKey.CurrentLevel);
				
				if(currentLevel == 0)
					currentLevel = 1;
			}
			
			return currentLevel; 
		}
		set
		{
			currentLevel = value;
			SetInt(SaveKey.CurrentLevel, value);
		}
	}
	
	public int ResurrectCount
	{
		get { return GetInt(SaveKey.ResurrectCount); }
		set { SetInt(SaveKey.ResurrectCount, value); }
	}
	
	public int SuperChopperCount
	{
		get { return GetInt(SaveKey.SuperChopperCount); }
		set { SetInt(SaveKey.SuperChopperCount, value); }
	}
	
	public int HeadStartCount
	{
		get { return GetInt(SaveKey.HeadStartCount); }
		set { SetInt(SaveKey.HeadStartCount, value); }
	}
	
	public int SuperHeadStartCount
	{
		get { return GetInt(SaveKey.SuperHeadStartCount); }
		set { SetInt(SaveKey.SuperHeadStartCount, value); }
	}
	
	public long DistanceInCurrentLevel
	{
		get { return GetLong(SaveKey.DistanceInCurrentLevel); }
		set { SetLong(SaveKey.DistanceInCurrentLevel, value); }
	}
	
	public float MusicVolume
	{
		get { return GetFloat(SaveKey.MusicVolume, 1); }
		set { SetFloat(SaveKey.MusicVolume, value); }
	}
	
	public float SoundVolume
	{
		get { return GetFloat(SaveKey.SoundVolume, 1); }
		set { SetFloat(SaveKey.SoundVolume, value); }
	}
	
	public float Sensitivity
	{
		get { return GetFloat(SaveKey.Sensitivity, 0.5f); }
		set { SetFloat(SaveKey.Sensitivity, value); }
	}

#region New Consumable Counters
	// HATCHET
	public int HatchetCount
	{
		get { return GetInt(SaveKey.HatchetCount); }
		set { SetInt(SaveKey.HatchetCount, value); }
	}
	// ARM OF HERCULES
	public int HerculesCount
	{
		get { return GetInt(SaveKey.HerculesCount); }
		set { SetInt(SaveKey.HerculesCount, value); }
	}
	
	// Spirit d' Adventure
	public int SpiritOfAdventureCount
	{
		get { return GetInt(SaveKey.SpiritOfAdventureCount); }
		set { SetInt(SaveKey.SpiritOfAdventureCount, value); }
	}
#endregion
	
	public bool IsTutorialActive
	{
		get { return isTutorialActive; }
		set
		{
			isTutorialActive = value;
			SetBool(SaveKey.IsTutorialActive, value);
		}
	}
	
	public bool AreFriendMarkersActive
	{
		get { return areFriendMarkersActive; }
		set
		{
			areFriendMarkersActive = value;
			SetBool(SaveKey.AreFriendMarkersActive, value);
		}
	}
	
	public bool ZenModeActive
	{
		get { return zenModeActive; }
		set
		{
			zenModeActive = value;
			SetBool(SaveKey.ZenModeActive, value);
		}
	}
	
	public bool IsLikedOnFacebook
	{
		get { return GetBool(SaveKey.IsLikedOnFacebook, false); }
		set { SetBool(SaveKey.IsLikedOnFacebook, value); }
	}
	
	public bool LikedF84GamesOnFacebook
	{
		get { return GetBool(SaveKey.LikedF84GamesOnFacebook, false); }
		set { SetBool(SaveKey.LikedF84GamesOnFacebook, value); }
	}
	
	public string Version
	{
		get { return GetString(SaveKey.Version); }
		set { SetString(SaveKey.Version, value); }
	}
	
	public int LaunchCount
	{
		get { return GetInt(SaveKey.LaunchCount); }
		set { SetInt(SaveKey.LaunchCount, value); }
	}
	
	public int TargetLaunchCountForRate
	{
		get { return GetInt(SaveKey.TargetLaunchCountForRate, 3); }
		set { SetInt(SaveKey.TargetLaunchCountForRate, value); }
	}

	public SaveKey CurrentFlag
	{
		get { return (SaveKey)GetInt(SaveKey.CurrentFlag, (int)SaveKey.FlagDefault); }
		set { SetInt(SaveKey.CurrentFlag, (int)value); }
	}
	
	public int GrubCount
	{
		get { return GetInt(SaveKey.GrubCount); }
		set 
		{ 
			int delta = value - GrubCount;
			if(delta > 0)
			{
				TotalGrubs += delta;
				GrubsEarned += delta;
			}
			else
			{
				GrubsSpent += -delta;
			}
			
			SetInt(SaveKey.GrubCount, value); 
			
		}
	}
	
	public int SupplyDropsBought
	{
		get { return GetInt (SaveKey.SupplyDropsBought); }
		set { SetInt (SaveKey.SupplyDropsBought, value); }
	}
	
	// Lifetime total grubs, used for sherpas
	public int TotalGrubs
	{
		get { return GetInt (SaveKey.TotalGrubs); }
		set { Debug.Log ("total grubs: " + value);SetInt (SaveKey.TotalGrubs, value); }
	}
	
	
	public int StoreEntrances
	{
		get { return GetInt(SaveKey.StoreEntrances); }
		set { SetInt(SaveKey.StoreEntrances, value); }
	}
	
	public int CharacterChanges
	{
		get { return GetInt(SaveKey.CharacterChanges); }
		set { SetInt(SaveKey.CharacterChanges, value); }
	}
	
	public int AppStarts
	{
		get { return GetInt(SaveKey.AppStarts); }
		set { SetInt(SaveKey.AppStarts, value); }
	}
	
	public int DaysSinceLastFacebookNotification
	{
		get { return GetInt(SaveKey.DaysSinceLastFacebookNotification); }
		set { SetInt(SaveKey.DaysSinceLastFacebookNotification, value); }
	}
	
	public int TotalGearBought
	{
		get { return GetInt(SaveKey.TotalGearBought); }
		set { SetInt(SaveKey.TotalGearBought, value); }
	}
	
	public bool GrubNotificationDisplayed
	{
		get { return GetBool(SaveKey.GrubNotificationDisplayed); }
		set { SetBool(SaveKey.GrubNotificationDisplayed, value); }
	}
	
	public float TotalPlayTime
	{
		get { return GetFloat(SaveKey.TotalPlayTime); }
		set { SetFloat(SaveKey.TotalPlayTime, value); }
	}
	
	public int TotalNumberOfRuns
	{
		get { return GetInt(SaveKey.TotalNumberOfRuns); }
		set { SetInt(SaveKey.TotalNumberOfRuns, value); }
	}
	
	public int TotalIAPs
	{
		get { return GetInt (SaveKey.TotalIAPs); }
		set { SetInt(SaveKey.TotalIAPs, value); }
	}
	
	public int TotalSherpasUsed
	{
		get { return GetInt(SaveKey.TotalSherpasUsed); }
		set { SetInt(SaveKey.TotalSherpasUsed, value); }
	}
	
	public int DoubleJumpCount
	{
		get { return GetInt(SaveKey.TotalDoubleJumps); }
		set { SetInt(SaveKey.TotalDoubleJumps, value); }
	}
	
	public int TotalSoAsBought
	{
		get { return GetInt(SaveKey.SoAsBought); }
		set { SetInt(SaveKey.SoAsBought, value); }
	}
	
	public int TotalHerculesUsed
	{
		get { return GetInt(SaveKey.HerculesUsed); }
		set { SetInt(SaveKey.HerculesUsed, value); }
	}
	
	public int TotalGatorsJumped
	{
		get { return GetInt(SaveKey.AlligatorPitsJumped); }
		set { SetInt(SaveKey.AlligatorPitsJumped, value); }
	}
	
	public List<SaveKey> ObjectivesLastEarned
	{
		get { return objectivesLastEarned; }
	}
	
	public bool GetIsObjectiveEarned(SaveKey saveKey)
    {
		return objectivesEarned[(int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey)];
    }
	
    public void SetIsObjectiveEarned(SaveKey saveKey, bool earned)
    {
		if(earned && GetIsObjectiveEarned(saveKey) == false)
		{
			Debug.Log("Objective Earned: " + saveKey);
			objectivesLastEarned.Add(saveKey);
		}
		
        objectivesEarned[(int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey)] = earned;
        SetBool(saveKey, earned);
    }
	
	public int GetObjectiveOffset(SaveKey saveKey)
	{
		int objectiveOffset = 0;
		
		if((int)saveKey >= (int)SaveKey.Consumables1)
		{
			objectiveOffset = GameState.MaxLevel;
		}
		
		return objectiveOffset;
	}
	
	public string GetObjectiveTitle(SaveKey saveKey)
	{
		return objectiveTitles[(int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey)];
	}
	
	public string GetObjectiveDescription(SaveKey saveKey)
	{
		return objectiveDescriptions[(int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey)];
	}
	
	public int GetObjectiveIconIndex(SaveKey saveKey)
	{
		return objectiveIconIndices[(int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey)];
	}
	
	public SaveKey GetNextObjective()
	{
		for(int i = 0; i < MaxObjectiveCount; i++)
		{
			int keyIndex = FirstObjectiveIndex + i;
			if(keyIndex > LastObjectiveIndex)
				keyIndex += MaxLevel;
			
			SaveKey saveKey = (SaveKey)keyIndex;
			
			if(GetIsObjectiveEarned(saveKey) == false)
			{
				return saveKey;
			}
		}
		
		return SaveKey.ObjectiveNone;
	}
	
	public StoreItem.Gear GetGearAtIndex(int index)
	{
		return currentGear[index];
	}
	
	public void SetGearAtIndex(int index, StoreItem.Gear gearType)
	{
		currentGear[index] = gearType;
		
		SaveKey saveKey = (SaveKey)((int)SaveKey.CurrentGear0 + index);
		
		SetInt(saveKey, (int)gearType);
	}
	
	public bool IsGearEquipped(StoreItem.Gear gearType)
	{
		if(currentGear[0] == gearType || currentGear[1] == gearType)
			return true;
		
		return false;
	}
	
	public void CheckForNotification()
	{
		string lastTime = GetString(SaveKey.LastTimeExited);
		
		if(lastTime != null && lastTime != String.Empty)
	    {
			DateTime lastDate = DateTime.Parse(lastTime);
	        TimeSpan difference = DateTime.Now - lastDate;
	        double[] notifications = new double[] {12, 48, 96, 144, 216, 288};
			
			for(int i = 0; i < notifications.Length; i++)
				notifications[i] = notifications[i] * 0.996; // account for time rolling back
			
			double hoursAway = difference.TotalHours;
			
			// Grant a number of prizes depending on how long they were away.
			// The longer they were away, the better the rewards
			if (hoursAway > notifications[1]) { // 48 hours p/1
				Instance.Coins += 500;
			}
			
			if (hoursAway > notifications[2]) { // 96 hours
				Instance.Coins += 1000;
			}
			
			if (hoursAway > notifications[3]) { // 144 hours
				Instance.HatchetCount++;
			}
			
			if (hoursAway > notifications[4]) { // 216 hours
				Instance.ResurrectCount++;
			}
						
			if (hoursAway > notifications[5]) { // 288 hours
				Instance.GrubCount += 1;
			}
			
			SetString(SaveKey.LastTimeExited, string.Empty);
		}
		
		WriteSaveDataToMemCard();
	}
	
	//
	// Data access layer
	//
	// NOTE: Uncomfortable abstracting this out /
	// to the DAL because the classes calling /
	// these methods will have to cast to specific /
	// types anyway. Out of pragmatism, leaving these /
	// methods here.
	//
	 
	public float GetFloat(SaveKey key)
	{
		return PreviewLabs.PlayerPrefs.GetFloat(((int)key).ToString());
	}
	
	public float GetFloat(SaveKey key, float defaultValue)
	{
		return PreviewLabs.PlayerPrefs.GetFloat(((int)key).ToString(), defaultValue);
	}
	
	public float GetFloat(int key)
	{
		return PreviewLabs.PlayerPrefs.GetFloat(key.ToString());
	}
	
	public int GetInt(SaveKey key)
	{
		return PreviewLabs.PlayerPrefs.GetInt(((int)key).ToString());
	}
	
	public int GetInt(SaveKey key, int defaultValue)
	{
		return PreviewLabs.PlayerPrefs.GetInt(((int)key).ToString(), defaultValue);
	}
	
	public long GetLong(SaveKey key)
	{
		return PreviewLabs.PlayerPrefs.GetLong(((long)key).ToString());
	}
	
	public string GetString(SaveKey key)
	{
		return PreviewLabs.PlayerPrefs.GetString(((int)key).ToString());
	}
	
	public bool GetBool(SaveKey key)
	{
		return PreviewLabs.PlayerPrefs.GetBool(((int)key).ToString());
	}
	
	public bool GetBool(SaveKey key, bool defaultValue)
	{
		return PreviewLabs.PlayerPrefs.GetBool(((int)key).ToString(), defaultValue);
	}
	
	public void SetFloat(SaveKey key, float value)
	{
		PreviewLabs.PlayerPrefs.SetFloat(((int)key).ToString(), value);
	}
	
	public void SetFloat(int key, float value)
	{
		PreviewLabs.PlayerPrefs.SetFloat(key.ToString(), value);
	}
	public void SetInt(SaveKey key, int value)
	{
		PreviewLabs.PlayerPrefs.SetInt(((int)key).ToString(), value);
	}
	
	public void SetLong(SaveKey key, long value)
	{
		PreviewLabs.PlayerPrefs.SetLong(((long)key).ToString(), value);
	}
	
	public void SetString(SaveKey key, string value)
	{
		PreviewLabs.PlayerPrefs.SetString(((int)key).ToString(), value);
	}
	
	public void SetBool(SaveKey key, bool value)
	{
		PreviewLabs.PlayerPrefs.SetBool(((int)key).ToString(), value);
	}
	
    //
    // Exit
    //

    public void WriteSaveDataToMemCard()
    {
		Debug.Log("Writing Save Data to Mem Card");
        PreviewLabs.PlayerPrefs.Flush();
    }
	
	private void InitializeObjectives()
	{
		// First range
		for(int i = 0; i < 23; i++)
		{
			objectivesEarned[i] = GetBool((SaveKey)(FirstObjectiveIndex + i));
		}
		
		// Second range
		for(int i = 23; i < MaxObjectiveCount; i++)
		{
			objectivesEarned[i] = GetBool((SaveKey)(FirstObjectiveIndex + GetObjectiveOffset(SaveKey.Consumables1) + i));
		}
		
		InitializeObjective(SaveKey.SingleScore0, 1, "BEAR CUB", "Reach 10,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore1, 1, "KOALA BEAR", "Reach 50,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore2, 2, "PANDA BEAR", "Reach 100,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore3, 2, "POLAR BEAR", "Reach 500,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore4, 2, "KODIAK BEAR", "Reach 1,000,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore5, 3, "GRIZZLY BEAR", "Reach 5,000,000 points in a single run");
	    InitializeObjective(SaveKey.SingleScore6, 3, "BEAR GRYLLS", "Reach 10,000,000 points in a single run");
		
		InitializeObjective(SaveKey.NoPowerUp0, 2, "NATURAL SURVIVOR", "Earn 500,000 points without using a power-up in a single run");
		InitializeObjective(SaveKey.NoPowerUp1, 3, "BORN TO RUN", "Earn 1,000,000 points without using a power-up in a single run");
		
		InitializeObjective(SaveKey.TotalScore0, 1, "SURVIVAL RUN", "Earn 100,000,000 total points");
		InitializeObjective(SaveKey.TotalScore1, 1, "I WILL SURVIVE", "Earn 500,000,000 total points");
		
		InitializeObjective(SaveKey.TotalCoins0, 2, "SPARE CHANGE", "Earn 1,000 total coins");
		InitializeObjective(SaveKey.TotalCoins1, 2, "PAID IN FULL", "Earn 10,000 total coins");
		InitializeObjective(SaveKey.TotalCoins2, 3, "BIG BUCKS", "Earn 100,000 total coins");
		InitializeObjective(SaveKey.TotalCoins3, 3, "GOLD STANDARD", "Earn 500,000 total coins");
		
		InitializeObjective(SaveKey.Upgrade0, 2, "FULL POWER", "Fully upgrade one power-up");
		InitializeObjective(SaveKey.Upgrade1, 3, "LOCKED AND LOADED", "Fully upgrade all power-ups");
		
		InitializeObjective(SaveKey.Jump, 3, "AIR GRYLLS", "Jump 500 times");
		InitializeObjective(SaveKey.Slide, 3, "GETTING SLIPPY", "Slide 500 times");
		InitializeObjective(SaveKey.AllEnvironments, 3, "WORLD TRAVELER", "Successfully run through each environment once in a single run");
		InitializeObjective(SaveKey.Resurrect, 3, "RESCUED", "Get saved by the Rescue Helicopter");
		InitializeObjective(SaveKey.HeadStart, 2, "POWER PARAGLIDE", "Use a Paraglider");
		InitializeObjective(SaveKey.SuperHeadStart, 3, "SUPER POWER PARAGLIDE", "Use a Super Paraglider");
		
		InitializeObjective(SaveKey.Consumables1, 3, "ADVENTURE'S SPIRIT", "Buy 5 Spirit of Adventures");
		InitializeObjective(SaveKey.Consumables2, 3, "STRENGTH OF HERCULES", "Buy 5 Hercules Arms");
		
		InitializeObjective(SaveKey.SuperResurrect, 3, "RESCUED... AGAIN", "Get saved by the Super Rescue Chopper");
		
		InitializeObjective(SaveKey.DoubleJump1, 2, "SUPER AIR GRYLLS", "Double jump 100 times");
		InitializeObjective(SaveKey.DoubleJump2, 3, "EXTREME AIR GRYLLS", "Double jump 500 times");
		
		InitializeObjective(SaveKey.AlligatorJump1, 2, "ALLIGATOR JUMP", "Jump an alligator pit 100 times");
		InitializeObjective(SaveKey.AlligatorJump2, 3, "SUPER ALLIGATOR JUMP", "Jump an alligator pit 500 times");
		
		InitializeObjective(SaveKey.GearBought1, 2, "HUNTER - GATHERER", "Collect 6 pieces of Survival Gear");
		InitializeObjective(SaveKey.GearBought2, 3, "EXTREME HUNTER - GATHERER", "Collect 12 pieces of Survival Gear");
	}
	
	private void InitializeObjective(SaveKey saveKey, int iconIndex, string title, string description)
	{
		int index = (int)saveKey - FirstObjectiveIndex - GetObjectiveOffset(saveKey);
		objectiveTitles[index] = title;
	    objectiveDescriptions[index] = description;
	    objectiveIconIndices[index] = iconIndex;
	}
	
	private InGameNotification _inGameNotification;
	public void DisplayInGameNotification(GameNotification _notification)
	{
		if(_inGameNotification == null)
		{
			if(GetInGameNotification() == false)
		  	{
				return;
			}
		}
		
		// set type
		_inGameNotification.Type = _notification;
		
		// set x pos
		_inGameNotification.gameObject.transform.localPosition = new Vector3(0, 7, -13);
	}
	
	private bool GetInGameNotification()
	{
		GameObject _go = GameObject.FindGameObjectWithTag("InGameNotification");
		
		if(_go != null)
		{
			_inGameNotification = _go.GetComponent<InGameNotification>();
			return true;
		}
		
		return false;
	}
	
	private bool isNook () {
		string model = BuildAndroid.MODEL;

		Debug.Log("Determining if " + model + " is a Nook");

		if (model == "BNRV200" || model == "BNTV250" || model == "BNTV250A" || model == "BNTV600" || model == "BNTV400") 
		{
			Debug.Log(model + " is a Nook");
			return true;
		}
		else 
		{
			Debug.Log(model + " is not a Nook");
			return false;
		}
	}
}
