/*
 * Drives each menu feature through a separate host process that is seeded with a prefs file from
 * Host.Prefs and with environment settings: platform, device model, screen size or web host
 * address. It then asserts on the lines that the show, send and other commands print. Several
 * tests reopen the prefs file after the host is disposed, to check what the game wrote on the way
 * out. VersionServer takes the place of the version check's web host on loopback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Key = GameState.SaveKey;

/// <summary>The menu jobs, each run through the host as a player would.</summary>
public class MenuJobs
{
	// A loopback web server: answers every request with this text and records the paths asked.
	public sealed class VersionServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;
		/// <summary>
		/// The queue is concurrent because the listener thread writes to it while a test may read
		/// it.
		/// </summary>
		public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();

		public VersionServer(string answer)
		{
			// Binding to port 0 makes the system pick a free port. It is read and then released so
			// HttpListener can take it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			// The background thread loops on GetContext, recording each request's path and query
			// and answering with the same UTF-8 body. Closing the listener in Dispose makes
			// GetContext throw, and the empty catch ends the loop. IsBackground keeps the thread
			// from holding the test process open.
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = listener.GetContext();
						Requests.Enqueue(context.Request.Url.PathAndQuery);
						byte[] body = Encoding.UTF8.GetBytes(answer);
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	[Fact]
	public void Job01_StartPlaysTheIntroAsksForARatingChecksTheVersionAndRewardsAnAbsence()
	{
		// A launch with an exit 50 hours back pays the 500 coins that the stats panel shows below,
		// and this start also brings the rate prompt.
		string prefs = Host.Prefs(Key.AppStarts, 9, Key.LaunchCount, 2, Key.LastTimeExited, DateTime.Now.AddHours(-50).ToString(), Key.MusicVolume, 0.5f);
		// The server answers 1.3.0, which differs from the v1.2.0 shown in the options, so the
		// notification's header opens with "Your Version of".
		using (VersionServer server = new VersionServer("1.3.0"))
		using (Host host = new Host(prefs, "WWW_HOST=" + server.Url))
		{
			Assert.Contains("[RateOurApp] prompt for ", host.Output.ToString());
			// The saved music volume of 0.5 shows as 0.50 on the music player and 0.25 on the menu
			// loop.
			Assert.Contains("audio Set1 volume 0.50", host.Run("show Music Player"));
			Assert.Contains("audio MenuLoop volume 0.25 playing", host.Run("show AudioListener"));
			Assert.Contains("InGameNotification/headerText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"Your Version of ", host.Run("show InGameNotification"));
			Assert.Contains("Logo local (0.00, 10.00, 0.00)", host.Run("show Logo"));
			// The logo starts at y 10 and sits at y 3 after 60 frames.
			Assert.Contains("Logo local (0.00, 3.00, 0.00)", host.Run("frames 60", "show Logo"));
			host.Run("rate later");
			Assert.Contains("[WebView] http://www.game-site.example/more_games.php", host.Run("send MainMenuPanel OnMoreGamesPressed"));
			Assert.Contains("CurrentCoinsText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"500\"", host.Run("bringin StatsPanel", "show StatsPanel"));
			host.Run("pause");
		}
		string saved = File.ReadAllText(prefs);
		// Putting the rating off saves a target launch count of 5.
		Assert.Contains((int)Key.TargetLaunchCountForRate + "\tint\t5", saved);
		// Only the first six characters of today's DateTime string are compared, so the check does
		// not hang on the exact time of exit.
		Assert.Contains((int)Key.LastTimeExited + "\tstring\t" + DateTime.Now.ToString().Substring(0, 6), saved);

		// When the server answers the shown version, the notification stays parked at (1000, 1000,
		// 1000).
		string current = Host.Prefs(Key.AppStarts, 19);
		using (VersionServer server = new VersionServer("1.2.0"))
		using (Host host = new Host(current, "WWW_HOST=" + server.Url))
		{
			Assert.Contains("InGameNotification local (1000.00, 1000.00, 1000.00)", host.Run("show InGameNotification"));
			Assert.Contains("[OpenURL] itms-apps://", host.Run("rate yes"));
		}
		// Agreeing to rate opens the store link and saves the target as 0.
		Assert.Contains((int)Key.TargetLaunchCountForRate + "\tint\t0", File.ReadAllText(current));

		// No server: the check fails quietly.
		string closed;
		// Disposing the server at once leaves a URL with nothing listening, so the host's request
		// fails.
		using (VersionServer gone = new VersionServer(""))
			closed = gone.Url;
		using (Host host = new Host(Host.Prefs(Key.AppStarts, 39), "WWW_HOST=" + closed))
			Assert.Contains("InGameNotification local (1000.00, 1000.00, 1000.00)", host.Run("show InGameNotification"));
	}

	[Fact]
	public void Job02_LevelSelectShowsTheHighScoreTheGearAndThePages()
	{
		// The high score is saved as a long and prints with a thousands separator.
		using (Host host = new Host(Host.Prefs(Key.HighestScore, 12345L, Key.CurrentGear0, (int)StoreItem.Gear.Flare)))
		{
			string shown = host.Run("send MainMenuPanel OnPlayPressed", "show LevelSelectPanel");
			Assert.Contains("HighScoreText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"12,345\"", shown);
			Assert.Contains("GearIcon-Flare local (-1.00, -3.00, 0.00)", shown);
			// Slot 0 holds the Flare, so its question icon is moved off to x 1000. The empty slot
			// 1 shows its own question icon.
			Assert.Contains("QuestionIcons0 local (1000.00, 0.00, 0.00)", shown);
			Assert.Contains("QuestionIcons1 local (1.00, -3.00, 0.00)", shown);
			// The right arrow brings the left button to full white, and the left arrow dims it
			// again.
			Assert.Contains("LeftButtonMeshRenderer local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) colour RGBA(1.000, 1.000, 1.000, 1.000)", host.Run("send LevelSelectPanel OnRightArrowTapped", "show LeftButtonMeshRenderer"));
			Assert.Contains("LeftButtonMeshRenderer local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) colour RGBA(0.118", host.Run("send LevelSelectPanel OnLeftArrowTapped", "show LeftButtonMeshRenderer"));
			Assert.Contains("[Panel] StorePanel", host.Run("send LevelSelectPanel OnGearPressed"));
		}
		// With this platform and model, the level pages hold Page0 only.
		using (Host nook = new Host(null, "UNITY_PLATFORM=Android", "ANDROID_MODEL=BNTV250"))
		{
			string pages = nook.Run("send MainMenuPanel OnPlayPressed", "show LevelPages");
			Assert.Contains("LevelPages/Page0", pages);
			Assert.DoesNotContain("Page1", pages);
		}
	}

	[Fact]
	public void Job07_ObjectivesListsAllWithTheEarnedIcons()
	{
		using (Host host = new Host(Host.Prefs(Key.SingleScore0, true)))
		{
			string list = host.Run("bringin ObjectivesPanel", "show ObjectivesList");
			// Split gives one more piece than there are matches, hence the -1: all 32 objectives
			// are listed.
			Assert.Equal(32, list.Split("ObjectiveItem(Clone)/TitleText").Length - 1);
			Assert.Contains("text \"BEAR CUB\"", list);
			Assert.Contains("text \"Get saved by the Super Rescue Chopper\"", list);
			// Bear cub is earned: its own icon (1) shows; the others show the blank icon (0).
			int bearCub = list.IndexOf("BEAR CUB");
			int koala = list.IndexOf("KOALA BEAR");
			// The slice from BEAR CUB to KOALA BEAR holds only the first item's lines. For the
			// second item, a fixed 600 characters after its title must reach its icon line.
			Assert.Contains("Icons1 local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00)", list.Substring(bearCub, koala - bearCub));
			Assert.Contains("Icons0 local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00)", list.Substring(koala, 600));
			Assert.Contains("[Panel] LevelSelectPanel", host.Run("send ObjectivesPanel OnBackPressed"));
		}
	}

	[Fact]
	public void Job12_OptionsSetVolumesAndSensitivityFromTheSliderAndFlipTheToggles()
	{
		string prefs = Host.Prefs();
		using (Host host = new Host(prefs))
		{
			// The panel is brought in and runs two frames before it is shown.
			string options = host.Run("bringin OptionsPanel", "frames 2", "show OptionsPanel");
			Assert.Matches("VersionText local .* text \".*: v1\\.2\\.0\"", options);
			Assert.Contains("OptionsList/GameCenterOption", options);
			Assert.Contains("ZenModeOnGameObject (inactive)", host.Run("show ZenModeOnGameObject"));
			// Pointer x sets each slider: 300 gives music about 0.477, 0 gives sound 0 (its slider
			// then at x -0.40), and 640 gives sensitivity 1, as the saved file shows.
			host.Run("pointer 300 100", "send OptionsPanel OnMusicMoved", "pointer 0 100", "send OptionsPanel OnSoundMoved", "pointer 640 100", "send OptionsPanel OnSensitivityMoved", "send OptionsPanel OnZenModePressed");
			Assert.DoesNotContain("(inactive)", host.Run("show ZenModeOnGameObject"));
			Assert.Contains("SoundSliderTransform local (-0.40, 0.00, 0.00)", host.Run("show SoundSliderTransform"));
			host.Run("send OptionsPanel OnBackPressed");
		}
		string saved = File.ReadAllText(prefs);
		Assert.Contains((int)Key.MusicVolume + "\tfloat\t0.477", saved);
		// The trailing newline makes 0 and 1 exact matches rather than prefixes of longer numbers.
		Assert.Contains((int)Key.SoundVolume + "\tfloat\t0\n", saved);
		Assert.Contains((int)Key.Sensitivity + "\tfloat\t1\n", saved);
		Assert.Contains((int)Key.ZenModeActive + "\tbool\tTrue", saved);

		// On Android the options list has no GameCenterOption.
		using (Host android = new Host(null, "UNITY_PLATFORM=Android"))
			Assert.DoesNotContain("GameCenterOption", android.Run("show OptionsList"));
	}

	[Fact]
	public void Job13_StatsShowEveryFigureAndTheLevelMeter()
	{
		using (Host host = new Host(Host.Prefs(Key.Coins, 2500L, Key.GrubCount, 3, Key.CurrentLevel, 2, Key.DistanceInCurrentLevel, 504L, Key.LongestRun, 900L, Key.TotalGames, 7)))
		{
			string stats = host.Run("bringin StatsPanel", "show StatsPanel");
			Assert.Contains("CurrentCoinsText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"2,500\"", stats);
			Assert.Contains("CurrentGrubsText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"3\"", stats);
			// At level 2 the multiplier text reads 2.
			Assert.Contains("MultiplierText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"2\"", stats);
			Assert.Contains("LongestRunText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"900 m\"", stats);
			Assert.Contains("TotalGamesText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"7\"", stats);
			// Level 2 needs 2^3 + 500 x 2 = 1008 m; 504 m is halfway along the hill.
			Assert.Contains("NextLevelDistanceText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"504 m\"", stats);
			Assert.Contains("GryllsGameObject local (-29.88, -0.39, 0.00)", stats);
		}
		// At level 75 the multiplier reads "75 MAX".
		using (Host host = new Host(Host.Prefs(Key.CurrentLevel, 75)))
			Assert.Contains("MultiplierText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"75 MAX\"", host.Run("bringin StatsPanel", "show MultiplierText"));
	}

	[Fact]
	public void Job14_NotificationsShowTheirTextsAndButtonsAndAreDismissedOrTweeted()
	{
		// At 14 app starts the notification offers free coins with its normal buttons, and the
		// tweet buttons are parked off.
		using (Host host = new Host(Host.Prefs(Key.AppStarts, 14)))
		{
			string note = host.Run("show InGameNotification");
			Assert.Contains("headerText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"Get Free Coins!\"", note);
			Assert.Contains("normalButtonSet local (0.00, 0.00, 0.00)", note);
			Assert.Contains("twitterButtonSet local (1000.00, 1000.00, 1000.00)", note);
			Assert.Contains("InGameNotification local (1000.00, 1000.00, 1000.00)", host.Run("send InGameNotification DismissNotification", "show InGameNotification"));
			// The tweet handler still answers after dismissal, with a score of 0.
			Assert.Contains("[Twitter] tweet sheet: I just scored 0 points", host.Run("send InGameNotification OnTweetPressed"));
		}
		// With 100000 coins, buying three pieces of gear brings "Gear Extravaganza!", and
		// switching characters 1, 0 and 1 brings "Looking Good!".
		using (Host host = new Host(Host.Prefs(Key.Coins, 100000L)))
		{
			host.Run("bringin StorePanel", "tap Flare", "tap Kayak", "tap GPS");
			Assert.Contains("text \"Gear Extravaganza!\"", host.Run("show headerText"));
			host.Run("tap Character1", "tap Character0", "tap Character1");
			Assert.Contains("text \"Looking Good!\"", host.Run("show headerText"));
		}
	}

	[Fact]
	public void Job19_LayoutFollowsTheScreenAndThePlatform()
	{
		using (Host tall = new Host(null, "SCREEN=640x1136"))
		{
			string shown = tall.Run("frames 60", "show Logo", "show SlidebarHolder", "show Layout");
			// On a 640x1136 screen the logo scales to 0.9, and the header bar is 113.6 pixels
			// tall, a tenth of 1136.
			Assert.Contains("Logo local (0.00, 3.25, 0.00) scale (0.90, 0.90, 0.90)", shown);
			Assert.Contains("SlidebarHolder (inactive) local (2.54, 0.00, 0.00)", shown);
			Assert.Contains("HeaderBar local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) pixels (640.00, 113.60)", shown);
			Assert.Contains("CenteredTitle local (2.00, 0.00, 0.00)", shown);
			// Widths 1 and 3 with one gap of 0.5 make 4.5, centred on the tag.
			Assert.Contains("PriceTag/CoinIcon local (-2.25, 0.00, 0.00)", shown);
			// The digits start after the coin and the gap: -2.25 + 1 + 0.5 = -0.75.
			Assert.Contains("PriceTag/PriceDigits local (-0.75, 0.00, 0.00)", shown);
			Assert.Contains("AndroidHidden", shown);
		}
		// Off Android, AndroidHidden stays. On Android it goes, while NookHidden stays until the
		// model below is set.
		using (Host android = new Host(null, "UNITY_PLATFORM=Android"))
		{
			string shown = android.Run("show Layout");
			Assert.DoesNotContain("AndroidHidden", shown);
			Assert.Contains("AndroidMoved local (0.00, 0.00, 0.00)", shown);
			Assert.Contains("text \"Google Play\"", shown);
			Assert.Contains("NookHidden", shown);
		}
		using (Host nook = new Host(null, "UNITY_PLATFORM=Android", "ANDROID_MODEL=BNTV250"))
		{
			string shown = nook.Run("show Layout");
			Assert.DoesNotContain("NookHidden", shown);
			Assert.Contains("text \"Nook Store\"", shown);
		}
	}

	[Fact]
	public void Job21_ICadeButtonsPlayFromTheMenus()
	{
		// With the tutorial off, A opens level select, B starts the run, and ten frames put the
		// runner on the Cave piece.
		using (Host host = new Host(Host.Prefs(Key.IsTutorialActive, false)))
		{
			Assert.Contains("[Panel] LevelSelectPanel", host.Run("icade A"));
			Assert.Contains("[Panel] GameplayPanel", host.Run("icade B"));
			Assert.Contains("Runner on Cave(Clone)", host.Run("frames 10"));
		}
	}
}
