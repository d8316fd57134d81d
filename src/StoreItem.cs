/*
 * Runs one entry of the store screen. It reads the item's saved state from GameState, lays out the
 * item's labels, meter and buy bars, and on a tap spends coins or grubs and writes the new state
 * back. Start hooks up the tap handler and caches the meter positions, then UpdateButtonState
 * draws the item. OnInput handles a tap, hands one-off and consumable buys to buyItem, and redraws
 * after every tap it handles. The events are static and shared by all instances, so an ItemChanged
 * raised by one item makes every enabled item redraw, which keeps labels such as EQUIPPED in step
 * across the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreItem : MonoBehaviour
{
	public enum Gear
	{
		None = 0,
		CoinCounter = 1,
		ConstructionHat = 2,
		HikingBoots = 3,
		Toboggan = 4,
		Flare = 5,
		GPS = 6,
		MiningCart = 7,
		Kayak = 8,
		TreasureMap = 9,
		MarathonNumber = 10,
		RocketShoes = 11,
		SquirrelSuit = 12
	}

	public delegate void GearEventHandler(Gear gear);

	public delegate void ItemEventHandler();

	public enum ItemType
	{
		Powerup = 0,
		Utility = 1,
		Character = 2,
		Wallpaper = 3,
		Gear = 4,
		Flag = 5,
		LevelUp = 6,
		SupplyDrop = 7
	}

	public enum Utility
	{
		None = 0,
		Chopper = 1,
		SuperChopper = 2,
		Paraglider = 3,
		SuperParaglider = 4,
		SpiritOfAdventure = 5,
		Hercules = 6,
		Hatchet = 7
	}

	/// <summary>
	/// Holds the saved value for this item: the upgrade level for a powerup, the owned count for a
	/// utility, and 1 or 0 for ownership of characters, wallpapers, gear and flags.
	/// UpdateButtonState rewrites it on each redraw, and OnInput reads it to choose between buying
	/// and selecting.
	/// </summary>
	private int counter;
	/// <summary>
	/// Price of the next powerup tier, indexed by the current level. At level 0 the first upgrade
	/// costs 250; at level 3 the next one costs 5000. After a purchase, Cost is read at the new
	/// level, so this table needs one more entry than there are meter fills.
	/// </summary>
	private static int[] MeterCosts = new int[11] { 250, 1000, 2500, 5000, 7500, 10000, 12500, 15000, 17500, 20000, 999999 };
	public string ItemName;
	public GameState.SaveKey SaveKey;
	public ItemType Type;
	public int Cost;
	public int GrubCost;
	public SpriteText DescriptionText;
	public SpriteText PriceText;
	public SpriteText GrubPriceText;
	public SpriteText UpgradeText;
	public SpriteText UtilityCountText;
	public GameObject MeterBG;
	public GameObject[] MeterFills;
	public MeshRenderer ButtonRenderer;
	public AudioClip SndBuy;
	public AudioClip SndGrubBuy;
	public AudioClip SndSelect;
	public AudioClip VoSweet;
	public GameObject EquippedSprite;
	public GameObject Icon;
	/// <summary>
	/// Added to Cost to give SupplyDropWeight. For example, Cost 500 with offset -100 gives a
	/// weight of 400.
	/// </summary>
	public int SupplyDropWeightOffset;
	/// <summary>
	/// Static, so it holds the last gear raised through FireEventGearSelected by any store item,
	/// not just this one.
	/// </summary>
	public static Gear LastGearSelected = Gear.None;
	public static string NameOfLastGearSelected = string.Empty;
	public GameObject SplitBuyBar;
	public GameObject LongBuyBar;
	/// <summary>
	/// Each row has one line per level plus a final fully-upgraded line, indexed by counter in
	/// UpdateButtonState. A powerup item whose SaveKey is not a key here makes the dictionary
	/// indexer throw KeyNotFoundException.
	/// </summary>
	private static Dictionary<GameState.SaveKey, string[]> PowerUpDescriptions = new Dictionary<GameState.SaveKey, string[]>
	{
		{
			GameState.SaveKey.MegaCoinLevel,
			new string[11]
			{
				"Enable the Mega Coin.", "Increase Mega Coin to 50 coins.", "Increase Mega Coin to 75 coins.", "Increase Mega Coin to 100 coins.", "Increase Mega Coin to 125 coins.", "Increase Mega Coin to 150 coins.", "Increase Mega Coin to 175 coins.", "Increase Mega Coin to 200 coins.", "Increase Mega Coin to 225 coins.", "Increase Mega Coin to 250 coins.",
				"Mega Coin fully upgraded!"
			}
		},
		{
			GameState.SaveKey.CoinMagnetLevel,
			new string[11]
			{
				"Enable the Coin Magnet.", "Make Coin Magnet last longer.", "Make Coin Magnet last longer.", "Make Coin Magnet last longer.", "Coin Magnet doubles coin value.", "Make Coin Magnet last longer.", "Make Coin Magnet last longer.", "Make Coin Magnet last longer.", "Make Coin Magnet last longer.", "Coin Magnet triples coin value.",
				"Coin Magnet fully upgraded!"
			}
		},
		{
			GameState.SaveKey.BoostLevel,
			new string[11]
			{
				"Enable the 240m Boost powerup.", "Increase Boost to 300m.", "Increase Boost to 360m.", "Increase Boost to 420m.", "Increase Boost to 480m.", "Increase Boost to 540m.", "Increase Boost to 600m.", "Increase Boost to 660m.", "Increase Boost to 720m.", "Increase Boost to 780m.",
				"Boost fully upgraded!"
			}
		},
		{
			GameState.SaveKey.CoinValueLevel,
			new string[11]
			{
				"Double Value coins after 1500m.", "Double Value coins after 1400m.", "Double Value coins after 1300m.", "Double Value coins after 1200m.", "Double Value coins after 1000m.", "Triple Value coins after 3000m.", "Triple Value coins after 2750m.", "Triple Value coins after 2500m.", "Triple Value coins after 2250m.", "Triple Value coins after 2000m.",
				"Coin Values fully upgraded!"
			}
		}
	};
	private static string[,] WallpaperURLS = new string[3, 4]
	{
		{ "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-beware.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-BG.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-Grizzly.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-logo.png" },
		{ "http://wallpapers.example/wallpapers/SR-wallpaper-ipad-beware.png", "http://wallpapers.example/wallpapers/SR-wallpaper-ipad-BG.png", "http://wallpapers.example/wallpapers/SR-wallpaper-ipad-Grizzly.png", "http://wallpapers.example/wallpapers/SR-wallpaper-ipad-logo.png" },
		{ "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-5-beware.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-5-BG.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-5-Grizzly.png", "http://wallpapers.example/wallpapers/SR-wallpaper-iphone-5-logo.png" }
	};
	/// <summary>
	/// Layout positions of the meter fills, captured in Start so that filled segments can be put
	/// back in place. The array length is taken as the number of upgrade levels. It is only set for
	/// powerups and stays null until Start runs.
	/// </summary>
	private Vector3[] fillPositions;
	/// <summary>
	/// Guards OnEnable: before Start, fillPositions is still null and the tap delegate is not yet
	/// attached, so redrawing then would fail for powerups.
	/// </summary>
	private bool hasBeenInitialized;
	public int SupplyDropWeight => Cost + SupplyDropWeightOffset;

	public static event ItemEventHandler CoinsUpdated;

	public static event ItemEventHandler GrubsUpdated;

	public static event ItemEventHandler ItemChanged;

	public static event ItemEventHandler NotEnoughCoins;

	public static event ItemEventHandler NotEnoughGrubs;

	public static event GearEventHandler GearSelected;

	public static event ItemEventHandler SupplyDropBought;

	public static event ItemEventHandler LevelBought;

	public static event ItemEventHandler DownloadingWallpaper;

	/// <summary>
	/// Each FireEvent method checks for subscribers first, because invoking a static event with no
	/// handlers is a null delegate call and throws NullReferenceException.
	/// </summary>
	public static void FireEventCoinsUpdated()
	{
		if (StoreItem.CoinsUpdated != null)
		{
			StoreItem.CoinsUpdated();
		}
	}

	public static void FireEventGrubsUpdated()
	{
		if (StoreItem.GrubsUpdated != null)
		{
			StoreItem.GrubsUpdated();
		}
	}

	public static void FireEventItemChanged()
	{
		if (StoreItem.ItemChanged != null)
		{
			StoreItem.ItemChanged();
		}
	}

	public static void FireEventNotEnoughCoins()
	{
		if (StoreItem.NotEnoughCoins != null)
		{
			StoreItem.NotEnoughCoins();
		}
	}

	public static void FireEventNotEnoughGrubs()
	{
		if (StoreItem.NotEnoughGrubs != null)
		{
			StoreItem.NotEnoughGrubs();
		}
	}

	public static void FireEventGearSelected(GameState.SaveKey saveKey)
	{
		if (StoreItem.GearSelected != null)
		{
			// Maps a gear save key to its Gear value assuming the gear keys are contiguous and the
			// first one, GearCoinCounter, maps to CoinCounter (1). Reordering the gear keys in
			// GameState.SaveKey breaks this mapping here and in UpdateButtonState.
			// LastGearSelected is only updated when someone is subscribed to GearSelected.
			Gear gear = (Gear)(saveKey - GameState.SaveKey.GearCoinCounter + 1);
			StoreItem.LastGearSelected = gear;
			StoreItem.GearSelected(gear);
		}
	}

	public static void FireEventSupplyDropBought()
	{
		if (StoreItem.SupplyDropBought != null)
		{
			StoreItem.SupplyDropBought();
		}
	}

	public static void FireEventLevelBought()
	{
		if (StoreItem.LevelBought != null)
		{
			StoreItem.LevelBought();
		}
	}

	public static void FireEventDownloadingWallpaper()
	{
		if (StoreItem.DownloadingWallpaper != null)
		{
			StoreItem.DownloadingWallpaper();
		}
	}

	/// <summary>
	/// Every enabled item listens to the shared ItemChanged event. Re-enabling the object redraws
	/// it, because purchases made while it was disabled were not seen.
	/// </summary>
	private void OnEnable()
	{
		StoreItem.ItemChanged += OnItemChanged;
		if (hasBeenInitialized)
		{
			UpdateButtonState();
		}
	}

	private void OnDisable()
	{
		StoreItem.ItemChanged -= OnItemChanged;
	}

	private void Start()
	{
		// Start expects a UIActionBtn somewhere under this object; without one, the next line
		// throws and the item never initializes.
		UIActionBtn actionButton = GetComponentInChildren<UIActionBtn>();
		actionButton.AddInputDelegate(OnInput);
		if (Type == ItemType.Powerup)
		{
			// Powerup price comes from the saved level, not from the Inspector value. For example,
			// a saved level of 2 gives Cost 2500.
			Cost = MeterCosts[GameState.Instance.GetInt(SaveKey)];
			fillPositions = new Vector3[MeterFills.Length];
			for (int i = 0; i < fillPositions.Length; i++)
			{
				fillPositions[i] = MeterFills[i].transform.localPosition;
			}
		}
		hasBeenInitialized = true;
		UpdateButtonState();
	}

	/// <summary>
	/// Owned items (counter 1) bring the long single bar forward to z -1 and push the split bar
	/// back to z -50. Unowned items show the split bar, with its coin and grub halves, at z -2.
	/// OnInput reads the split bar's z to decide which tap regions are live. Utilities keep
	/// whatever layout they already have.
	/// </summary>
	private void ShowCorrectButtons()
	{
		switch (Type)
		{
		case ItemType.Utility:
			break;
		case ItemType.Character:
		case ItemType.Gear:
		case ItemType.Flag:
			if (counter == 1)
			{
				LongBuyBar.transform.localPosition = new Vector3(LongBuyBar.transform.localPosition.x, LongBuyBar.transform.localPosition.y, -1f);
				SplitBuyBar.transform.localPosition = new Vector3(SplitBuyBar.transform.localPosition.x, SplitBuyBar.transform.localPosition.y, -50f);
			}
			else
			{
				LongBuyBar.transform.localPosition = new Vector3(LongBuyBar.transform.localPosition.x, LongBuyBar.transform.localPosition.y, -50f);
				SplitBuyBar.transform.localPosition = new Vector3(SplitBuyBar.transform.localPosition.x, SplitBuyBar.transform.localPosition.y, -2f);
			}
			break;
		}
	}

	private void UpdateButtonState()
	{
		switch (Type)
		{
		case ItemType.Powerup:
		{
			counter = GameState.Instance.GetInt(SaveKey);
			// Level n shows the description of the next upgrade; at the last level it shows the
			// fully-upgraded line.
			DescriptionText.Text = PowerUpDescriptions[SaveKey][counter];
			// fillPositions.Length serves as the maximum level: below it an upgrade is still on
			// sale, and at it the price text is pushed back to z 10.
			if (counter < fillPositions.Length)
			{
				UpgradeText.Text = "UPGRADE";
				PriceText.Text = MeterCosts[counter].ToString();
			}
			else
			{
				UpgradeText.Text = "FULLY UPGRADED";
				Vector3 pricePosition = PriceText.transform.localPosition;
				pricePosition.z = 10f;
				PriceText.transform.localPosition = pricePosition;
				// Checked here as well as on purchase, so the all-upgrades achievement is reported
				// again whenever a fully upgraded item is drawn.
				if (GameState.Instance.MegaCoinLevel == fillPositions.Length && GameState.Instance.CoinMagnetLevel == fillPositions.Length && GameState.Instance.BoostLevel == fillPositions.Length && GameState.Instance.CoinValueLevel == fillPositions.Length)
				{
					F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.Upgrade1", 1f);
				}
			}
			// Segments below the level stay at their cached positions and the rest move to z 10.
			// For example, level 3 keeps fills 0 to 2 in place and pushes fills 3 and up back.
			for (int i = 0; i < fillPositions.Length; i++)
			{
				if (i < counter)
				{
					MeterFills[i].transform.localPosition = fillPositions[i];
					continue;
				}
				Vector3 fillPosition = fillPositions[i];
				fillPosition.z = 10f;
				MeterFills[i].transform.localPosition = fillPosition;
			}
			break;
		}
		case ItemType.Utility:
			counter = GameState.Instance.GetInt(SaveKey);
			// Only a utility laid out without a split bar gets the SINGLE USE caption.
			if (!SplitBuyBar)
			{
				UpgradeText.Text = "SINGLE USE";
			}
			PriceText.Text = Cost.ToString();
			// For utilities the counter is the number owned, not a level, so it is shown as a
			// count.
			UtilityCountText.Text = counter.ToString();
			break;
		case ItemType.Character:
		{
			counter = (GameState.Instance.GetBool(SaveKey) ? 1 : 0);
			Vector3 equippedPosition = Vector3.zero;
			if (EquippedSprite != null)
			{
				equippedPosition = EquippedSprite.transform.localPosition;
			}
			if (counter == 1)
			{
				Vector3 pricePosition = PriceText.transform.localPosition;
				pricePosition.z = 10f;
				PriceText.transform.localPosition = pricePosition;
				// An owned character shows CURRENTLY ACTIVE when its index matches the saved
				// current character. The equipped marker comes forward to z -2 only in that case.
				int characterIndex = GameState.GetCharacterIndex(SaveKey);
				if (GameState.Instance.CurrentCharacter == characterIndex)
				{
					UpgradeText.Text = "CURRENTLY ACTIVE";
					equippedPosition.z = -2f;
				}
				else
				{
					UpgradeText.Text = "ACTIVATE";
					equippedPosition.z = 5f;
				}
			}
			else
			{
				UpgradeText.Text = "UNLOCK";
				PriceText.Text = Cost.ToString();
				equippedPosition.z = 5f;
			}
			if (EquippedSprite != null)
			{
				EquippedSprite.transform.localPosition = equippedPosition;
			}
			break;
		}
		case ItemType.Wallpaper:
			// Once bought, the wallpaper button turns into a download button, and the price is
			// pushed back.
			counter = (GameState.Instance.GetBool(SaveKey) ? 1 : 0);
			if (counter == 1)
			{
				UpgradeText.Text = "DOWNLOAD";
				Vector3 wallpaperPricePosition = PriceText.transform.localPosition;
				wallpaperPricePosition.z = 10f;
				PriceText.transform.localPosition = wallpaperPricePosition;
			}
			else
			{
				UpgradeText.Text = "UNLOCK";
				PriceText.Text = Cost.ToString();
			}
			break;
		case ItemType.Gear:
		{
			counter = (GameState.Instance.GetBool(SaveKey) ? 1 : 0);
			Vector3 equippedPosition = Vector3.zero;
			if (EquippedSprite != null)
			{
				equippedPosition = EquippedSprite.transform.localPosition;
			}
			if (counter == 1)
			{
				Vector3 pricePosition = PriceText.transform.localPosition;
				pricePosition.z = 10f;
				PriceText.transform.localPosition = pricePosition;
				// Uses the same save-key-to-Gear mapping as FireEventGearSelected, so the label
				// follows whether GameState reports that gear as equipped.
				Gear gear = (Gear)(SaveKey - GameState.SaveKey.GearCoinCounter + 1);
				if (GameState.Instance.IsGearEquipped(gear))
				{
					UpgradeText.Text = "UNEQUIP";
					equippedPosition.z = -2f;
				}
				else
				{
					UpgradeText.Text = "EQUIP";
					equippedPosition.z = 5f;
				}
			}
			else
			{
				UpgradeText.Text = "PURCHASE";
				equippedPosition.z = 5f;
				PriceText.Text = Cost.ToString();
			}
			if (EquippedSprite != null)
			{
				EquippedSprite.transform.localPosition = equippedPosition;
			}
			break;
		}
		case ItemType.Flag:
		{
			counter = (GameState.Instance.GetBool(SaveKey) ? 1 : 0);
			Vector3 equippedPosition = Vector3.zero;
			if (EquippedSprite != null)
			{
				equippedPosition = EquippedSprite.transform.localPosition;
			}
			if (counter == 1)
			{
				Vector3 pricePosition = PriceText.transform.localPosition;
				pricePosition.z = 10f;
				PriceText.transform.localPosition = pricePosition;
				// Flags are compared by save key: only the flag stored as CurrentFlag reads
				// EQUIPPED, and every other owned flag offers EQUIP.
				if (GameState.Instance.CurrentFlag == SaveKey)
				{
					UpgradeText.Text = "EQUIPPED";
					equippedPosition.z = -2f;
				}
				else
				{
					UpgradeText.Text = "EQUIP";
					equippedPosition.z = 5f;
				}
			}
			else
			{
				UpgradeText.Text = "PURCHASE";
				equippedPosition.z = 5f;
				PriceText.Text = Cost.ToString();
			}
			if (EquippedSprite != null)
			{
				EquippedSprite.transform.localPosition = equippedPosition;
			}
			break;
		}
		case ItemType.LevelUp:
			// MaxLevel is 75. At level 74, (74+1)/75 = 1.0, so Cost = 1 + 1 = 2; below about
			// level 37 the rounding gives 0, so Cost = 1. The price is therefore 1 or 2 grubs.
			if (GameState.Instance.CurrentLevel < GameState.MaxLevel)
			{
				float levelProgress = (float)(GameState.Instance.CurrentLevel + 1) / GameState.MaxLevel;
				Cost = 1 + Mathf.RoundToInt(levelProgress * 1f);
				UpgradeText.Text = "PURCHASE LEVEL";
				// The singular label is used when the price is one grub.
				string grubLabel = ((Cost <= 1) ? "GRUB" : "GRUBS");
				PriceText.Text = Cost + " " + grubLabel;
			}
			else
			{
				UpgradeText.Text = "MAX LEVEL";
				Vector3 maxLevelPricePosition = PriceText.transform.localPosition;
				maxLevelPricePosition.z = 10f;
				PriceText.transform.localPosition = maxLevelPricePosition;
			}
			break;
		case ItemType.SupplyDrop:
			// The supply drop price is fixed at one grub on every redraw, so whatever Cost was set
			// in the Inspector is overwritten before the first tap.
			Cost = 1;
			UpgradeText.Text = "GET ITEMS";
			PriceText.Text = Cost + " GRUB";
			break;
		}
		// Both bars must exist because ShowCorrectButtons moves both.
		if (SplitBuyBar && LongBuyBar)
		{
			ShowCorrectButtons();
		}
		// A GrubCost of 0 leaves the grub price text as laid out.
		if (GrubPriceText != null && GrubCost != 0)
		{
			GrubPriceText.Text = GrubCost.ToString();
		}
	}

	/// <summary>
	/// Only taps are handled. The tap's ray origin x selects the half of the split bar: taps
	/// between 0.3 and 0.86 are dropped while the split bar is forward, and taps beyond 0.86 pay
	/// with grubs when a split bar exists.
	/// </summary>
	public void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}
		bool _withCoins = true;
		// A split bar at z above -45 is the one ShowCorrectButtons puts forward at -2. When it
		// sits at -50 it is hidden, and middle taps go through.
		if (ptr.ray.origin.x > 0.3 && ptr.ray.origin.x < 0.86 && SplitBuyBar && SplitBuyBar.transform.localPosition.z > -45f)
		{
			return;
		}
		if (ptr.ray.origin.x > 0.86 && SplitBuyBar)
		{
			_withCoins = false;
		}
		switch (Type)
		{
		// Powerups and wallpapers always pay in coins, whichever half was tapped.
		case ItemType.Powerup:
			if (counter < fillPositions.Length)
			{
				if (GameState.Instance.Coins >= Cost)
				{
					// The level is saved and mirrored into the matching GameState property before
					// any achievement check, because those checks compare all four properties.
					counter++;
					GameState.Instance.SetInt(SaveKey, counter);
					AudioMgr.Instance.PlayAtVolume(SndBuy, 1f);
					switch (SaveKey)
					{
					case GameState.SaveKey.MegaCoinLevel:
						GameState.Instance.MegaCoinLevel = counter;
						break;
					case GameState.SaveKey.CoinMagnetLevel:
						GameState.Instance.CoinMagnetLevel = counter;
						break;
					case GameState.SaveKey.BoostLevel:
						GameState.Instance.BoostLevel = counter;
						break;
					case GameState.SaveKey.CoinValueLevel:
						GameState.Instance.CoinValueLevel = counter;
						break;
					}
					int meterLength = fillPositions.Length;
					// Reaching the last level reports the single-powerup achievement. If all four
					// powerups are now at the maximum, the all-upgrades achievement and objective
					// follow.
					if (counter == meterLength)
					{
						F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.Upgrade0", 1f);
						GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.Upgrade0, earned: true);
						if (GameState.Instance.MegaCoinLevel == meterLength && GameState.Instance.CoinMagnetLevel == meterLength && GameState.Instance.BoostLevel == meterLength && GameState.Instance.CoinValueLevel == meterLength)
						{
							F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.Upgrade1", 1f);
							GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.Upgrade1, earned: true);
						}
					}
					// The coins are deducted at the old price, and only then does Cost move to the
					// next tier. Reversing the order would charge the next tier's price.
					GameState.Instance.Coins -= Cost;
					Cost = MeterCosts[counter];
					FireEventCoinsUpdated();
				}
				else
				{
					FireEventNotEnoughCoins();
				}
			}
			break;
		case ItemType.Utility:
			buyItem(_withCoins);
			break;
		case ItemType.Character:
			// An unowned character is bought through buyItem; an owned one becomes the current
			// character and its mesh is reloaded.
			if (counter == 0)
			{
				buyItem(_withCoins);
			}
			else
			{
				Debug.Log("Character already purchased");
				int characterIndex = GameState.GetCharacterIndex(SaveKey);
				GameState.Instance.CurrentCharacter = characterIndex;
				StartCoroutine(LoadCharacter());
				// The extra voice clip plays only when the character index is 6.
				if (GameState.Instance.CurrentCharacter == 6)
				{
					AudioMgr.Instance.PlayAtVolume(VoSweet, 1f);
				}
				AudioMgr.Instance.PlayAtVolume(SndSelect, 1f);
				FireEventItemChanged();
			}
			break;
		case ItemType.Wallpaper:
			// Wallpapers are bought here rather than through buyItem. Buying starts a download at
			// once, and an owned wallpaper downloads again on each tap.
			if (counter == 0)
			{
				if (GameState.Instance.Coins >= Cost)
				{
					counter = 1;
					GameState.Instance.SetBool(SaveKey, value: true);
					GameState.Instance.Coins -= Cost;
					FireEventCoinsUpdated();
					AudioMgr.Instance.PlayAtVolume(SndBuy, 1f);
					DownloadWallpaper();
				}
				else
				{
					FireEventNotEnoughCoins();
				}
			}
			else
			{
				DownloadWallpaper();
			}
			break;
		case ItemType.Gear:
			if (counter == 0)
			{
				buyItem(_withCoins);
				break;
			}
			// Tapping owned gear does not change GameState here; it records the name and raises
			// GearSelected, and its listeners decide what happens.
			NameOfLastGearSelected = ItemName;
			FireEventGearSelected(SaveKey);
			FireEventItemChanged();
			break;
		case ItemType.Flag:
			if (counter == 0)
			{
				buyItem(_withCoins);
				break;
			}
			// Selecting an owned flag only stores it and raises ItemChanged, so every flag item
			// relabels itself.
			GameState.Instance.CurrentFlag = SaveKey;
			FireEventItemChanged();
			break;
		case ItemType.LevelUp:
			// A tap at max level is ignored silently; below it, a tap without enough grubs raises
			// NotEnoughGrubs instead.
			if (GameState.Instance.CurrentLevel < GameState.MaxLevel && GameState.Instance.GrubCount >= Cost)
			{
				GameState.Instance.CurrentLevel++;
				GameState.Instance.GrubCount -= Cost;
				AudioMgr.Instance.PlayAtVolume(SndGrubBuy, 1f);
				FireEventGrubsUpdated();
				FireEventItemChanged();
				FireEventLevelBought();
			}
			else if (GameState.Instance.CurrentLevel < GameState.MaxLevel)
			{
				FireEventNotEnoughGrubs();
			}
			break;
		case ItemType.SupplyDrop:
			if (GameState.Instance.GrubCount >= Cost)
			{
				// Each purchase adds one to the saved supply drop count.
				int supplyDropCount = GameState.Instance.GetInt(SaveKey) + 1;
				GameState.Instance.SetInt(SaveKey, supplyDropCount);
				// Listeners to SupplyDropBought run before the grubs are deducted, so at that
				// point they still see the old grub total.
				FireEventSupplyDropBought();
				GameState.Instance.GrubCount -= Cost;
				FireEventGrubsUpdated();
				AudioMgr.Instance.PlayAtVolume(SndGrubBuy, 1f);
			}
			else
			{
				FireEventNotEnoughGrubs();
			}
			break;
		}
		// Redraws after every handled tap, which also recomputes the LevelUp and SupplyDrop Cost
		// for the next tap.
		UpdateButtonState();
	}

	/// <summary>
	/// Shared purchase path for utilities, characters, gear and flags. It pays Cost in coins or
	/// GrubCost in grubs, records ownership, then runs per-type follow-up only if the payment went
	/// through.
	/// </summary>
	private void buyItem(bool _withCoins)
	{
		bool purchased = false;
		if (_withCoins)
		{
			if (GameState.Instance.Coins >= Cost)
			{
				// Utilities are consumables whose saved value is a count, so they increment.
				// Everything else is a one-time unlock stored as a bool.
				if (Type != ItemType.Utility)
				{
					counter = 1;
					GameState.Instance.SetBool(SaveKey, value: true);
				}
				else
				{
					counter++;
					GameState.Instance.SetInt(SaveKey, counter);
				}
				GameState.Instance.Coins -= Cost;
				FireEventCoinsUpdated();
				AudioMgr.Instance.PlayAtVolume(SndBuy, 1f);
				purchased = true;
			}
			else
			{
				FireEventNotEnoughCoins();
			}
		}
		else if (GameState.Instance.GrubCount >= GrubCost)
		{
			// Same bookkeeping as the coin branch, but charged in grubs at GrubCost.
			if (Type != ItemType.Utility)
			{
				counter = 1;
				GameState.Instance.SetBool(SaveKey, value: true);
			}
			else
			{
				counter++;
				GameState.Instance.SetInt(SaveKey, counter);
			}
			GameState.Instance.GrubCount -= GrubCost;
			FireEventGrubsUpdated();
			AudioMgr.Instance.PlayAtVolume(SndGrubBuy, 1f);
			purchased = true;
		}
		else
		{
			FireEventNotEnoughGrubs();
		}
		// A failed payment has already raised NotEnoughCoins or NotEnoughGrubs, so it skips all
		// follow-up, including ItemChanged.
		if (!purchased)
		{
			return;
		}
		switch (Type)
		{
		case ItemType.Gear:
		{
			NameOfLastGearSelected = ItemName;
			GameState.Instance.TotalGearBought++;
			// The gear notification is shown exactly when the running total reaches 3 and when it
			// reaches 6.
			if (GameState.Instance.TotalGearBought == 3 || GameState.Instance.TotalGearBought == 6)
			{
				GameState.Instance.DisplayInGameNotification(GameState.GameNotification.GearNote);
			}
			// Progress toward the first gear achievement is the bought count over 6, capped at 1.
			// For example, 4 pieces give about 0.67.
			float gearProgress = (float)GameState.Instance.TotalGearBought / 6f;
			if (gearProgress > 1f)
			{
				gearProgress = 1f;
			}
			F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.huntergatherer", gearProgress);
			if (GameState.Instance.TotalGearBought == 6)
			{
				GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.GearBought1, earned: true);
			}
			// The second achievement measures the same total against 12. For example, 6 pieces
			// give 0.5.
			gearProgress = (float)GameState.Instance.TotalGearBought / 12f;
			F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.superhuntergatherer", gearProgress);
			if (GameState.Instance.TotalGearBought == 12)
			{
				GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.GearBought2, earned: true);
			}
			// A newly bought gear item is raised through GearSelected at once, just as a tap on
			// owned gear is.
			FireEventGearSelected(SaveKey);
			break;
		}
		case ItemType.Flag:
			// A newly bought flag becomes the current flag straight away.
			GameState.Instance.CurrentFlag = SaveKey;
			break;
		case ItemType.Character:
		{
			int characterIndex = GameState.GetCharacterIndex(SaveKey);
			GameState.Instance.CurrentCharacter = characterIndex;
			StartCoroutine(LoadCharacter());
			if (GameState.Instance.CurrentCharacter == 6)
			{
				AudioMgr.Instance.PlayAtVolume(VoSweet, 1f);
			}
			break;
		}
		case ItemType.Utility:
			// Only Spirit of Adventure purchases count toward their achievement: progress is
			// purchases over 5, capped at 1, and the objective is earned on the fifth.
			if (SaveKey == GameState.SaveKey.SpiritOfAdventureCount)
			{
				GameState.Instance.TotalSoAsBought++;
				float spiritProgress = (float)GameState.Instance.TotalSoAsBought / 5f;
				if (spiritProgress > 1f)
				{
					spiritProgress = 1f;
				}
				F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.adventuresspirit", spiritProgress);
				if (GameState.Instance.TotalSoAsBought == 5)
				{
					GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.Consumables1, earned: true);
				}
			}
			break;
		}
		// Raised after all state changes, so every enabled item redraws with the final values.
		FireEventItemChanged();
	}

	/// <summary>
	/// Swaps the adventurer model for the current character. It detaches attached objects and
	/// destroys the old mesh, then points the prefab at the Resources asset named after the
	/// character index. For example, index 2 loads "AdventurerMesh-2".
	/// </summary>
	private IEnumerator LoadCharacter()
	{
		if (Adventurer.Instance.CurrentAdventurerMesh != null)
		{
			Adventurer.Instance.DetatchObjects();
			UnityEngine.Object.Destroy(Adventurer.Instance.CurrentAdventurerMesh.gameObject);
		}
		string prefabName = "AdventurerMesh-" + GameState.Instance.CurrentCharacter;
		Adventurer.Instance.AdventurerMeshPrefab = Resources.Load(prefabName) as GameObject;
		// Destroy takes effect at the end of the frame, so the coroutine waits a frame before
		// unloading unused assets. That lets the old mesh's resources count as unreferenced. It
		// waits another frame before forcing a garbage collection.
		yield return null;
		Resources.UnloadUnusedAssets();
		yield return null;
		GC.Collect();
	}

	private void DownloadWallpaper()
	{
		// Only the GameState.NOOK branch does anything here. It picks the resource name by
		// wallpaper save key, falling back to the first wallpaper's name, and runs the save as a
		// coroutine on this object.
		if (GameState.NOOK)
		{
			string wPath = "SR-wallpaper-nook-beware";
			switch (SaveKey)
			{
			case GameState.SaveKey.Wallpaper0:
				wPath = "SR-wallpaper-nook-beware";
				break;
			case GameState.SaveKey.Wallpaper1:
				wPath = "SR-wallpaper-nook-BG";
				break;
			case GameState.SaveKey.Wallpaper2:
				wPath = "SR-wallpaper-nook-Grizzly";
				break;
			case GameState.SaveKey.Wallpaper3:
				wPath = "SR-wallpaper-nook-logo";
				break;
			}
			FireEventDownloadingWallpaper();
			Debug.Log("Going to download: " + wPath);
			StartCoroutine(F84Wallpaper.SaveTextureToAndroid(wPath));
		}
	}

	/// <summary>
	/// Handler for the shared ItemChanged event; it redraws this item so that it reflects a change
	/// made by any other item.
	/// </summary>
	private void OnItemChanged()
	{
		UpdateButtonState();
	}
}
