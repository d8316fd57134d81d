/*
 * Keeps the player's saved progress in step with a web page that hosts the game, and shows the
 * player's friends. Awake sets the camera viewports and builds two index tables, one for
 * achievements and one for purchases. The page answers with RC4-encrypted, hex-encoded JSON:
 * OnGetPlayerInfoComplete decodes it into GameState and then asks the page for friends, and
 * OnPlayerFriendsRetrieved builds the friend list and starts one texture download per friend.
 * SavePlayerInfo does the reverse, encoding GameState with the same two tables and sending it to
 * the server. Both directions must use the same indices.
 */
using UnityEngine;
using System.Collections;

public class FacebookManager : MonoBehaviour
{
	/// <summary>
	/// Receives one pane per friend, each added as soon as that friend's square picture has
	/// downloaded.
	/// </summary>
	public FriendsDisplay friendsDisplay;
	/// <summary>
	/// Given the full screen by updateViewportRects, while the other two cameras are limited to the
	/// gameplay rectangle.
	/// </summary>
	public Camera friendsCamera;
	
	/// <summary>
	/// Relative URL, so it resolves against the location the game was loaded from.
	/// </summary>
	public const string SavePlayerInfoUrl = "../php/save_player_info.php";
	
	/// <summary>
	/// Must equal the number of entries added to achievementIdMap in Awake, because
	/// getPlayerInfoAsJson reads indices 0 to NumAchievements-1, and a missing index would make its
	/// cast fail.
	/// </summary>
	private const int NumAchievements = 32;
	/// <summary>
	/// Must equal the number of entries added to purchaseIdMap in Awake. Awake adds 52 entries,
	/// with indices 0 to 51.
	/// </summary>
	private const int NumPurchases = 52;
	
	/// <summary>
	/// Both ids come from the server's player record and are sent back unchanged when saving. They
	/// stay null until OnGetPlayerInfoComplete has run.
	/// </summary>
	private string playerId;
	private string facebookId;
	/// <summary>
	/// Set in OnPlayerFriendsRetrieved so that a later player info load doesn't ask the page for
	/// friends again.
	/// </summary>
	private bool areFriendsLoaded;
	private FacebookFriendInfo[] facebookFriendInfo;
	private bool gameplaySceneLoaded;	
	
	public string guiCameraName = "GUICamera";
	/// <summary>
	/// Normalized viewport with its origin at the bottom-left: x 0, y 0.15, width 0.65, height
	/// 0.85. It covers the left 65% of the screen and the top 85% of it.
	/// </summary>
	public Rect normalizedGameplayViewportRect = new Rect(0.0f, 0.15f, 0.65f, 0.85f);
	
	/// <summary>
	/// Keys are boxed ints, so lookups must also use int keys, as int.Parse gives. A long key would
	/// not match.
	/// </summary>
	private Hashtable achievementIdMap = new Hashtable ();
	private Hashtable purchaseIdMap = new Hashtable ();
	
	public FacebookManager ()
	{
	}
	
	void Awake ()
	{
		// Throws if no GameObject named guiCameraName exists, or if it has no camera.
		updateViewportRects ();
		
		// Mapping between achievement indices and GameState keys
		int j = 0;
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore0);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore1);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore2);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore3);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore4);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore5);
		achievementIdMap.Add (j++, GameState.SaveKey.SingleScore6);
		achievementIdMap.Add (j++, GameState.SaveKey.NoPowerUp0);
		achievementIdMap.Add (j++, GameState.SaveKey.NoPowerUp1);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalScore0);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalScore1);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalCoins0);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalCoins1);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalCoins2);
		achievementIdMap.Add (j++, GameState.SaveKey.TotalCoins3);
		achievementIdMap.Add (j++, GameState.SaveKey.Upgrade0);
		achievementIdMap.Add (j++, GameState.SaveKey.Upgrade1);
		achievementIdMap.Add (j++, GameState.SaveKey.Jump);
		achievementIdMap.Add (j++, GameState.SaveKey.Slide);
		achievementIdMap.Add (j++, GameState.SaveKey.AllEnvironments);
		achievementIdMap.Add (j++, GameState.SaveKey.Resurrect);
		achievementIdMap.Add (j++, GameState.SaveKey.HeadStart);
		achievementIdMap.Add (j++, GameState.SaveKey.SuperHeadStart);
		achievementIdMap.Add (j++, GameState.SaveKey.Consumables1);
		achievementIdMap.Add (j++, GameState.SaveKey.Consumables2);
		achievementIdMap.Add (j++, GameState.SaveKey.SuperResurrect);
		achievementIdMap.Add (j++, GameState.SaveKey.DoubleJump1);
		achievementIdMap.Add (j++, GameState.SaveKey.DoubleJump2);
		achievementIdMap.Add (j++, GameState.SaveKey.AlligatorJump1);
		achievementIdMap.Add (j++, GameState.SaveKey.AlligatorJump2);
		achievementIdMap.Add (j++, GameState.SaveKey.GearBought1);
		achievementIdMap.Add (j++, GameState.SaveKey.GearBought2);
		
		// Mapping between purchase indices and GameState keys
		j = 0;
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.MegaCoinLevel, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.CoinMagnetLevel, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.BoostLevel, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.CoinValueLevel, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.ResurrectCount, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.HeadStartCount, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.SuperHeadStartCount, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.CurrentGear0, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.CurrentGear1, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearCoinCounter, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearConstructionHat, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearHikingBoots, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearToboggan, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearFlare, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearGPS, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearMiningCart, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearKayak, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearTreasureMap, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearMarathonNumber, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearRocketShoes, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.GearSquirrelSuit, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.SupplyDropsBought, SaveKeyDataType.Int));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character0, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character1, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character2, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character3, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character4, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character5, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character6, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character7, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character8, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character9, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character10, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character11, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.Character12, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagDefault, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagAustralia, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagCanada, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagChina, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagDenmark, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagFrance, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagGermany, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagGreece, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagIreland, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagItaly, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagMexico, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagNewZealand, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagRussia, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagSpain, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagSwitzerland, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagUK, SaveKeyDataType.Bool));
		purchaseIdMap.Add (j++, new PurchaseSaveInfo (GameState.SaveKey.FlagUSA, SaveKeyDataType.Bool));
	}
	
	void Start ()
	{
		Debug.Log ("FacebookManager.Start()");
		GameState.FACEBOOK = true;
	}
	
	void Update ()
	{
	}
	
	void updateViewportRects ()
	{
		// The GUI and gameplay cameras share one rectangle so that the HUD lines up with the game
		// view.
		Camera guiCamera = GameObject.Find (guiCameraName).camera;
		guiCamera.rect = normalizedGameplayViewportRect;
		
		Camera gameplayCamera = Camera.mainCamera;
		gameplayCamera.rect = normalizedGameplayViewportRect;
		
		friendsCamera.rect = new Rect (0f, 0f, 1f, 1f);
	}
	
	public void OnGetPlayerInfoComplete (string encryptedJson)
	{
		Debug.Log ("OnGetPlayerInfoComplete");
		
		// The page sends hex text, which is turned back into raw characters and then run through
		// RC4. Because RC4 is symmetric, the same EnDeCrypt call decrypts here and encrypts in
		// SubmitPlayerInfo.
		RC4 rc4 = new RC4 ("YOUR_RC4_KEY", RC4.HexStrToStr (encryptedJson));
		string json = rc4.EnDeCrypt ();
		
		Debug.Log (json);
		
		Hashtable jsonObject = MiniJSON.jsonDecode (json) as Hashtable;
		Hashtable playerInfo = jsonObject ["player"] as Hashtable;
		
		// Each value goes through ToString before parsing, so the JSON may hold these fields as
		// numbers or as numeric strings. A missing field throws a NullReferenceException, and
		// non-numeric text throws a FormatException, which ends the load partway through.
		playerId = playerInfo ["id"].ToString ();
		facebookId = playerInfo ["facebook_id"].ToString ();
		GameState.Instance.SetLong (GameState.SaveKey.HighestScore, long.Parse (playerInfo ["score"].ToString ()));
		GameState.Instance.SetLong (GameState.SaveKey.Coins, long.Parse (playerInfo ["coins"].ToString ()));
		GameState.Instance.SetLong (GameState.SaveKey.LongestRun, long.Parse (playerInfo ["longest_run"].ToString ()));
		GameState.Instance.SetLong (GameState.SaveKey.MostCoins, long.Parse (playerInfo ["most_coins"].ToString ()));
		GameState.Instance.SetLong (GameState.SaveKey.TotalDistance, long.Parse (playerInfo ["total_distance"].ToString ()));
		GameState.Instance.SetLong (GameState.SaveKey.TotalCoins, long.Parse (playerInfo ["total_coins"].ToString ()));
		GameState.Instance.SetInt (GameState.SaveKey.GrubCount, int.Parse (playerInfo ["grub_count"].ToString ()));
		GameState.Instance.SetInt (GameState.SaveKey.TotalGames, int.Parse (playerInfo ["total_games"].ToString ()));
		GameState.Instance.SetInt (GameState.SaveKey.TotalSlides, int.Parse (playerInfo ["total_slides"].ToString ()));
		GameState.Instance.SetInt (GameState.SaveKey.TotalJumps, int.Parse (playerInfo ["total_jumps"].ToString ()));
		GameState.Instance.SetInt (GameState.SaveKey.ObjectivesCompleted, int.Parse (playerInfo ["objectives_completed"].ToString ()));
		// Level is set through the CurrentLevel property rather than through SetInt.
		GameState.Instance.CurrentLevel = int.Parse (playerInfo ["level"].ToString ());
		
		// Achievements
		Debug.Log ("Processing Achievements");
		Hashtable achievements = playerInfo ["achievements"] as Hashtable;
		// The list may hold fewer entries than the table. Achievements that are absent keep
		// whatever value GameState already had.
		IList achievement = achievements ["achievement"] as IList;
		int numAchievements = achievement.Count;
		Debug.Log ("Num Achievements: " + numAchievements);
		
		for (int i = 0; i < numAchievements; i++) {
			Hashtable entry = achievement [i] as Hashtable;
			// Only the exact text "1" counts as achieved. For example, "true" or "01" would be
			// read as not achieved.
			bool isAchieved = entry ["achieved"].ToString () == "1";
			string achievementId = entry ["achievement_id"].ToString ();
			// An id that isn't in achievementIdMap returns null, and unboxing null to the enum
			// throws.
			GameState.SaveKey achievementName = (GameState.SaveKey)achievementIdMap [int.Parse (achievementId)];
			
			// Only an earned achievement also marks its objective as earned. An unearned one
			// clears the bool but leaves the objective flag as it was.
			if (isAchieved) {
				GameState.Instance.SetBool (achievementName, true);
				GameState.Instance.SetIsObjectiveEarned (achievementName, true);
			} else {
				GameState.Instance.SetBool (achievementName, false);
			}
		}
		
		// Purchases
		Debug.Log ("Processing Purchases");
		Hashtable purchases = playerInfo ["purchases"] as Hashtable;
		IList purchase = purchases ["purchase"] as IList;
		int numPurchases = purchase.Count;
		
		for (int i = 0; i < numPurchases; i++) {
			Hashtable entry = purchase [i] as Hashtable;
			string purchaseId = entry ["purchase_id"].ToString ();
			// An unknown purchase_id gives a null from the table, and the cast or the following
			// field access then fails.
			PurchaseSaveInfo purchaseInfo = (PurchaseSaveInfo)purchaseIdMap [int.Parse (purchaseId)];
			GameState.SaveKey saveKey = purchaseInfo.saveKey;
			
			switch (purchaseInfo.dataType) {
			case SaveKeyDataType.Int:
				int quantity = int.Parse (entry ["quantity"].ToString ());
				GameState.Instance.SetInt (saveKey, quantity);
				break;
			case SaveKeyDataType.Bool:
				// Bool purchases use the same "1"/"0" text that getPlayerInfoAsJson writes.
				bool isOwned = entry ["quantity"].ToString () == "1";
				GameState.Instance.SetBool (saveKey, isOwned);
				break;
			}
		}
		
		// The friend list is requested only after the player record is applied, so friends load
		// once per session, on the first player info load.
		if (!areFriendsLoaded) {
			// Calls a JavaScript function on the hosting page. The page is expected to answer
			// through OnPlayerFriendsRetrieved.
			Application.ExternalCall ("getPlayerFriendsInfo");
		}
	}
	
	public void OnPlayerFriendsRetrieved (string encryptedJson)
	{
		Debug.Log ("OnPlayerFriendsRetrieved");
		
		// Set before decoding, so even if parsing throws, later player info loads won't request
		// friends again.
		areFriendsLoaded = true;
		
		RC4 rc4 = new RC4 ("YOUR_RC4_KEY", RC4.HexStrToStr (encryptedJson));
		string json = rc4.EnDeCrypt ();
		
		Debug.Log (json);
		
		Hashtable jsonObject = MiniJSON.jsonDecode (json) as Hashtable;
		IList friends = jsonObject ["friends"] as IList;
		int numFriends = friends.Count;
		// Replaces any previous friend array. Panes already added to friendsDisplay are not
		// removed here.
		facebookFriendInfo = new FacebookFriendInfo[numFriends];
		
		for (int i = 0; i < numFriends; i ++) {
			Hashtable friend = friends [i] as Hashtable;
			FacebookFriendInfo info = new FacebookFriendInfo ();
			info.name = friend ["name"].ToString ();
			info.picUrl = friend ["pic"].ToString ();
			info.squarePicUrl = friend ["pic_square"].ToString ();
			info.facebookId = friend ["facebook_id"].ToString ();
			// Score is parsed as int and the distances as long, matching the fields' types.
			info.score = int.Parse (friend ["score"].ToString ());
			info.totalDistance = long.Parse (friend ["total_distance"].ToString ());
			info.longestRun = long.Parse (friend ["longest_run"].ToString ());
			
			facebookFriendInfo [i] = info;
		}
		
		loadFriendPicSquares ();
	}
	
	private void loadFriendPicSquares ()
	{
		// i holds the friend count and j walks the array. One coroutine is started per friend.
		for (int i = facebookFriendInfo.Length, j = 0; j < i; j++) {
			FacebookFriendInfo info = facebookFriendInfo [j];
			// The string form of StartCoroutine allows a single argument and lets the coroutines
			// be stopped by name. The downloads run at the same time, so panes appear in the order
			// their downloads finish, not in array order.
			StartCoroutine ("RequestSquarePicTexture", info);			
		}
	}
	
	IEnumerator RequestSquarePicTexture (FacebookFriendInfo info)
	{
		WWW www = new WWW (info.squarePicUrl);
		// Waits until the download has finished before the texture is read.
		yield return www;
		
		info.squarePicTexture = www.texture;
		
		friendsDisplay.addFriendPane (info, -1);
	}
	
	/// <summary>
	/// Builds the same shape of data that OnGetPlayerInfoComplete reads, using the same achievement
	/// and purchase indices.
	/// </summary>
	Hashtable getPlayerInfoAsJson ()
	{
		Debug.Log ("getPlayerInfoAsJson");
		
		Hashtable jsonObject = new Hashtable ();
		Hashtable playerInfo = new Hashtable ();
		
		jsonObject ["player"] = playerInfo;
		
		playerInfo ["id"] = playerId;
		playerInfo ["facebook_id"] = facebookId;
		playerInfo ["score"] = GameState.Instance.GetLong (GameState.SaveKey.HighestScore);
		playerInfo ["coins"] = GameState.Instance.GetLong (GameState.SaveKey.Coins);
		playerInfo ["longest_run"] = GameState.Instance.GetLong (GameState.SaveKey.LongestRun);
		playerInfo ["most_coins"] = GameState.Instance.GetLong (GameState.SaveKey.MostCoins);
		playerInfo ["total_distance"] = GameState.Instance.GetLong (GameState.SaveKey.TotalDistance);
		playerInfo ["total_coins"] = GameState.Instance.GetLong (GameState.SaveKey.TotalCoins);
		// Sent when saving, but OnGetPlayerInfoComplete never reads it back.
		playerInfo ["distance_in_current_level"] = GameState.Instance.GetLong (GameState.SaveKey.DistanceInCurrentLevel);
		playerInfo ["grub_count"] = GameState.Instance.GetInt (GameState.SaveKey.GrubCount);
		playerInfo ["total_games"] = GameState.Instance.GetInt (GameState.SaveKey.TotalGames);
		playerInfo ["total_slides"] = GameState.Instance.GetInt (GameState.SaveKey.TotalSlides);
		playerInfo ["total_jumps"] = GameState.Instance.GetInt (GameState.SaveKey.TotalJumps);
		playerInfo ["objectives_completed"] = GameState.Instance.GetInt (GameState.SaveKey.ObjectivesCompleted);
		// Read through the CurrentLevel save key, while loading sets the CurrentLevel property.
		playerInfo ["level"] = GameState.Instance.GetInt (GameState.SaveKey.CurrentLevel);
		
		// Achievements
		Hashtable achievements = new Hashtable ();
		playerInfo ["achievements"] = achievements;
		
		// A plain object array, which MiniJSON encodes as a JSON array.
		object[] achievement = new object[NumAchievements];
		achievements ["achievement"] = achievement;
		
		for (int i = 0; i < NumAchievements; i++) {
			Hashtable entry = new Hashtable ();
			
			// The id is written as a number, while "achieved" is written as the text "1" or "0",
			// which is the form the loader compares against.
			entry ["achievement_id"] = i;
			entry ["achieved"] = GameState.Instance.GetBool ((GameState.SaveKey)achievementIdMap [i]) ? "1" : "0";
			
			achievement [i] = entry;
		}
		
		// Purchases
		Hashtable purchases = new Hashtable ();
		playerInfo ["purchases"] = purchases;
		
		object[] purchase = new object[NumPurchases];
		purchases ["purchase"] = purchase;
		
		// Every index from 0 to NumPurchases-1 is written, so the server always gets the full
		// purchase list.
		for (int i = 0; i < NumPurchases; i++) {
			Hashtable entry = new Hashtable ();
			
			entry ["purchase_id"] = i;
			
			PurchaseSaveInfo info = (PurchaseSaveInfo)purchaseIdMap [i];
			switch (info.dataType) {
			case SaveKeyDataType.Int:
				entry ["quantity"] = GameState.Instance.GetInt (info.saveKey);
				break;
			case SaveKeyDataType.Bool:
				// A bool key with no stored value is sent as "0" because of the explicit false
				// default.
				entry ["quantity"] = GameState.Instance.GetBool (info.saveKey, false) ? "1" : "0";
				break;
			}
			
			purchase [i] = entry;
		}
		
		Debug.Log ("Saving this...");
		// Encodes the whole object once just for the log. SubmitPlayerInfo then encodes it again.
		Debug.Log (MiniJSON.jsonEncode (jsonObject));
		
		return jsonObject;
	}
	
	/// <summary>
	/// Returns right away. The result arrives later, through OnPlayerInfoSaved on success or
	/// through a logged error on failure.
	/// </summary>
	public void SavePlayerInfo ()
	{
		StartCoroutine (SubmitPlayerInfo ());
	}
	
	IEnumerator SubmitPlayerInfo ()
	{
		Hashtable jsonObject = getPlayerInfoAsJson ();
		string data = MiniJSON.jsonEncode (jsonObject);
		
		RC4 rc4 = new RC4 ("YOUR_RC4_KEY", data);
		// Hex encoding turns the cipher bytes into characters that can go in a URL query string
		// without escaping.
		string encryptedData = RC4.StrToHexStr (rc4.EnDeCrypt ());
		
		// The whole save travels as the query parameter d of a GET request, so the URL grows with
		// the amount of state.
		WWW savePlayerInfoRequest = new WWW (SavePlayerInfoUrl + "?d=" + encryptedData);
		yield return savePlayerInfoRequest;
		
		// A non-null error means the request failed. Nothing is retried, and OnPlayerInfoSaved is
		// not called.
		if (savePlayerInfoRequest.error != null)
		{
			Debug.Log ("Error trying to save player info: " + savePlayerInfoRequest.error);
		}
		else
		{
			OnPlayerInfoSaved ();
		}
	}
	
	/// <summary>
	/// Each button handler below only logs its own name.
	/// </summary>
	public void onInboxButtonClicked ()
	{
		Debug.Log ("onInboxButtonClicked()");
	}
	
	public void onInfoButtonClicked ()
	{
		Debug.Log ("onInfoButtonClicked()");
	}
	
	public void onInviteButtonClicked ()
	{
		Debug.Log ("onInviteButtonClicked()");
	}
	
	public void onSoundButtonClicked ()
	{
		Debug.Log ("onSoundButtonClicked()");
	}
	
	public void onStoreButtonClicked ()
	{
		Debug.Log ("onStoreButtonClicked()");
	}
	
	/// <summary>
	/// Runs only after a save request with no error, and only logs.
	/// </summary>
	private void OnPlayerInfoSaved ()
	{
		Debug.Log ("OnPlayerInfoSaved");
	}
}
