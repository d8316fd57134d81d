/*
 * Builds the two store panels onto the placeholder panel transforms by attaching components and
 * wiring each scroll-list entry to an item by its index. The StorePanel list comes from the Items
 * table, and the MoreCoinsPanel list comes from the purchase-type enum. The supply-drop reels and
 * the like buttons keep references to those finished lists, so each list must exist before
 * anything that reads it. Build runs BuildStore first, then the more-coins panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Item = StoreItem.ItemType;
using Key = GameState.SaveKey;

/// <summary>
/// The store panels: StorePanel and MoreCoinsPanel with its coin and grub packs, like items and
/// the Nook like buttons.
/// </summary>
public static class Store
{
	public static void Build(Dictionary<string, Transform> panels)
	{
		BuildStore(panels["StorePanel"]);

		Transform moreCoins = panels["MoreCoinsPanel"];
		MoreCoinsPanel panel = moreCoins.gameObject.AddComponent<MoreCoinsPanel>();
		List<string> names = new List<string>();
		// Names come from Enum.GetValues, which orders members by value, so names[i] is the member
		// with the i-th smallest value.
		foreach (MoreCoinsItem.PurchaseType type in System.Enum.GetValues(typeof(MoreCoinsItem.PurchaseType)))
			names.Add(type.ToString());
		panel.ScrollList = MenuPanels.List("MoreCoinsList", moreCoins, names.ToArray());
		panel.ItemGameObjects = new GameObject[names.Count];
		for (int i = 0; i < names.Count; i++)
		{
			GameObject itemObject = panel.ScrollList.sceneItems[i];
			MoreCoinsItem item = itemObject.AddComponent<MoreCoinsItem>();
			// The cast matches names[i] only while the enum's values run 0, 1, 2 and so on with no
			// gaps, because index i is taken as the value itself.
			item.Type = (MoreCoinsItem.PurchaseType)i;
			// The currency is chosen by name alone: a member whose name begins with "Grub" is a
			// grub pack, and every other member is a coin pack.
			item.currencyType = names[i].StartsWith("Grub") ? MoreCoinsItem.CurrencyType.Grubs : MoreCoinsItem.CurrencyType.Coins;
			panel.ItemGameObjects[i] = Blank.Button("Button", itemObject.transform).gameObject;
		}
		// The panel scrolls to the list entry at CoinPack0's index, which is also its enum value
		// under the same 0-based rule.
		panel.CoinsScrollToItem = panel.ScrollList.sceneItems[(int)MoreCoinsItem.PurchaseType.CoinPack0].GetComponent<UIListItemContainer>();
		// Fill runs before the loop below reads panel.CoinText, so each link button copies
		// whatever the panel holds after filling.
		Blank.Fill(panel);

		GameObject freeCoinsTitle = Blank.Object("FreeCoinsTitle", moreCoins);
		freeCoinsTitle.AddComponent<UIListItemContainer>();
		// The title link reuses the FreeCoinsTitle object made above, and the other two links each
		// get a new object named "NookLike" followed by the link type.
		foreach (NookFacebookBtn.LinkType link in new[] { NookFacebookBtn.LinkType.FreeCoinsTitle, NookFacebookBtn.LinkType.SurvivalRun, NookFacebookBtn.LinkType.F84Games })
		{
			GameObject go = link == NookFacebookBtn.LinkType.FreeCoinsTitle ? freeCoinsTitle : Blank.Object("NookLike" + link, moreCoins);
			// The title object already got a UIListItemContainer above, so this check keeps it
			// from getting a second one.
			if (go.GetComponent<UIListItemContainer>() == null)
				go.AddComponent<UIListItemContainer>();
			NookFacebookBtn nook = go.AddComponent<NookFacebookBtn>();
			nook.linkType = link;
			nook.storeList = panel.ScrollList;
			nook.CoinText = panel.CoinText;
			nook.FreeCoinsTitleObject = freeCoinsTitle;
			nook.facebookBtn = Blank.Button("Button", go.transform);
		}
	}

	// Name on the list, name in the game, type, save key, coin price, grub price.
	static readonly object[][] Items =
	{
		new object[] { "MegaCoin", "Mega Coin", Item.Powerup, Key.MegaCoinLevel, 0, 0 },
		new object[] { "CoinMagnet", "Coin Magnet", Item.Powerup, Key.CoinMagnetLevel, 0, 0 },
		new object[] { "Boost", "Boost", Item.Powerup, Key.BoostLevel, 0, 0 },
		new object[] { "CoinValue", "Coin Value", Item.Powerup, Key.CoinValueLevel, 0, 0 },
		new object[] { "Chopper", "Rescue Chopper", Item.Utility, Key.ResurrectCount, 1500, 1 },
		new object[] { "SuperChopper", "Super Chopper", Item.Utility, Key.SuperChopperCount, 5000, 0 },
		new object[] { "Paraglider", "Paraglider", Item.Utility, Key.HeadStartCount, 2000, 0 },
		new object[] { "SuperParaglider", "Super Paraglider", Item.Utility, Key.SuperHeadStartCount, 6000, 0 },
		new object[] { "SpiritOfAdventure", "Spirit of Adventure", Item.Utility, Key.SpiritOfAdventureCount, 3000, 0 },
		new object[] { "Hercules", "Hercules Beetle", Item.Utility, Key.HerculesCount, 2500, 0 },
		new object[] { "Hatchet", "Hatchet", Item.Utility, Key.HatchetCount, 2500, 0 },
		new object[] { "Character0", "Ranger", Item.Character, Key.Character0, 0, 0 },
		new object[] { "Character1", "Explorer", Item.Character, Key.Character1, 10000, 5 },
		new object[] { "Character2", "Mountaineer", Item.Character, Key.Character2, 20000, 8 },
		new object[] { "Wallpaper0", "Beware", Item.Wallpaper, Key.Wallpaper0, 1000, 0 },
		new object[] { "Wallpaper1", "Background", Item.Wallpaper, Key.Wallpaper1, 1000, 0 },
		new object[] { "CoinCounter", "Coin Counter", Item.Gear, Key.GearCoinCounter, 15000, 10 },
		new object[] { "ConstructionHat", "Construction Hat", Item.Gear, Key.GearConstructionHat, 15000, 10 },
		new object[] { "HikingBoots", "Hiking Boots", Item.Gear, Key.GearHikingBoots, 15000, 10 },
		new object[] { "Toboggan", "Toboggan", Item.Gear, Key.GearToboggan, 15000, 10 },
		new object[] { "Flare", "Flare", Item.Gear, Key.GearFlare, 15000, 10 },
		new object[] { "GPS", "GPS", Item.Gear, Key.GearGPS, 15000, 10 },
		new object[] { "MiningCart", "Mining Cart", Item.Gear, Key.GearMiningCart, 15000, 10 },
		new object[] { "Kayak", "Kayak", Item.Gear, Key.GearKayak, 15000, 10 },
		new object[] { "TreasureMap", "Treasure Map", Item.Gear, Key.GearTreasureMap, 15000, 10 },
		new object[] { "MarathonNumber", "Marathon Number", Item.Gear, Key.GearMarathonNumber, 15000, 10 },
		new object[] { "RocketShoes", "Rocket Shoes", Item.Gear, Key.GearRocketShoes, 15000, 10 },
		new object[] { "SquirrelSuit", "Squirrel Suit", Item.Gear, Key.GearSquirrelSuit, 15000, 10 },
		new object[] { "FlagDefault", "Survival", Item.Flag, Key.FlagDefault, 0, 0 },
		new object[] { "FlagCanada", "Canada", Item.Flag, Key.FlagCanada, 2500, 2 },
		new object[] { "FlagUK", "UK", Item.Flag, Key.FlagUK, 2500, 2 },
		new object[] { "LevelUp", "Sherpa", Item.LevelUp, Key.CurrentLevel, 0, 0 },
		new object[] { "BuySupplyDrop", "Supply Drop", Item.SupplyDrop, Key.SupplyDropsBought, 0, 0 }
	};

	/// <summary>
	/// Each Items row becomes one list entry with a StoreItem. The columns are read by position, so
	/// a row must keep the order and types given above the table or the casts below throw.
	/// </summary>
	static void BuildStore(Transform panelTransform)
	{
		StorePanel store = panelTransform.gameObject.AddComponent<StorePanel>();
		List<string> names = new List<string>();
		foreach (object[] item in Items)
			names.Add((string)item[0]);
		store.ScrollList = MenuPanels.List("StoreList", panelTransform, names.ToArray());
		for (int i = 0; i < Items.Length; i++)
		{
			object[] spec = Items[i];
			StoreItem item = store.ScrollList.sceneItems[i].AddComponent<StoreItem>();
			item.ItemName = (string)spec[1];
			item.Type = (Item)spec[2];
			item.SaveKey = (Key)spec[3];
			item.Cost = (int)spec[4];
			item.GrubCost = (int)spec[5];
			Blank.Button("Button", item.transform);
			// Rows with a grub price get the split bar, the long bar and a grub price text. For
			// example, Chopper (grub price 1) gets all three, and SuperChopper (grub price 0) gets
			// none.
			bool hasBars = item.GrubCost > 0;
			// Only characters, gear and flags get an EquippedSprite, since only those can be
			// equipped.
			bool isOwned = item.Type == Item.Character || item.Type == Item.Gear || item.Type == Item.Flag;
			// Fill takes name and count pairs: ten meter fills for each power-up and none for the
			// rest, plus the bars and sprite chosen above.
			Blank.Fill(item, "MeterFills", item.Type == Item.Powerup ? 10 : 0, "SplitBuyBar", hasBars ? 1 : 0, "LongBuyBar", hasBars ? 1 : 0,
				"EquippedSprite", isOwned ? 1 : 0, "GrubPriceText", hasBars ? 1 : 0);
			item.Icon.AddComponent<Sprite>();
			// The fills sit 0.3 apart from x = 0, so the tenth fill is at x = 2.7, and z = -1
			// places them in front of the item.
			for (int fill = 0; fill < item.MeterFills.Length; fill++)
				item.MeterFills[fill].transform.localPosition = new Vector3(0.3f * fill, 0f, -1f);
		}
		// The gear scroll target is the first Gear row, CoinCounter, at index 16. If that name is
		// renamed or removed, IndexOf returns -1 and the lookup fails.
		store.GearScrollToItem = store.ScrollList.sceneItems[names.IndexOf("CoinCounter")].GetComponent<UIListItemContainer>();

		// The supply drop: a currency reel and a store-item reel that fills itself from the list.
		GameObject supplyDrop = Blank.Object("SupplyDrop", panelTransform);
		SpriteText rewardText = Blank.Text("RewardText", supplyDrop.transform, "Tap to stop!");
		Camera maskCamera = Blank.With<Camera>("MaskCamera", supplyDrop.transform);
		// Both slots live on the same SupplyDrop object and share the store list, reward text and
		// mask camera. The currency reel sits at x = -1.5 and the item reel at x = 1.5.
		foreach (SupplyDropSlot.SlotType type in new[] { SupplyDropSlot.SlotType.Currency, SupplyDropSlot.SlotType.StoreItems })
		{
			SupplyDropSlot slot = supplyDrop.AddComponent<SupplyDropSlot>();
			slot.Type = type;
			slot.SlotItemPosition = Blank.Object(type + "Reel", supplyDrop.transform, type == SupplyDropSlot.SlotType.Currency ? -1.5f : 1.5f, 0f, 0f).transform;
			slot.StoreScrollList = store.ScrollList;
			slot.RewardText = rewardText;
			slot.maskCameraReference = maskCamera;
			slot.slotMasks = new[] { Blank.Object(type + "Mask", supplyDrop.transform) };
			slot.spinSpeed = 0.5f;
			slot.spinDecrement = 0.1f;
			slot.timeAfterTapUntilStop = 0.5f;
			slot.waitTimeBeforeSlowdown = 0.25f;
			slot.tickAudioClip = new AudioClip { name = "Tick" };
			slot.currencyAudioClip = new AudioClip { name = "Currency" };
			slot.gearAudioClip = new AudioClip { name = "Gear" };
			if (type == SupplyDropSlot.SlotType.Currency)
			{
				// An amount under 10 counts as grubs. So 500, 1000 and 2500 become "Coins500",
				// "Coins1000" and "Coins2500", and 1 and 3 become "Grubs1" and "Grubs3".
				foreach (int amount in new[] { 500, 1000, 2500, 1, 3 })
				{
					bool grubs = amount < 10;
					SupplyDropSlotItem currency = Blank.With<SupplyDropSlotItem>((grubs ? "Grubs" : "Coins") + amount, slot.SlotItemPosition);
					currency.genericType = SupplyDropSlotItem.ItemType.Currency;
					currency.currencyAmount = amount;
					currency.currencyType = grubs ? SupplyDropSlotItem.CurrencyType.Grubs : SupplyDropSlotItem.CurrencyType.Coins;
					currency.gameObject.AddComponent<Sprite>();
					slot.slotItemList.Add(currency.gameObject);
				}
			}
		}
		store.SupplyDrop = supplyDrop;

		SherpaPopup sherpa = Blank.With<SherpaPopup>("SherpaPopup", panelTransform);
		sherpa.Sherpa = Blank.Object("Sherpa", sherpa.transform);
		sherpa.Sherpa.AddComponent<MeshRenderer>().material.color = Color.red;
		sherpa.SherpaBackground = Blank.Object("SherpaBackground", sherpa.transform);
		sherpa.SherpaBackground.AddComponent<MeshRenderer>().material.color = Color.green;
		Blank.Fill(sherpa);
		store.SherpaPopup = sherpa;
		// The store is filled only after SupplyDrop and SherpaPopup are assigned, so filling works
		// on a panel that already has them.
		Blank.Fill(store);
		foreach (string button in new[] { "BackButton", "MoreCoinsButton" })
			Blank.Button(button, panelTransform);
	}
}
