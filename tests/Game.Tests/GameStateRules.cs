/*
 * Checks GameState's own rules inside the test process rather than through the host: how
 * objectives map onto save keys and in what order they come, how coin and grub tallies follow
 * changes, how gear slots are stored, and what a long absence pays. All tests act on the one
 * GameState.Instance and its prefs file, so they read counters first and assert on differences.
 * The assembly-wide attribute below turns off parallel test runs, so no two tests touch that
 * singleton or a shared file at once.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules the jobs rest on, through GameState itself, in this process: its save data goes to a
/// file of its own before the singleton is made.
/// </summary>
public class GameStateRules
{
	/// <summary>
	/// A static constructor runs before any member of the class is used, so the prefs path points
	/// at a new empty temp file before State first reads GameState.Instance.
	/// </summary>
	static GameStateRules()
	{
		PreviewLabs.PlayerPrefs.FilePath = Host.NewPrefsFile();
	}

	/// <summary>
	/// Every access goes through the singleton, so values saved by one test are still there in the
	/// next.
	/// </summary>
	static GameState State { get { return GameState.Instance; } }

	/// <summary>
	/// Objectives are numbered across two stretches of SaveKey. Earning the 23 keys from
	/// SingleScore0 moves the next objective to Consumables1. Earning Consumables2 through
	/// GearBought2 then leaves none of the 32.
	/// </summary>
	[Fact]
	public void ObjectiveIndexesMapBothRangesOfSaveKeys()
	{
		// The second range starts at Consumables1, far past SuperHeadStart in the enum.
		Assert.Equal(32, GameState.MaxObjectiveCount);
		Assert.Equal("BEAR CUB", State.GetObjectiveTitle(GameState.SaveKey.SingleScore0));
		Assert.Equal("SUPER POWER PARAGLIDE", State.GetObjectiveTitle(GameState.SaveKey.SuperHeadStart));
		Assert.Equal("ADVENTURE'S SPIRIT", State.GetObjectiveTitle(GameState.SaveKey.Consumables1));
		Assert.Equal("Collect 12 pieces of Survival Gear", State.GetObjectiveDescription(GameState.SaveKey.GearBought2));
		Assert.Equal(2, State.GetObjectiveIconIndex(GameState.SaveKey.DoubleJump1));

		for (int i = 0; i < 23; i++)
			State.SetIsObjectiveEarned((GameState.SaveKey)((int)GameState.SaveKey.SingleScore0 + i), true);
		// With the first 23 keys earned, the search skips the gap in the enum and lands on the
		// second stretch.
		Assert.Equal(GameState.SaveKey.Consumables1, State.GetNextObjective());

		// Earning writes through to the bool save key of the same name and adds the key to
		// ObjectivesLastEarned, as the next three asserts show.
		State.SetIsObjectiveEarned(GameState.SaveKey.Consumables1, true);
		Assert.True(State.GetIsObjectiveEarned(GameState.SaveKey.Consumables1));
		Assert.True(State.GetBool(GameState.SaveKey.Consumables1));
		Assert.Contains(GameState.SaveKey.Consumables1, State.ObjectivesLastEarned);
		Assert.Equal(GameState.SaveKey.Consumables2, State.GetNextObjective());

		for (int key = (int)GameState.SaveKey.Consumables2; key <= (int)GameState.SaveKey.GearBought2; key++)
			State.SetIsObjectiveEarned((GameState.SaveKey)key, true);
		Assert.Equal(GameState.SaveKey.ObjectiveNone, State.GetNextObjective());
	}

	/// <summary>
	/// The setters split a change by sign: +700 then -200 adds 700 to CoinsEarned and 200 to
	/// CoinsSpent. For grubs, +3 then -1 adds 3 to GrubsEarned and TotalGrubs and 1 to GrubsSpent.
	/// Baselines are read first because earlier tests may already have moved these tallies.
	/// </summary>
	[Fact]
	public void CoinsAndGrubsCountWhatIsEarnedAndSpent()
	{
		long coinsEarned = State.CoinsEarned, coinsSpent = State.CoinsSpent;
		int grubsEarned = State.GrubsEarned, grubsSpent = State.GrubsSpent, totalGrubs = State.TotalGrubs;

		State.Coins += 700;
		State.Coins -= 200;
		State.GrubCount += 3;
		State.GrubCount -= 1;

		Assert.Equal(coinsEarned + 700, State.CoinsEarned);
		Assert.Equal(coinsSpent + 200, State.CoinsSpent);
		Assert.Equal(grubsEarned + 3, State.GrubsEarned);
		Assert.Equal(grubsSpent + 1, State.GrubsSpent);
		Assert.Equal(totalGrubs + 3, State.TotalGrubs);
	}

	[Fact]
	public void GearSlotsAreSavedAndAskedByType()
	{
		// Slot 1's value is checked below as the int of the gear stored under CurrentGear1.
		State.SetGearAtIndex(0, StoreItem.Gear.Flare);
		State.SetGearAtIndex(1, StoreItem.Gear.Kayak);

		Assert.True(State.IsGearEquipped(StoreItem.Gear.Flare));
		Assert.True(State.IsGearEquipped(StoreItem.Gear.Kayak));
		Assert.False(State.IsGearEquipped(StoreItem.Gear.GPS));
		Assert.Equal((int)StoreItem.Gear.Kayak, State.GetInt(GameState.SaveKey.CurrentGear1));

		// Writing None to a slot unequips whatever it held.
		State.SetGearAtIndex(1, StoreItem.Gear.None);
		Assert.False(State.IsGearEquipped(StoreItem.Gear.Kayak));
	}

	/// <summary>
	/// Each row pairs hours away with the reward. At 30 hours nothing is paid, at 50 hours 500
	/// coins, and from 100 hours on the coins stay at 1500. At 150, 220 and 300 hours a hatchet, a
	/// resurrect and a grub are added in turn.
	/// </summary>
	[Theory]
	[InlineData(30, 0, 0, 0, 0)]
	[InlineData(50, 500, 0, 0, 0)]
	[InlineData(100, 1500, 0, 0, 0)]
	[InlineData(150, 1500, 1, 0, 0)]
	[InlineData(220, 1500, 1, 1, 0)]
	[InlineData(300, 1500, 1, 1, 1)]
	public void AbsenceRewardsGrowWithTheHoursAway(double hours, long coins, int hatchets, int choppers, int grubs)
	{
		long coinsBefore = State.Coins;
		int hatchetsBefore = State.HatchetCount, choppersBefore = State.ResurrectCount, grubsBefore = State.GrubCount;
		// The exit time is written in the current culture's DateTime format, set the given number
		// of hours before now.
		State.SetString(GameState.SaveKey.LastTimeExited, DateTime.Now.AddHours(-hours).ToString());

		State.CheckForNotification();

		Assert.Equal(coinsBefore + coins, State.Coins);
		Assert.Equal(hatchetsBefore + hatchets, State.HatchetCount);
		Assert.Equal(choppersBefore + choppers, State.ResurrectCount);
		Assert.Equal(grubsBefore + grubs, State.GrubCount);
		// Paying out clears LastTimeExited to an empty string.
		Assert.Equal(string.Empty, State.GetString(GameState.SaveKey.LastTimeExited));
	}
}
