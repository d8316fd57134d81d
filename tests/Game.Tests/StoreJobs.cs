/*
 * Drives the store, supply drop, Sherpa and coin-pack panels through a Host seeded from a prefs
 * file. Each step sends text commands and checks the printed scene dump, the host's output log, or
 * the prefs file read back once the host is disposed. Item cuts one object's line out of a dump,
 * so each assertion reads only that object's fields. Each job builds its own prefs.
 */
using System.IO;
using Xunit;
using Key = GameState.SaveKey;

/// <summary>The store's jobs through the host.</summary>
public class StoreJobs
{
	/// <summary>
	/// Finds the first "/field " segment and returns text from there to the next newline. If the
	/// field is absent it returns an empty string, so a Contains check fails instead of matching
	/// another object's line.
	/// </summary>
	static string Item(string shown, string field)
	{
		int at = shown.IndexOf("/" + field + " ");
		return at < 0 ? string.Empty : shown.Substring(at, shown.IndexOf('\n', at) - at);
	}

	[Fact]
	public void Job08_StoreUpgradesBuysEquipsAndSendsThePoorForMore()
	{
		// Prefs takes alternating keys and values. The mega coin starts at level 9, so one tap
		// fills it. The coins and grubs pay for the first purchases, but the later taps run short.
		string prefs = Host.Prefs(Key.Coins, 60000L, Key.GrubCount, 12, Key.MegaCoinLevel, 9, Key.CoinMagnetLevel, 10, Key.BoostLevel, 10, Key.CoinValueLevel, 10);
		using (Host host = new Host(prefs))
		{
			host.Run("bringin StorePanel");
			string mega = host.Run("tap MegaCoin", "show MegaCoin");
			Assert.Contains("text \"FULLY UPGRADED\"", Item(mega, "UpgradeText"));
			// After the tap, the tenth meter segment reports x 2.70.
			Assert.Contains("local (2.70, 0.00, -1.00)", Item(mega, "MeterFills9"));
			// Objectives earned by upgrading appear only in the output log, not in the panel dump.
			Assert.Contains("Objective Earned: Upgrade0", host.Output.ToString());
			Assert.Contains("Objective Earned: Upgrade1", host.Output.ToString());
			Assert.Contains("text \"1\"", Item(host.Run("tap Hercules", "show Hercules"), "UtilityCountText"));
			Assert.Contains("Runner is now AdventurerMesh-1", host.Run("tap Character1"));
			Assert.Contains("text \"CURRENTLY ACTIVE\"", Item(host.Run("show Character1"), "UpgradeText"));
			// Activating Character0 takes the active slot, so Character1 offers ACTIVATE again.
			Assert.Contains("text \"ACTIVATE\"", Item(host.Run("tap Character0", "show Character1"), "UpgradeText"));
			// Past x 0.86 on the split bar the gear is paid with grubs, then equipped.
			Assert.Contains("Equipped Flare in slot 0", host.Run("tap Flare 0.95"));
			// Kayak goes to slot 1 because Flare already holds slot 0.
			Assert.Contains("Equipped Kayak in slot 1", host.Run("tap Kayak"));
			Assert.Contains("Unequipped Flare", host.Run("tap Flare"));
			Assert.Contains("text \"EQUIP\"", Item(host.Run("show Flare"), "UpgradeText"));
			Assert.Contains("text \"EQUIPPED\"", Item(host.Run("tap FlagCanada", "show FlagCanada"), "UpgradeText"));
			Assert.Contains("text \"DOWNLOAD\"", Item(host.Run("tap Wallpaper0", "show Wallpaper0"), "UpgradeText"));
			// Leaving the store shows the equipped kayak's icon on the level select panel.
			Assert.Contains("GearIcon-Kayak local (1.00, -3.00, 0.00)", host.Run("send StorePanel OnBackPressed", "show LevelSelectPanel"));
			host.Run("bringin StorePanel");
			// Once the repeated SuperChopper taps can no longer be paid, the store opens
			// MoreCoinsPanel instead.
			Assert.Contains("[Panel] MoreCoinsPanel", host.Run("tap SuperChopper", "tap SuperChopper", "tap SuperChopper"));
			string grubs = host.Run("bringin StorePanel", "show GrubText");
			Assert.Contains("text \"2\"", grubs);
			// Two grubs are left, which is not enough for Character2 on the grub side of the bar,
			// so MoreCoinsPanel opens again.
			Assert.Contains("[Panel] MoreCoinsPanel", host.Run("tap Character2 0.95"));
			host.Run("pause");
		}
		string saved = File.ReadAllText(prefs);
		// Saved prefs lines hold the key number, type and value, separated by tabs.
		Assert.Contains((int)Key.GearFlare + "\tbool\tTrue", saved);

		// A second host reports itself as an Android device of model BNTV250. It checks that the
		// wallpaper download saves that device's own image name after two frames.
		using (Host nook = new Host(Host.Prefs(Key.Coins, 5000L), "UNITY_PLATFORM=Android", "ANDROID_MODEL=BNTV250"))
			Assert.Contains("[Wallpaper] saved SR-wallpaper-nook-beware", nook.Run("bringin StorePanel", "tap Wallpaper0", "frames 2"));
	}

	[Fact]
	public void Job09_TheSupplyDropSpinsStopsRewardsAndCloses()
	{
		// Three grubs pay for the drop. Afterwards the saved grub count is only held to between 2
		// and 9, since the reward may add grubs.
		string prefs = Host.Prefs(Key.GrubCount, 3);
		using (Host host = new Host(prefs))
		{
			host.Run("bringin StorePanel", "tap BuySupplyDrop", "frames 30");
			// At z -5 the drop is in view. After 150 more frames it is moved out to (1000, 1000,
			// 1000).
			Assert.Contains("SupplyDrop local (0.00, 0.00, -5.00)", host.Run("show SupplyDrop"));
			// After requestStop, the spin ends within 120 frames. It then logs the coins won, a
			// store item and the analytics event, whose currency may be coins, a grub or grubs.
			string stop = host.Run("send SupplyDrop requestStop", "frames 120");
			Assert.Matches("got [0-9]+ coins", stop);
			Assert.Contains("got store item", stop);
			Assert.Matches("\\[Flurry\\] OnSupplyDropBought \\{Currency Reward=[0-9]+ (Coins|Grubs?); Item Reward=", stop);
			Assert.Matches("RewardText local .* text \"You received ", host.Run("show RewardText"));
			Assert.Contains("SupplyDrop local (1000.00, 1000.00, 1000.00)", host.Run("frames 150", "show SupplyDrop"));
		}
		string saved = File.ReadAllText(prefs);
		Assert.Contains((int)Key.SupplyDropsBought + "\tint\t1", saved);
		Assert.Matches((int)Key.GrubCount + "\tint\t[2-9]", saved);
	}

	[Fact]
	public void Job10_TheSherpaRaisesTheLevelAndCountsUp()
	{
		// At level 40 the price shown is two grubs, which is exactly the seeded count.
		using (Host host = new Host(Host.Prefs(Key.GrubCount, 2, Key.CurrentLevel, 40)))
		{
			host.Run("bringin StorePanel");
			// Past level 37 a level costs two grubs.
			Assert.Contains("text \"2 GRUBS\"", Item(host.Run("show LevelUp"), "PriceText"));
			// The popup opens showing the old level 40 with a non-empty fact. Sixty frames later
			// it has counted up to 41.
			string shown = host.Run("tap LevelUp", "show SherpaPopup");
			Assert.Contains("SherpaPopup local (0.00, 0.00, -5.00)", shown);
			Assert.Contains("text \"40\"", Item(shown, "LevelText"));
			Assert.DoesNotContain("text \"\"", Item(shown, "FactText"));
			shown = host.Run("frames 60", "show SherpaPopup");
			Assert.Contains("text \"41\"", Item(shown, "LevelText"));
			// The background flashes white and gets its own material back.
			Assert.Contains("colour RGBA(0.000, 1.000, 0.000", Item(shown, "SherpaBackground"));
			// Using the Sherpa logs an analytics event carrying a running total of uses, here 1.
			Assert.Contains("[Flurry] OnSherpaUsed {", host.Output.ToString());
			Assert.Contains("Total Sherpa Uses=1", host.Output.ToString());
		}
	}

	[Fact]
	public void Job11_CoinPacksStayUnpaidAndLikesGiveCoinsOnce()
	{
		// Starting from 100 coins, the coin pack is never paid here. The processing overlay shows
		// at z -7 and is moved away after two frames.
		using (Host host = new Host(Host.Prefs(Key.Coins, 100L)))
		{
			host.Run("bringin MoreCoinsPanel", "frames 2");
			string tap = host.Run("tap CoinPack0", "show PurchaseProcessingGameObject");
			Assert.Contains("purchase com.f84games.survivalrun.newcoinpack0: not paid", tap);
			Assert.Contains("PurchaseProcessingGameObject local (0.00, 0.00, -7.00)", tap);
			Assert.Contains("PurchaseProcessingGameObject local (1110.00, 1110.00, -7.00)", host.Run("frames 2", "show PurchaseProcessingGameObject"));
			// The like link opens the game's page and raises the coins from 100 to 600, after
			// which its entry leaves the list.
			Assert.Contains("[OpenURL] http://www.game-page.example/", host.Run("tap LikeSurvivalRun"));
			string list = host.Run("show MoreCoinsPanel");
			Assert.Contains("CoinText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"600\"", list);
			Assert.DoesNotContain("MoreCoinsList/LikeSurvivalRun", list);
		}
		// A null prefs path starts from empty prefs. On this device model the list shows its own
		// like entries instead. Tapping both removes them along with the free-coins title.
		using (Host nook = new Host(null, "UNITY_PLATFORM=Android", "ANDROID_MODEL=BNTV250"))
		{
			Assert.Contains("MoreCoinsList/NookLikeSurvivalRun", nook.Run("bringin MoreCoinsPanel", "frames 2", "show MoreCoinsList"));
			nook.Run("tap NookLikeSurvivalRun", "tap NookLikeF84Games");
			string after = nook.Run("show MoreCoinsList");
			Assert.DoesNotContain("NookLike", after);
			Assert.DoesNotContain("FreeCoinsTitle", after);
		}
	}
}
