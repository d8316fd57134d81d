/*
 * Tracks a play session through a lazily created singleton and turns game events into named
 * analytics events with string parameters. Hooks for session start, end, pause and quit, run start
 * and end, store enter, leave and purchase, sherpa use and supply drops copy counters from
 * GameState into fields. Later reports subtract those copies from current values. Each report
 * builds a fresh string dictionary, sometimes extended by AddGenericStats and AddWealthStats, and
 * passes it to LogEvent. LogEvent chooses the Android Flurry agent or F84Flurry by platform. A
 * short history of flow pieces from UpdateGameFlow is joined into an arrow path and stored on run
 * start and store entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects statistics about the play session and reports them as analytics events.
/// </summary>
public class SessionStats
{
	public int PlayerLevel;
	private int StartingLevel;
	public int NumberOfRuns;
	public int LifeTimeNumberOfRuns;
	private float RunStartTime;
	private float RunEndTime;
	private long ScoreEarned;
	private long DistanceRan;
	private long DistanceRanInSession;
	private int CoinsBeforeRun;
	private int CoinsAfterRun;
	private int GrubsBeforeRun;
	private int GrubsAfterRun;
	public bool UsedNormalParaglider;
	public bool UsedSuperParaglider;
	private int NumberOfSoAsBeforeRun;
	private int NumberOfSoAsAfterRun;
	private int NumberOfHatchetsBeforeRun;
	private int NumberOfHatchetsAfterRun;
	private int NumberOfHerculesBeforeRun;
	private int NumberOfHerculesAfterRun;
	private int NumberOfChoppersBeforeRun;
	private int NumberOfChoppersAfterRun;
	private int NumberOfSuperChoppersBeforeRun;
	private int NumberOfSuperChoppersAfterRun;
	private int NumberOfConsumablesUsedThisSession;
	private string GearSlot1;
	private string GearSlot2;
	private float SessionOpenTime;
	private float SessionCloseTime;
	public float LifeTimePlayTime;
	public bool PurchasedCoins;
	public bool PurchasedGrubs;
	public float AmountSpentOnCoins;
	public float AmountSpentOnGrubs;
	private float CoinStoreEnterTime;
	private float TimeSpentInCoinStore;
	private int IAPsMadeBeforeStoreEnter;
	private int SherpaUsed;
	private int SupplyDropUsed;
	private string StartRunFlow;
	private string MoreCoinsScreenFlow;
	/// <summary>
	/// Backing field for Instance; stays null until the first access creates the object.
	/// </summary>
	private static SessionStats instance;
	private string CurrencySlotReward;
	private string ItemSlotReward;
	/// <summary>
	/// Used only when running on Android, where it opens and closes the Flurry session and receives
	/// every event.
	/// </summary>
	private FlurryAgent _FlurryAndroid = new FlurryAgent();
	/// <summary>
	/// Rolling history of the most recent flow pieces, oldest first, capped at five by
	/// UpdateGameFlow.
	/// </summary>
	private List<string> GameFlowList = new List<string>();

	private const string FlurryApiKey = "YOUR_FLURRY_API_KEY";

	/// <summary>
	/// Private, so Instance is the only way to obtain an object.
	/// </summary>
	private SessionStats()
	{
	}

	private int EndingLevel
	{
		get { return GameState.Instance.CurrentLevel; }
	}

	private int LevelsEarned
	{
		// Level progress since OnSessionStart captured StartingLevel; for example, starting at 3
		// and now at 5 gives 2.
		get { return EndingLevel - StartingLevel; }
	}

	public float RunTime
	{
		// Uses Time.time values from OnRunStart and OnRunEnd, so this is scaled game time, unlike
		// PlayTime, which uses real time.
		get { return RunEndTime - RunStartTime; }
	}

	private int CoinsEarnedOnRun
	{
		get { return CoinsAfterRun - CoinsBeforeRun; }
	}

	private int GrubsEarnedOnRun
	{
		get { return GrubsAfterRun - GrubsBeforeRun; }
	}

	private bool UsedAParaglider
	{
		// True if either kind of paraglider was used.
		get { return UsedNormalParaglider || UsedSuperParaglider; }
	}

	public int NumberOfSoAsUsed
	{
		get { return NumberOfSoAsAfterRun - NumberOfSoAsBeforeRun; }
	}

	public int NumberOfHatchetsUsed
	{
		get { return NumberOfHatchetsAfterRun - NumberOfHatchetsBeforeRun; }
	}

	public int NumberOfHerculesUsed
	{
		get { return NumberOfHerculesAfterRun - NumberOfHerculesBeforeRun; }
	}

	public int NumberOfChoppersUsed
	{
		get { return NumberOfChoppersAfterRun - NumberOfChoppersBeforeRun; }
	}

	public int NumberOfSuperChoppersUsed
	{
		get { return NumberOfSuperChoppersAfterRun - NumberOfSuperChoppersBeforeRun; }
	}

	private string GearCombo
	{
		get { return GearSlot1 + ", " + GearSlot2; }
	}

	public float PlayTime
	{
		// Unscaled seconds since the last OnSessionStart; the value keeps growing until
		// OnSessionStart resets SessionOpenTime.
		get { return Time.realtimeSinceStartup - SessionOpenTime; }
	}

	public long CoinsEarned
	{
		get { return GameState.Instance.CoinsEarned; }
	}

	public long GrubsEarned
	{
		get { return GameState.Instance.GrubsEarned; }
	}

	private long LifeTimeCoinsEarned
	{
		get { return GameState.Instance.TotalCoins; }
	}

	private int LifeTimeGrubsEarned
	{
		get { return GameState.Instance.TotalGrubs; }
	}

	public long CoinsSpent
	{
		get { return GameState.Instance.CoinsSpent; }
	}

	public long GrubsSpent
	{
		get { return GameState.Instance.GrubsSpent; }
	}

	private long LifeTimeCoinsSpent
	{
		// Lifetime spending inferred as total coins ever gained minus coins held now; for example,
		// 500 total and 120 held gives 380.
		get { return GameState.Instance.TotalCoins - GameState.Instance.Coins; }
	}

	private int LifeTimeGrubsSpent
	{
		get { return GameState.Instance.TotalGrubs - GameState.Instance.GrubCount; }
	}

	public float AmountSpentInStore
	{
		get { return AmountSpentOnCoins + AmountSpentOnGrubs; }
	}

	private string LastFlowPiece
	{
		// Expects at least one recorded piece; on an empty list the index -1 makes List throw
		// ArgumentOutOfRangeException.
		get { return GameFlowList[GameFlowList.Count - 1]; }
	}

	private string GameFlow
	{
		get
		{
			string flow = string.Empty;

			// Stops one short of the end so the arrow goes only between pieces; for example,
			// ["Menu", "Store"] becomes "Menu -> Store".
			for (int i = 0; i < GameFlowList.Count - 1; i++)
			{
				flow = flow + GameFlowList[i] + " -> ";
			}

			flow += LastFlowPiece;

			return flow;
		}
	}

	public static SessionStats Instance
	{
		get
		{
			if (instance == null)
			{
				// Created on first access.
				instance = new SessionStats();
			}

			return instance;
		}
	}

	public void OnSessionStart()
	{
		// Marks the start of a new play segment, so PlayTime after a resume counts only time since
		// the resume.
		SessionOpenTime = Time.realtimeSinceStartup;
		StartingLevel = GameState.Instance.CurrentLevel;
		SherpaUsed = GameState.Instance.TotalSherpasUsed;
		SupplyDropUsed = GameState.Instance.SupplyDropsBought;

		if (Application.platform == RuntimePlatform.Android)
		{
			// Flurry's Android session must be opened before events are logged and is closed again
			// in OnSessionEnd.
			_FlurryAndroid.onStartSession(FlurryApiKey);
			Debug.Log("On Session Start was called for Android");
		}
	}

	public void OnSessionEnd()
	{
		SessionCloseTime = Time.realtimeSinceStartup;
		// Adds only this segment to the saved total; for example, opening at 10 s and pausing at
		// 70 s adds 60 s, and a resume at 100 s restarts the count from there.
		GameState.Instance.TotalPlayTime += PlayTime;
		LifeTimePlayTime = GameState.Instance.TotalPlayTime;
		SherpaUsed -= GameState.Instance.TotalSherpasUsed;
		SupplyDropUsed -= GameState.Instance.SupplyDropsBought;

		// Dictionary.Add throws on a repeated key, so each key in one event must appear only once.
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Session Play Time: ", PlayTime.ToString());
		parameters.Add("Total Play Time: ", LifeTimePlayTime.ToString());
		parameters.Add("Player Level", EndingLevel.ToString());
		parameters.Add("Runs This Session", NumberOfRuns.ToString());
		parameters.Add("Coins Earned", CoinsEarned.ToString());
		parameters.Add("Coins Spent", CoinsSpent.ToString());
		parameters.Add("Grubs Earned", GrubsEarned.ToString());
		parameters.Add("Grubs Spent", GrubsSpent.ToString());
		LogEvent("OnSessionEnd", parameters);

		if (Application.platform == RuntimePlatform.Android)
		{
			_FlurryAndroid.onEndSession();
		}
	}

	public void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			// Pausing ends the current segment and resuming starts a new one, so background time
			// is not counted in play time.
			OnSessionEnd();
		}
		else
		{
			OnSessionStart();
		}
	}

	public void OnApplicationQuit()
	{
		Debug.Log("OnApplicationQuit");
		// Reports the session's final segment once more on quit.
		OnSessionEnd();
	}

	public void OnRunStart()
	{
		// Snapshots taken here are subtracted from the values read in OnRunEnd, so this must run
		// before OnRunEnd for each run.
		RunStartTime = Time.time;
		NumberOfRuns++;
		GameState.Instance.TotalNumberOfRuns++;
		LifeTimeNumberOfRuns = GameState.Instance.TotalNumberOfRuns;
		CoinsBeforeRun = GameState.Instance.CurrentCoins;
		GrubsBeforeRun = GameState.Instance.GrubCount;
		GearSlot1 = GameState.Instance.GetGearAtIndex(0).ToString();
		GearSlot2 = GameState.Instance.GetGearAtIndex(1).ToString();
		// Needs at least one flow piece recorded beforehand, because GameFlow reads the last
		// element.
		StartRunFlow = GameFlow;
	}

	public void OnRunEnd()
	{
		RunEndTime = Time.time;
		CoinsAfterRun = GameState.Instance.CurrentCoins;
		GrubsAfterRun = GameState.Instance.GrubCount;
		DistanceRan = GameState.Instance.CurrentDistance;
		ScoreEarned = GameState.Instance.CurrentScore;
		// Accumulates across runs: each consumable count adds its difference and each paraglider
		// flag adds 1; for example, 2 hatchets, 1 chopper and a normal paraglider add 4.
		NumberOfConsumablesUsedThisSession += NumberOfHerculesUsed + NumberOfSoAsUsed + NumberOfHatchetsUsed + NumberOfChoppersUsed + NumberOfSuperChoppersUsed + (UsedNormalParaglider ? 1 : 0) + (UsedSuperParaglider ? 1 : 0);

		Dictionary<string, string> runParameters = new Dictionary<string, string>();
		runParameters.Add("Player Level", GameState.Instance.CurrentLevel.ToString());
		runParameters.Add("Run Time", RunTime.ToString());
		// Joins the displayed environment and stage with a space to say where the run ended.
		runParameters.Add("Died In", GameWorld.Instance.EnvironmentBeingDisplayed.ToString() + " " + GameWorld.Instance.StageBeingDisplayed.ToString());
		runParameters.Add("Score", ScoreEarned.ToString());
		runParameters.Add("Distance", DistanceRan.ToString());
		runParameters.Add("Coins Earned", CoinsEarnedOnRun.ToString());
		runParameters.Add("Slot 1 Gear", GearSlot1);
		runParameters.Add("Slot 2 Gear", GearSlot2);
		// Run results and consumable usage go out as two separate events, each with its own
		// dictionary.
		LogEvent("OnRunEnd", runParameters);

		Dictionary<string, string> consumableParameters = new Dictionary<string, string>();
		consumableParameters.Add("Player Level", GameState.Instance.CurrentLevel.ToString());
		consumableParameters.Add("Score", ScoreEarned.ToString());
		consumableParameters.Add("Distance", DistanceRan.ToString());
		consumableParameters.Add("Used Paraglider", UsedNormalParaglider ? "Yes" : "No");
		consumableParameters.Add("Used Super Paraglider", UsedSuperParaglider ? "Yes" : "No");
		consumableParameters.Add("Spirit of Adventure Used", NumberOfSoAsUsed.ToString());
		consumableParameters.Add("Hercules Used", NumberOfHerculesUsed.ToString());
		consumableParameters.Add("Hatchets Used", NumberOfHatchetsUsed.ToString());
		consumableParameters.Add("Choppers Used", NumberOfChoppersUsed.ToString());
		consumableParameters.Add("Super Choppers Used", NumberOfSuperChoppersUsed.ToString());
		LogEvent("OnRunEnd2", consumableParameters);
	}

	public void OnCoinStoreEnter()
	{
		CoinStoreEnterTime = Time.realtimeSinceStartup;
		IAPsMadeBeforeStoreEnter = GameState.Instance.TotalIAPs;
		// The path is stored here because OnCoinStorePurchase reports it later, after more pieces
		// may have been added.
		MoreCoinsScreenFlow = GameFlow;
	}

	public void OnCoinStoreLeave()
	{
		// Relies on CoinStoreEnterTime from OnCoinStoreEnter; without that call, the value is
		// measured from time zero.
		TimeSpentInCoinStore = Time.realtimeSinceStartup - CoinStoreEnterTime;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Path to Store", GameFlow);
		parameters.Add("Time in Store", TimeSpentInCoinStore.ToString());
		parameters.Add("Player Level", GameState.Instance.CurrentLevel.ToString());
		// Purchases made during this visit, taken from the IAP counter; for example, 4 at entry
		// and 6 now gives 2.
		parameters.Add("Purchases Made", (GameState.Instance.TotalIAPs - IAPsMadeBeforeStoreEnter).ToString());
		parameters.Add("Total Purchases", GameState.Instance.TotalIAPs.ToString());
		AddWealthStats(parameters);
		LogEvent("OnStoreVisit", parameters);
	}

	public void OnCoinStorePurchase(string purchaseID)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Product Bought", purchaseID);
		parameters.Add("Total IAPs", GameState.Instance.TotalIAPs.ToString());
		// Elapsed time since OnCoinStoreEnter, measured without waiting for the player to leave
		// the store.
		parameters.Add("Time in Store Before Purchase", (Time.realtimeSinceStartup - CoinStoreEnterTime).ToString());
		parameters.Add("Time since Session Start", (Time.realtimeSinceStartup - SessionOpenTime).ToString());
		parameters.Add("Player Level", GameState.Instance.CurrentLevel.ToString());
		parameters.Add("Runs Before Purchase", NumberOfRuns.ToString());
		parameters.Add("Total Number of Runs Before Purchase", GameState.Instance.TotalNumberOfRuns.ToString());
		AddWealthStats(parameters);
		// Uses the path captured on store entry, not the current flow.
		parameters.Add("Path to Screen", MoreCoinsScreenFlow);
		LogEvent("OnStorePurchase", parameters);
	}

	public void OnSherpaUsed()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		AddGenericStats(parameters);
		AddWealthStats(parameters);
		LogEvent("OnSherpaUsed", parameters);
	}

	public void GotSupplyDropReward(SupplyDropSlotItem.ItemType SlotType, string SlotReward)
	{
		if (SlotType == SupplyDropSlotItem.ItemType.Currency)
		{
			// Each slot reports separately; a reward of any other item type is stored in neither
			// field.
			CurrencySlotReward = SlotReward;
		}
		else if (SlotType == SupplyDropSlotItem.ItemType.StoreItem)
		{
			ItemSlotReward = SlotReward;
		}

		// report once both slots have given their reward
		if (CurrencySlotReward != null && ItemSlotReward != null)
		{
			// Runs only once both slots have reported, in either order; the event reads both
			// fields, so they are cleared afterwards to prepare for the next drop.
			OnSupplyDropBought();
			CurrencySlotReward = null;
			ItemSlotReward = null;
		}
	}

	private void OnSupplyDropBought()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Currency Reward: ", CurrencySlotReward);
		parameters.Add("Item Reward: ", ItemSlotReward);
		AddGenericStats(parameters);
		AddWealthStats(parameters);
		LogEvent("OnSupplyDropBought", parameters);
	}

	private void AddGenericStats(Dictionary<string, string> _dictionary)
	{
		_dictionary.Add("Current Session Play Time: ", PlayTime.ToString());
		// GameState's total is updated only in OnSessionEnd, so the current segment's PlayTime is
		// added here to make the figure current.
		_dictionary.Add("Total Play Time: ", (GameState.Instance.TotalPlayTime + PlayTime).ToString());
		_dictionary.Add("Player Level", EndingLevel.ToString());
		_dictionary.Add("Total Sherpa Uses", GameState.Instance.TotalSherpasUsed.ToString());
		_dictionary.Add("Total Supply Drops Bought", GameState.Instance.SupplyDropsBought.ToString());
		// Shows the value copied at the last OnRunStart, so it is 0 if no run has started on this
		// object yet.
		_dictionary.Add("Total Runs", LifeTimeNumberOfRuns.ToString());
	}

	private void AddWealthStats(Dictionary<string, string> _dictionary)
	{
		// The key names differ from those the callers add; since Add throws on a repeated key,
		// they must stay distinct.
		_dictionary.Add("Total Coins Spent", LifeTimeCoinsSpent.ToString());
		_dictionary.Add("Total Grubs Spent", LifeTimeGrubsSpent.ToString());
	}

	public void ResetGameFlow()
	{
		GameFlowList.Clear();
	}

	public void UpdateGameFlow(string _FlowPiece)
	{
		GameFlowList.Add(_FlowPiece);

		// only keep the most recent pieces of the flow
		if (GameFlowList.Count > 5)
		{
			// Adding a sixth piece removes the oldest one at index 0, so at most five pieces stay
			// in the list.
			GameFlowList.RemoveAt(0);
		}

		Debug.Log("Added " + _FlowPiece + " to game flow");
	}

	private void TraceStringDictionary(Dictionary<string, string> _dictionary)
	{
		// Keys and Values of a Dictionary list their items in the same order, so index i in both
		// arrays belongs to the same entry.
		string[] keys = new List<string>(_dictionary.Keys).ToArray();
		string[] values = new List<string>(_dictionary.Values).ToArray();

		for (int i = 0; i < keys.Length; i++)
		{
			Debug.Log(keys[i].ToString() + ": " + values[i].ToString());
		}
	}

	private void LogEvent(string _eventID, Dictionary<string, string> _dictionary)
	{
		// On Android, events go through the Flurry agent instance; on every other platform they go
		// to F84Flurry.
		if (Application.platform == RuntimePlatform.Android)
		{
			_FlurryAndroid.logEvent(_eventID, _dictionary);
		}
		else
		{
			F84Flurry.LogEventWithParameters(_eventID, _dictionary, false);
		}
	}
}
