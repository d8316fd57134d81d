using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 11's paid path: only a test's own call makes the billing stand-in answer paid, so this one
/// runs the host's scene in this process.
/// </summary>
public class PaidPurchase
{
	[Fact]
	public void Job11_APaidPackBringsItsCoinsAndGrubs()
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			PreviewLabs.PlayerPrefs.FilePath = Host.NewPrefsFile();
			Program.Start();
			IABAndroid.AnswersPaid = true;
			long coins = GameState.Instance.Coins;
			int grubs = GameState.Instance.GrubCount;
			int purchases = GameState.Instance.TotalIAPs;
			Program.Execute("bringin MoreCoinsPanel");
			Program.Execute("frames 2");
			Program.Execute("tap CoinPack1");
			Program.Execute("frames 2");
			// A second pack waits until the first is answered.
			Program.Execute("tap GrubPack0");
			Program.Execute("frames 2");
			Assert.Equal(coins + 75000, GameState.Instance.Coins);
			Assert.Equal(grubs + 2, GameState.Instance.GrubCount);
			Assert.Equal(purchases + 2, GameState.Instance.TotalIAPs);
			Assert.Contains("[Flurry] OnStorePurchase {Product Bought=com.f84games.survivalrun.newcoinpack1", printed.ToString());
		}
		finally
		{
			IABAndroid.AnswersPaid = false;
			Console.SetOut(console);
		}
	}
}
