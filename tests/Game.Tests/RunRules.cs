/*
 * Checks the coin rules directly on CollectibleSpawner and Collectible, without a host. The tier a
 * coin gets comes from its value level and the distance run, and a running magnet multiplies a
 * coin's value.
 */
using Xunit;

/// <summary>The coin rules the run rests on, on the classes themselves.</summary>
public class RunRules
{
	[Theory]
	[InlineData(0, 100000, 1)]
	[InlineData(1, 1500, 1)]
	[InlineData(1, 1501, 2)]
	[InlineData(6, 2999, 2)]
	[InlineData(6, 3001, 3)]
	[InlineData(10, 2001, 3)]
	public void CoinValueTiersFollowTheStoreTexts(int coinValueLevel, long distance, int tier)
	{
		// The rows trace the thresholds. Level 1 reaches tier 2 only past 1500. Level 6 reaches
		// tier 3 at 3001 but not at 2999. Level 10 reaches it at 2001. Level 0 stays at tier 1
		// even at 100000.
		Assert.Equal(tier, CollectibleSpawner.GetColorCount(coinValueLevel, distance));
	}

	[Fact]
	public void ARunningMagnetOfLevelFiveDoublesAndOfTenTriplesTheCoin()
	{
		// CurrentColorCount is static and shared, so it is set to 2 for these checks and put back
		// to 1 afterwards.
		CollectibleSpawner.CurrentColorCount = 2;
		Assert.Equal(2, Collectible.Value(true, 4));
		// With tier 2, magnet level 4 gives 2, level 5 gives 4 and level 10 gives 6. Without a
		// running magnet, level 10 still gives 2.
		Assert.Equal(4, Collectible.Value(true, 5));
		Assert.Equal(6, Collectible.Value(true, 10));
		Assert.Equal(2, Collectible.Value(false, 10));
		CollectibleSpawner.CurrentColorCount = 1;
	}
}
