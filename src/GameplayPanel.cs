/*
 * Shows the run's score, distance and coins, read from GameState every frame. Static run events
 * drive the tutorial lines, the treasure hints and the marathon score bonus. A new game resets the
 * tutorial and clears both texts. The buttons pause the game or start a paraglide.
 */
using UnityEngine;

/// <summary>
/// The in-run screen: score, distance and coins, the pause and paraglider buttons, the tutorial
/// lines and the treasure hints.
/// </summary>
public class GameplayPanel : MonoBehaviour
{
	public SpriteText CurrentScoreText;
	public SpriteText CurrentDistanceText;
	public SpriteText CurrentCoinsText;
	public SpriteText TutorialText;
	public SpriteText TreasureText;
	
	private static string[] TutorialLines = { "Swipe left or right to turn!",
	                                          "Swipe up to jump!",
	                                          "Swipe down to slide!",
	                                          "Tilt to collect coins!" };
	
	/// <summary>
	/// Counts tutorial lines shown this run, from 0 up to the four lines available; reset by
	/// OnStartNewGame.
	/// </summary>
	private int tutorialLineIndex;
	
	void Start()
	{
		// Subscribed once and never removed, as GameOverPanel does: the run's events come while
		// the pause screen is up too.
		GameState.StartNewGame += OnStartNewGame;
		GameWorld.startTutorialStage += OnStartTutorialStage;
		GameWorld.enterLeftTreasure += OnEnterLeftTreasure;
		GameWorld.enterRightTreasure += OnEnterRightTreasure;
		GameWorld.DistanceMarkerHit += OnDistanceMarkerHit;
	}
	
	void Update()
	{
		// "n0" prints whole numbers with group separators, for example 12345 as "12,345" in an
		// English culture.
		CurrentScoreText.Text = GameState.Instance.CurrentScore.ToString("n0");
		CurrentDistanceText.Text = GameState.Instance.CurrentDistance.ToString("n0") + " m";
		CurrentCoinsText.Text = GameState.Instance.CurrentCoins.ToString("n0");
	}
	
	void OnStartNewGame()
	{
		tutorialLineIndex = 0;
		TutorialText.Text = string.Empty;
		TreasureText.Text = string.Empty;
		SessionStats.Instance.OnRunStart();
	}
	
	void OnStartTutorialStage()
	{
		// Once all lines are shown, later tutorial stages leave the last line on screen.
		if( tutorialLineIndex >= TutorialLines.Length )
		{
			return;
		}
		
		TutorialText.Text = TutorialLines[tutorialLineIndex];
		Debug.Log("Tutorial: " + TutorialText.Text);
		tutorialLineIndex++;
		
		// The last line ends the tutorial for good.
		if( tutorialLineIndex == TutorialLines.Length )
		{
			GameState.Instance.IsTutorialActive = false;
		}
	}
	
	void OnEnterLeftTreasure()
	{
		TreasureText.Text = "Treasure to the left!";
		Debug.Log(TreasureText.Text);
	}
	
	void OnEnterRightTreasure()
	{
		TreasureText.Text = "Treasure to the right!";
		Debug.Log(TreasureText.Text);
	}
	
	void OnDistanceMarkerHit(float distance)
	{
		if( GameState.Instance.IsGearEquipped(StoreItem.Gear.MarathonNumber) )
		{
			// The fractional part is truncated. Example: a marker at 500 m with CurrentLevel 2
			// adds 500 × 12 = 6000 points.
			long bonus = (long)(distance * (GameState.Instance.CurrentLevel + 10));
			GameState.Instance.CurrentScore += bonus;
			Debug.Log("Marathon bonus at " + distance + " m: " + bonus);
		}
	}
	
	void OnPausePressed()
	{
		// Zero time scale freezes time-scaled movement before the pause panel comes in.
		Time.timeScale = 0f;
		UIPanelManager.instance.BringIn("PausePanel");
	}
	
	void OnParagliderPressed()
	{
		Adventurer.Instance.BeginParaglide(false);
	}
	
	void OnSuperParagliderPressed()
	{
		Adventurer.Instance.BeginParaglide(true);
	}
}
