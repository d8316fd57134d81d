/*
 * Plays runs through the host with Play, a scripted player that reads which track piece the runner
 * has entered from each step's output and answers with swipes and tilts. StartRun opens a host and
 * presses play twice to reach a run. Tests can steer the player with an extra callback that picks
 * a piece's command, often "" to skip corners and force a fall, and with a stopAt pattern that
 * ends play early. They then assert on printed lines, shown objects and the prefs file after the
 * host exits.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Key = GameState.SaveKey;

/// <summary>The run's jobs, played through the host: a player who turns at corners, jumps and
/// slides at obstacles, tilts to the coins' side of ledges and away from crocodiles and dividers.</summary>
public class RunJobs
{
	/// <summary>
	/// Captures the piece name from lines like "Runner on Cave(Clone)" or "Runner on
	/// StageChange-Forest". \w stops at '-' or '(', so the suffix is dropped.
	/// </summary>
	static readonly Regex PieceEntered = new Regex(@"Runner on (\w+)[-(]");

	/// <summary>Plays until the run is over or the frames are used; returns all it printed.</summary>
	static string Play(Host host, int maxFrames, Func<string, string> extra = null, string stopAt = null)
	{
		StringBuilder all = new StringBuilder();
		// x is the player's own estimate of the runner's sideways position and is never read from
		// the game. tilt is the last tilt sent, and wanted is the side (-1, 0 or 1) that the last
		// piece asks for.
		float x = 0f, tilt = 0f, wanted = 0f;
		// Each step runs two frames, so maxFrames counts frames, not steps.
		for (int frame = 0; frame < maxFrames; frame += 2)
		{
			// The runner moves 6 m/s sideways at full tilt: steer toward the wanted side or the middle.
			x = Math.Clamp(x + tilt * 6f * 2f / 60f, -1.6f, 1.6f);
			// Tilt toward the wanted side until x passes 1.5, or with no side wanted steer back
			// until within 0.1 of the middle. For example, wanted 1 at x 1.4 gives tilt 1, and at
			// x 1.6 gives 0.
			float next = wanted > 0.5f && x < 1.5f ? 1f : wanted < -0.5f && x > -1.5f ? -1f : Math.Abs(wanted) <= 0.5f && Math.Abs(x) > 0.1f ? -Math.Sign(x) : 0f;
			if (next != tilt)
			{
				tilt = next;
				all.Append(host.Run("tilt " + tilt));
			}
			string printed = host.Run("frames 2");
			all.Append(printed);
			// Play stops on the game-over line or the stopAt pattern, so a caller's next commands
			// act on the state at that moment.
			if (printed.Contains("GameOverPanel::OnEnable complete") || (stopAt != null && Regex.IsMatch(printed, stopAt)))
				break;
			foreach (Match m in PieceEntered.Matches(printed))
			{
				string piece = m.Groups[1].Value;
				// extra overrides the default: null keeps it, "" sends nothing, and any other
				// string is sent as the command.
				string command = extra != null ? extra(piece) : null;
				if (command == null)
				{
					// Edge, Incline and RiverCroc pieces also end in Left or Right but are met by
					// tilting through wanted, not by turning.
					if (piece.EndsWith("Left") && !piece.StartsWith("Edge") && !piece.StartsWith("Incline") && !piece.StartsWith("RiverCroc"))
						command = "swipe left";
					else if (piece.EndsWith("Right") && !piece.StartsWith("Edge") && !piece.StartsWith("Incline") && !piece.StartsWith("RiverCroc"))
						command = "swipe right";
					else if (piece.EndsWith("Intersection"))
						command = "swipe " + (frame % 4 == 0 ? "left" : "right");
					else if (piece == "Jump" || piece == "Gap" || piece == "RunningLog" || piece == "Stampede" || piece == "Trip" || piece == "GullyJumpAndSlide")
						command = "swipe up";
					else if (piece == "Slide" || piece == "ForcedSlide" || piece == "RiverOverhead" || piece == "JungleWaterfall")
						command = "swipe down";
				}
				// wanted is set on every piece entered, so a plain piece sends steering back to
				// the middle. RiverCrocLeft asks for the right side, away from the crocodiles.
				wanted = piece == "EdgeRight" || piece == "InclineRight" || piece == "RiverCrocLeft" || piece == "ForestPlatformWaterfall" || piece.StartsWith("BaseJumpDouble") || piece == "PatagoniaPillar" ? 1f
					: piece == "EdgeLeft" || piece == "InclineLeft" || piece == "RiverCrocRight" ? -1f : 0f;
				if (command != null && command.Length > 0)
					all.Append(host.Run(command));
			}
		}
		return all.ToString();
	}

	/// <summary>The world x and y that "show" prints for an object.</summary>
	static double[] ShownAt(string shown)
	{
		// Takes the first "at (x, y" in the text. If nothing matches, Parse throws on the empty
		// group and the test fails.
		Match at = Regex.Match(shown, @"at \(([-0-9.]+), ([-0-9.]+)");
		return new[] { double.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture) };
	}

	static Host StartRun(string prefs, params string[] environment)
	{
		Host host = new Host(prefs, environment);
		// The first press goes from the main menu to level select, and the second from level
		// select into the run.
		host.Run("send MainMenuPanel OnPlayPressed", "send LevelSelectPanel OnPlayPressed");
		return host;
	}

	[Fact]
	public void Job03_ARunGoesThroughStagesAndEnvironmentsWithCoinsPowerUpsAndMarkers()
	{
		// Upgrades, coin value 5, the treasure map and a 300 m longest run set up the power-up,
		// treasure and marker lines asserted below.
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.MegaCoinLevel, 1, Key.CoinMagnetLevel, 1, Key.BoostLevel, 1, Key.CoinValueLevel, 5,
			Key.CurrentGear0, (int)StoreItem.Gear.TreasureMap, Key.LongestRun, 300L, Key.Character1, true);
		using (Host host = StartRun(prefs))
		{
			// The marker stands by the track from when the section past 300 m is made until the
			// runner has passed it.
			string run = string.Empty, marker = string.Empty;
			// Checks after every 120 frames, up to 3000, so the marker is caught while it stands.
			for (int frames = 0; frames < 3000 && !marker.Contains("LONGEST RUN!"); frames += 120)
			{
				run += Play(host, 120);
				marker = host.Run("show ScoreMarker(Clone)");
			}
			Assert.Contains("ScoreText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"LONGEST RUN!\"", marker);
			run += Play(host, 7000);
			Assert.Contains("Background loading complete", host.Output.ToString());
			Assert.Matches("Runner turns (Left|Right)", run);
			Assert.Contains("Runner jumped", run);
			Assert.Contains("Runner slid under", run);
			Assert.Contains("Runner on StageChange-Forest", run);
			Assert.Contains("Runner on RiverStart-", run);
			Assert.Contains("Runner on InclineStart-", run);
			Assert.Contains("Runner is parachuting", run);
			Assert.Matches("Runner on \\w+-(Sahara|Jungle|Patagonia|Swamp)", run);
			Assert.Contains("Treasure to the", run);
			// Passes when any one of the three power-up lines appears.
			Assert.Matches("Mega coin: 25 coins|Coin magnet on|Boosting for 240 m", run);
			Assert.Contains("Golden grub!", run);
			// Coin Value 5 doubles the coins past 1,000 m.
			Assert.Contains("Coins are now worth 2", run);
			Assert.Matches("CurrentCoinsText.*text \"[1-9]", host.Run("show GameplayPanel"));
		}
	}

	[Fact]
	public void Job03_DistanceAndScoreGrowAndTheTutorialComesInOrder()
	{
		// An empty save leaves the tutorial on, as the tutorial lines below show.
		string prefs = Host.Prefs();
		using (Host host = StartRun(prefs))
		{
			string panel = host.Run("frames 300", "show GameplayPanel");
			// Thousands separators are stripped before parsing.
			long metres = long.Parse(Regex.Match(panel, "CurrentDistanceText.*text \"([0-9,]+) m\"").Groups[1].Value.Replace(",", ""));
			long score = long.Parse(Regex.Match(panel, "CurrentScoreText.*text \"([0-9,]+)\"").Groups[1].Value.Replace(",", ""));
			Assert.True(metres > 50, panel);
			// Each metre scores level + 10 = 11 at level 1, rounded down at every fixed step.
			Assert.InRange(score, 9 * metres, 11 * (metres + 1));
			// Tilting moves the runner sideways and the camera follows him.
			string tilted = host.Run("tilt 1", "frames 20", "show Adventurer", "show CameraOrigin", "tilt 0");
			// Twenty frames at full tilt would move 20 x 6 / 60 = 2 m, more than enough to reach
			// the 1.6 clamp.
			Assert.Contains("Adventurer at (1.60, 0.00, 0.00)", tilted);
			Assert.Contains("CameraOrigin at (1.60, ", tilted);
			// Plays until the tilt prompt, then checks that the jump prompt came before the slide
			// prompt.
			string run = Play(host, 12000, null, "Tutorial: Tilt to collect coins!");
			int turn = run.IndexOf("Tutorial: Swipe up to jump!");
			int slide = run.IndexOf("Tutorial: Swipe down to slide!");
			Assert.True(turn >= 0 && slide > turn, run);
			Assert.Contains("Tutorial: Tilt to collect coins!", run);
			// Corners are then left unswiped so the run ends, and the finished tutorial is saved
			// as False on exit.
			Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
		}
		Assert.Contains((int)Key.IsTutorialActive + "\tbool\tFalse", File.ReadAllText(prefs));
	}

	[Fact]
	public void Job03_NoSwipeAtACornerIsAFallAndEndsTheRun()
	{
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false)))
		{
			// "" at corners and intersections sends no swipe there, so the runner leaves the
			// track.
			string run = Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
			Assert.Contains("Runner ran off the track", run);
			Assert.Contains("[Panel] GameOverPanel", run);
		}
	}

	[Fact]
	public void Job04_TheChopperRescuesOnADoubleTapAndTheSpiritOfAdventureByItself()
	{
		// One spirit and one chopper: the first fall is saved by the spirit, the second waits for
		// a double tap, and the third ends the run; both counts are saved as 0.
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.ResurrectCount, 1, Key.SpiritOfAdventureCount, 1);
		using (Host host = StartRun(prefs))
		{
			Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null, "Spirit of Adventure saves the runner");
			Assert.NotNull(host.FramesUntil("is waiting: double tap!"));
			Assert.Contains("The chopper rescued the runner", host.Run("doubletap"));
			Assert.NotNull(host.FramesUntil("Runner ran off the track"));
			Assert.NotNull(host.FramesUntil("Run over"));
		}
		string saved = File.ReadAllText(prefs);
		Assert.Contains((int)Key.ResurrectCount + "\tint\t0", saved);
		Assert.Contains((int)Key.SpiritOfAdventureCount + "\tint\t0", saved);
		Assert.Contains((int)Key.Resurrect + "\tbool\tTrue", saved);
	}

	[Fact]
	public void Job04_TheSuperChopperWaitsLongerAndTheFlareCallsOneByItself()
	{
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.SuperChopperCount, 8, Key.CurrentGear0, (int)StoreItem.Gear.Flare);
		bool flare = false, lateRescue = false;
		using (Host host = StartRun(prefs))
		{
			// Each death brings either the flare or a waiting super chopper. The loop ends once
			// both have been seen, within the 8 choppers stocked.
			for (int death = 0; death < 8 && !(flare && lateRescue); death++)
			{
				Match rescue = host.FramesUntil("Super chopper is waiting|The flare called the rescue chopper");
				Assert.NotNull(rescue);
				if (rescue.Value.StartsWith("The flare"))
				{
					flare = true;
					continue;
				}
				// Three seconds: past a plain chopper's two, within the super chopper's four.
				lateRescue |= host.Run("frames 180", "doubletap").Contains("The chopper rescued the runner");
			}
		}
		Assert.True(flare);
		Assert.True(lateRescue);
	}

	[Fact]
	public void Job04_ParaglidersHatchetsAndHerculesAreUsed()
	{
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.HeadStartCount, 1, Key.HatchetCount, 2, Key.HerculesCount, 2);
		using (Host host = StartRun(prefs))
		{
			// One paraglider is stocked and none of the super kind.
			Assert.Contains("Paragliding for 750 m", host.Run("send GameplayPanel OnParagliderPressed"));
			Assert.Contains("No super paraglider left", host.Run("send GameplayPanel OnSuperParagliderPressed"));
			// Jump and Slide pieces get no swipe, so the runner meets them and uses a hatchet or
			// Hercules.
			string run = Play(host, 6000, piece => piece == "Jump" || piece == "Slide" ? "" : null);
			Assert.Matches("Hatchet cut through|Hercules broke through", run);
			Assert.Contains("Objective Earned: HeadStart", host.Output.ToString());
		}
	}

	[Fact]
	public void Job05_PauseShowsTheRunAndQuitsOrRestartsAfterConfirming()
	{
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false)))
		{
			host.Run("frames 60");
			string pause = host.Run("send GameplayPanel OnPausePressed", "show PausePanel");
			Assert.Contains("[Panel] PausePanel", pause);
			// After 60 frames the distance has two digits.
			Assert.Matches("CurrentDistanceText.*text \"[1-9][0-9] m\"", pause);
			Assert.Contains("TitleText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"BEAR CUB\"", pause);
			Assert.Contains("frames 60, time 1.0", host.Run("frames 60"));
			Assert.Contains("text \"Are you sure you want to start a new game?\"", host.Run("send PausePanel OnNewGamePressed", "show QuitText"));
			Assert.Contains("QuitPopup local (1000.00, 1000.00, 1000.00)", host.Run("send PausePanel OnQuitCancelled", "show QuitPopup"));
			host.Run("send PausePanel OnResumePressed", "bringin GameplayPanel");
			Assert.Contains("frames 60, time 2.0", host.Run("frames 60"));
			host.Run("send GameplayPanel OnPausePressed", "send PausePanel OnMainMenuPressed");
			Assert.Contains("[Panel] LevelSelectPanel", host.Run("send PausePanel OnQuitConfirmed"));
			// Quitting to the menu leaves the gameplay camera inactive.
			Assert.Contains("Main Camera (inactive)", host.Run("show Main Camera"));
			host.Run("send LevelSelectPanel OnPlayPressed", "frames 30", "bringin QuitPanel");
			// The quit panel's resume lets frames run on, and exiting gameplay deactivates the
			// camera.
			Assert.Contains("frames 30, time", host.Run("send QuitPanel OnResumePressed", "frames 30"));
			Assert.Contains("Main Camera (inactive)", host.Run("send QuitPanel OnGameplayExited", "show Main Camera"));
		}
	}

	[Fact]
	public void Job06_GameOverRecapsTheRunRaisesTheLevelAndLeadsOn()
	{
		// 500 m banked at level 1 and a saved high score of 100 set up the level rise and the
		// new-high-score note.
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.DistanceInCurrentLevel, 500L, Key.HighestScore, 100L, Key.SingleScore0, true);
		using (Host host = StartRun(prefs, "TWITTER=true", "SCREEN=640x1136"))
		{
			string run = Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
			Assert.Contains("[Panel] GameOverPanel", run);
			string recap = host.Run("frames 120", "show GameOverPanel");
			// The tall screen moved the hill; the meter's figure stays on it, 30 right of where the
			// stats put theirs.
			double[] zennoro = ShownAt(host.Run("show ZennoroGameObject")), grylls = ShownAt(host.Run("bringin StatsPanel", "show GryllsGameObject"));
			// The two figures sit 30 apart in x within ±0.02, with the meter's 0.03 to 0.07 lower.
			Assert.InRange(zennoro[0] - grylls[0], 29.98, 30.02);
			Assert.InRange(zennoro[1] - grylls[1], -0.07, -0.03);
			// The game-over panel comes back before its buttons are pressed.
			host.Run("bringin GameOverPanel");
			Assert.Matches("CurrentDistanceText.*text \"[1-9][0-9]+ m\"", recap);
			// 500 m banked and the run's metres pass the 501 m of level 1.
			Assert.Contains("LevelText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"2\"", recap);
			// A new high score with Twitter at hand brings the tweet note and its buttons.
			Assert.Contains("text \"New High Score!\"", host.Run("show headerText"));
			Assert.Contains("twitterButtonSet local (0.00, 0.00, 0.00)", host.Run("show twitterButtonSet"));
			Assert.Contains("[Panel] StorePanel", host.Run("send GameOverPanel OnStorePressed"));
			Assert.Contains("[Panel] MoreCoinsPanel", host.Run("bringin GameOverPanel", "send GameOverPanel OnFreeCoinsPressed"));
			Assert.Contains("[Panel] LevelSelectPanel", host.Run("bringin GameOverPanel", "send GameOverPanel OnBackPressed"));
		}
		string saved = File.ReadAllText(prefs);
		Assert.Contains((int)Key.CurrentLevel + "\tint\t2", saved);
		Assert.Contains((int)Key.TotalGames + "\tint\t1", saved);
		Assert.Matches((int)Key.LongestRun + "\tlong\t[1-9]", saved);
		// The high score is no longer the seeded 100.
		Assert.DoesNotContain((int)Key.HighestScore + "\tlong\t100\n", saved);
	}

	[Fact]
	public void Job06_NewlyEarnedObjectivesComeFirst()
	{
		// TotalCoins starts at 995 so the run's coins earn SPARE CHANGE, and the earned panel
		// comes before game over.
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false, Key.TotalCoins, 995L)))
		{
			string run = Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
			Assert.Contains("[Panel] ObjectivesEarnedPanel", run);
			Assert.Contains("text \"SPARE CHANGE\"", host.Run("show EarnedList"));
			Assert.Contains("[Panel] GameOverPanel", host.Run("send ObjectivesEarnedPanel OnNextPressed"));
		}
	}

	[Fact]
	public void Job16_GameCenterFriendsAppearAsMarkers()
	{
		// The host is given two friends with scores 150 and 400, shown as track markers.
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false), "GAMECENTER=Ann:150,Bob:400"))
		{
			Assert.Contains("[GameCenter] local player authenticated", host.Output.ToString());
			Play(host, 600);
			Assert.Contains("text \"Ann\"", host.Run("show ScoreMarker(Clone)"));
			Play(host, 6000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
			// A score report for the meters-traveled board appears once the run ends.
			Assert.Contains(".meterstraveled ", host.Output.ToString());
		}
	}

	[Fact]
	public void Job18_AnalyticsLogTheRunAndTheSession()
	{
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false)))
		{
			Play(host, 3000, piece => piece.StartsWith("Corner") || piece == "Intersection" ? "" : null);
			// The run-end log names level 1 and Forest Platforms as where the run ended.
			Assert.Matches(@"\[Flurry\] OnRunEnd \{Player Level=1; Run Time=[0-9.]+; Died In=Forest Platforms; Score=[1-9]", host.Output.ToString());
			Assert.Contains("[Flurry] OnRunEnd2 {", host.Output.ToString());
			// Pausing the host ends the session with one run counted.
			Assert.Matches(@"\[Flurry\] OnSessionEnd \{Session Play Time=[0-9.]+; Total Play Time=[0-9.]+; Player Level=1; Runs This Session=1", host.Run("pause"));
		}
	}

	[Fact]
	public void Job17_SaveDataIsThereOnTheNextStart()
	{
		string prefs = Host.Prefs(Key.IsTutorialActive, false, Key.ResurrectCount, 1);
		using (Host host = StartRun(prefs))
		{
			// One rescue is used, then the run ends and zen mode is switched on, all saved for the
			// next host.
			Match waiting = host.FramesUntil("is waiting: double tap!");
			Assert.NotNull(waiting);
			host.Run("doubletap");
			Assert.NotNull(host.FramesUntil("Run over"));
			host.Run("frames 10", "bringin OptionsPanel", "frames 2", "send OptionsPanel OnZenModePressed", "send OptionsPanel OnBackPressed");
		}
		// A new host on the same file finds zen mode on, coins above zero and RESCUED earned with
		// icon 3.
		using (Host next = new Host(prefs))
		{
			Assert.DoesNotContain("(inactive)", next.Run("bringin OptionsPanel", "frames 2", "show ZenModeOnGameObject"));
			Assert.Matches("CurrentCoinsText.*text \"[1-9]", next.Run("bringin StatsPanel", "show CurrentCoinsText"));
			string list = next.Run("bringin ObjectivesPanel", "show ObjectivesList");
			int rescued = list.IndexOf("\"RESCUED\"");
			Assert.Contains("Icons3 local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00)", list.Substring(rescued, 600));
		}
	}

	[Fact]
	public void Job20_AmbientAnimalsRunAndWrapAndTheFanTurns()
	{
		using (Host host = StartRun(Host.Prefs(Key.IsTutorialActive, false)))
		{
			string before = host.Run("show MenuStampede", "show SwampGators", "show Fan");
			// Gator 0's snap speed lies between 1.5 and 2.0.
			Assert.Matches("Gator0 local \\(0.00, 0.00, 0.00\\) scale \\(1.00, 1.00, 1.00\\) snap speed (1\\.[5-9]|2\\.0)", before);
			// 10 m/s: animal 0 at x 40 reaches 20 in two seconds; animal 2 at -20 wraps past -50.
			string after = host.Run("frames 240", "show MenuStampede", "show Fan");
			Assert.Contains("Animal0 local (0.00, 0.00, 0.00)", after);
			Assert.Contains("Animal2 local (40.00, 0.00, 0.00)", after);
			// The fan's rotation has moved from zero.
			Assert.DoesNotContain("Fan at (0.00, 0.00, 0.00) rotation (-0.00, 0.00, 0.00)", after);
		}
	}
}
