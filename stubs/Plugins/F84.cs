// Stand-ins for the game maker's native plugins: Game Center (a sign-in stand-in driven by
// GAMECENTER: "off", or the local player's friends as alias:score pairs), the iCade controller and
// the rating prompt (both raised by the host), Twitter (TWITTER), the web view, wallpaper saving
// and the Android build model (ANDROID_MODEL). Reports and pages are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class PlayerScore
{
	public string playerId;
	public long score;
}

public class PlayerAlias
{
	public string playerId;
	public string alias;
}

public static class F84GameCenterManager
{
	public static event Action playerAuthenticated;
	public static event Action<PlayerScore[]> friendsScoresLoaded;
	public static event Action<PlayerAlias[]> playerDataLoaded;

	internal static void RaisePlayerAuthenticated()
	{
		if (playerAuthenticated != null)
			playerAuthenticated();
	}

	internal static void RaiseFriendsScoresLoaded(PlayerScore[] scores)
	{
		if (friendsScoresLoaded != null)
			friendsScoresLoaded(scores);
	}

	internal static void RaisePlayerDataLoaded(PlayerAlias[] aliases)
	{
		if (playerDataLoaded != null)
			playerDataLoaded(aliases);
	}
}

public static class F84GameCenterBinding
{
	/// <summary>GAMECENTER: "off", or friends as "Ann:300,Bob:900".</summary>
	public static string Friends { get; set; } = Environment.GetEnvironmentVariable("GAMECENTER") ?? "off";

	public static bool isGameCenterAvailable { get { return Friends != "off"; } }
	public static bool isPlayerAuthenticated { get; private set; }

	static string[][] FriendEntries()
	{
		List<string[]> entries = new List<string[]>();
		foreach (string entry in Friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			entries.Add(entry.Split(':'));
		return entries.ToArray();
	}

	public static void AuthenticateLocalPlayer()
	{
		if (!isGameCenterAvailable)
			return;
		isPlayerAuthenticated = true;
		Console.WriteLine("[GameCenter] local player authenticated");
		F84GameCenterManager.RaisePlayerAuthenticated();
	}

	public static void RetrieveTopTenFriendsScores(string leaderboardId)
	{
		List<PlayerScore> scores = new List<PlayerScore>();
		foreach (string[] entry in FriendEntries())
			scores.Add(new PlayerScore { playerId = "G:" + entry[0], score = long.Parse(entry[1], CultureInfo.InvariantCulture) });
		F84GameCenterManager.RaiseFriendsScoresLoaded(scores.ToArray());
	}

	public static void LoadPlayerData(string[] playerIds)
	{
		List<PlayerAlias> aliases = new List<PlayerAlias>();
		foreach (string id in playerIds)
			aliases.Add(new PlayerAlias { playerId = id, alias = id.Substring(2) });
		F84GameCenterManager.RaisePlayerDataLoaded(aliases.ToArray());
	}

	public static void ReportAchievement(string achievementId, float percentComplete)
	{
		Console.WriteLine("[GameCenter] achievement " + achievementId + " " + percentComplete.ToString("0.##", CultureInfo.InvariantCulture));
	}

	public static void ReportScore(string leaderboardId, long score)
	{
		Console.WriteLine("[GameCenter] score " + leaderboardId + " " + score);
	}

	public static void ShowAchievements()
	{
		Console.WriteLine("[GameCenter] achievements shown");
	}

	public static void ShowLeaderboard()
	{
		Console.WriteLine("[GameCenter] leaderboard shown");
	}
}

public static class F84iCadeManager
{
	public enum iCadeState
	{
		None,
		Up,
		Down,
		Left,
		Right,
		A, B, C, D, E, F, G, H,
		ButtonB, ButtonD, ButtonF, ButtonH, ButtonJ, ButtonL, ButtonN, ButtonS
	}

	public static event Action<iCadeState> buttonDown;

	public static void InitializeICade()
	{
	}

	/// <summary>The host: a button pressed on the controller.</summary>
	public static void RaiseButtonDown(iCadeState state)
	{
		if (buttonDown != null)
			buttonDown(state);
	}
}

public static class F84RateOurApp
{
	public static event Action RatedYes;
	public static event Action RatedNo;
	public static event Action RatedLater;

	public static void Show(string appName)
	{
		Console.WriteLine("[RateOurApp] prompt for " + appName);
	}

	/// <summary>The host: the player's answer, "yes", "no" or "later".</summary>
	public static void Answer(string answer)
	{
		Action handler = answer == "yes" ? RatedYes : answer == "no" ? RatedNo : RatedLater;
		if (handler != null)
			handler();
	}
}

public static class F84Twitter
{
	/// <summary>TWITTER: true or false (default).</summary>
	public static bool Available { get; set; } = Environment.GetEnvironmentVariable("TWITTER") == "true";

	public static bool IsTwitterAvailable()
	{
		return Available;
	}

	public static void ShowTweetSheet(string text)
	{
		Console.WriteLine("[Twitter] tweet sheet: " + text);
	}
}

public static class F84WebView
{
	public static void ShowURL(string url)
	{
		Console.WriteLine("[WebView] " + url);
	}
}

public static class F84Wallpaper
{
	public static IEnumerator SaveTextureToAndroid(string resourceName)
	{
		yield return null;
		Console.WriteLine("[Wallpaper] saved " + resourceName);
	}
}

public static class BuildAndroid
{
	/// <summary>ANDROID_MODEL: the device model; BNTV250 and the like are Nooks.</summary>
	public static string MODEL { get; set; } = Environment.GetEnvironmentVariable("ANDROID_MODEL") ?? string.Empty;
}

namespace F84iAPFramework
{
	// The game imports this namespace of the maker's purchase framework and calls nothing in it.
	static class FrameworkNamespace
	{
	}
}
