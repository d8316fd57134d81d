/*
 * Plays the web page's side of the Facebook sync. The page's messages are RC4-encrypted JSON sent
 * as hex text. The test then checks the stats panel, the friend panes and the save request sent
 * back. MenuJobs.VersionServer stands in for the PHP server and records every requested path in
 * Requests, so picture downloads and the saved player info can be checked there.
 */
using System.Linq;
using Xunit;

/// <summary>Job 15: the Facebook web build's sync with its page and its PHP server.</summary>
public class WebJobs
{
	const string Key = "YOUR_RC4_KEY";

	static string Encrypt(string json)
	{
		return RC4.StrToHexStr(new RC4(Key, json).EnDeCrypt());
	}

	[Fact]
	public void Job15_PlayerInfoAndFriendsComeInAndPlayerInfoGoesOut()
	{
		// Every number arrives as a string. The player has two purchases and two achievements, of
		// which only achievement 0 is achieved.
		string player = "{\"player\":{\"id\":\"7\",\"facebook_id\":\"1001\",\"score\":\"4200\",\"coins\":\"3100\",\"longest_run\":\"800\",\"most_coins\":\"120\"," +
			"\"total_distance\":\"9000\",\"total_coins\":\"5000\",\"grub_count\":\"4\",\"total_games\":\"12\",\"total_slides\":\"30\",\"total_jumps\":\"40\"," +
			"\"objectives_completed\":\"2\",\"level\":\"3\",\"achievements\":{\"achievement\":[{\"achievement_id\":\"0\",\"achieved\":\"1\"},{\"achievement_id\":\"1\",\"achieved\":\"0\"}]}," +
			"\"purchases\":{\"purchase\":[{\"purchase_id\":\"0\",\"quantity\":\"2\"},{\"purchase_id\":\"24\",\"quantity\":\"1\"}]}}}";
		string friends = "{\"friends\":[{\"name\":\"Ann\",\"pic\":\"http://pics.example/ann.png\",\"pic_square\":\"http://pics.example/ann_sq.png\",\"facebook_id\":\"11\"," +
			"\"score\":\"900\",\"total_distance\":\"5000\",\"longest_run\":\"700\"},{\"name\":\"Bob\",\"pic\":\"http://pics.example/bob.png\",\"pic_square\":\"http://pics.example/bob_sq.png\"," +
			"\"facebook_id\":\"12\",\"score\":\"300\",\"total_distance\":\"1000\",\"longest_run\":\"200\"}]}";
		using (MenuJobs.VersionServer server = new MenuJobs.VersionServer("PNG"))
		using (Host host = new Host(null, "WWW_HOST=" + server.Url))
		{
			// Once the player info is handled, the game asks the page for the friends list through
			// an external call.
			Assert.Contains("[ExternalCall] getPlayerFriendsInfo()", host.Run("send FacebookManager OnGetPlayerInfoComplete " + Encrypt(player)));
			string stats = host.Run("bringin StatsPanel", "show StatsPanel");
			Assert.Contains("HighestScoreText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"4,200\"", stats);
			Assert.Contains("CurrentCoinsText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"3,100\"", stats);
			Assert.Contains("MultiplierText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"3\"", stats);
			Assert.Contains("TotalGamesText local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"12\"", stats);
			// A score of 4200 is enough to earn the SingleScore0 objective.
			Assert.Contains("Objective Earned: SingleScore0", host.Output.ToString());

			host.Run("send FacebookManager OnPlayerFriendsRetrieved " + Encrypt(friends), "frames 2");
			string panes = host.Run("show FriendsDisplay");
			// Finds the first friend's name and backs up to the start of its FriendPane clone. The
			// checks below then match from that pane onward, first hitting the first friend's
			// fields.
			int ann = panes.IndexOf("text \"Ann\"");
			Assert.True(ann > 0, panes);
			string annPane = panes.Substring(panes.LastIndexOf("FriendPane(Clone) local", ann));
			// The picture comes from the local server as the square image, and the sprite reports
			// 1 by 1 pixels.
			Assert.Matches("friendPicSprite local .* pixels \\(1.00, 1.00\\)", annPane);
			Assert.Contains("highScore local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"900\"", annPane);
			Assert.Contains("rank local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"#10\"", annPane);
			Assert.Contains("totalDistance local (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) text \"5000\"", annPane);
			Assert.Contains("text \"Bob\"", panes);
			Assert.Contains("/ann_sq.png", server.Requests);

			host.Run("send FacebookManager SavePlayerInfo", "frames 2");
			// Exactly one save request must be made. The text after "d=" is hex cipher text,
			// decoded back to JSON with the same key.
			string save = server.Requests.Single(r => r.StartsWith("/php/save_player_info.php?d="));
			string json = new RC4(Key, RC4.HexStrToStr(save.Substring(save.IndexOf("d=") + 2))).EnDeCrypt();
			// On the way out, score, coins and level are numbers rather than strings.
			Assert.Contains("\"score\":4200", json);
			Assert.Contains("\"coins\":3100", json);
			Assert.Contains("\"level\":3", json);
			// The entries are hash tables, so their keys come in either order.
			Assert.Matches("\\{\"purchase_id\":0,\"quantity\":2\\}|\\{\"quantity\":2,\"purchase_id\":0\\}", json);
			Assert.Matches("\\{\"achievement_id\":0,\"achieved\":\"1\"\\}|\\{\"achieved\":\"1\",\"achievement_id\":0\\}", json);
		}
	}
}
