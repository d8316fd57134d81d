/*
 * Fills a stats screen from GameState. It shows coins, grubs, the level multiplier, best results
 * and lifetime totals. It then places a character marker along a level-progress path and shows the
 * distance left to the next level. Start caches GameState and the leaderboard button's original
 * position. OnEnable subscribes to the authentication event, which OnDisable removes. Once Start
 * has run, OnEnable also shows or parks the button and refreshes the display.
 */
using System;

using UnityEngine;

public class StatsPanel : MonoBehaviour
{
    public SpriteText CurrentCoinsText;
    public SpriteText CurrentGrubsText;
	public SpriteText MultiplierText;
    public SpriteText HighestScoreText;
	public SpriteText LongestRunText;
	public SpriteText MostCoinsText;
	public SpriteText TotalGamesText;
	public SpriteText TotalDistanceText;
	public SpriteText TotalCoinsText;
	public SpriteText NextLevelDistanceText;
    public GameObject GryllsGameObject;
    public GameObject LevelMeterMask;
    public GameObject GreenHillGameObject;
    public GameObject TopBGGameObject;
    public GameObject GameCenterButton;

    private GameState gameState;


    private Vector3 GameCenterInitialPosition;


    /// <summary>
    /// Unity method that gets called when this object becomes enabled or active.
    /// </summary>
    private void OnEnable()
    {
        F84GameCenterManager.playerAuthenticated += OnGameCenterAuthenticated;

        // On the first activation, OnEnable runs before Start, so gameState is still null and this
        // block is skipped. Later enables refresh the display.
        if (gameState != null)
        {
            if (F84GameCenterBinding.isPlayerAuthenticated)
            {
                GameCenterButton.transform.localPosition = GameCenterInitialPosition;
            }
            else
            {
                // Parks the button off-screen. OnGameCenterAuthenticated puts it back if
                // authentication arrives while the panel is enabled.
                GameCenterButton.transform.localPosition = new Vector3(10000, 10000, 10000);
            }

            SessionStats.Instance.UpdateGameFlow(this.name);
            this.OnDisplayed();
            // Forces a full garbage collection each time the panel opens.
            GC.Collect();
        }
    }

    void OnDisable()
    {
        F84GameCenterManager.playerAuthenticated -= OnGameCenterAuthenticated;
    }

    /// <summary>
    /// Unity method that gets called when the scripts are loaded.
    /// </summary>
    private void Start()
    {
        gameState = GameState.Instance;

        GameCenterInitialPosition = GameCenterButton.transform.localPosition;
    }

    void OnGameCenterAuthenticated()
    {
        GameCenterButton.transform.localPosition = GameCenterInitialPosition;
    }
	
	public void OnDisplayed() 
	{
		this.CurrentCoinsText.Text = GameState.Instance.Coins.ToString("n0");
        this.CurrentGrubsText.Text = GameState.Instance.GrubCount.ToString();

		string multiplierText = GameState.Instance.CurrentLevel.ToString();

		// At the level cap the multiplier reads MAX, and the meter below is full.
		if (GameState.Instance.CurrentLevel == GameState.MaxLevel)
			multiplierText += " MAX";

		this.MultiplierText.Text = multiplierText;
        this.HighestScoreText.Text = GameState.Instance.HighestScore.ToString("n0");
		this.LongestRunText.Text = GameState.Instance.LongestRun.ToString("n0") + " m";
		this.MostCoinsText.Text = GameState.Instance.MostCoins.ToString("n0");
		this.TotalGamesText.Text = GameState.Instance.TotalGames.ToString("n0");
		this.TotalDistanceText.Text = GameState.Instance.TotalDistance.ToString("n0") + " m";
		this.TotalCoinsText.Text = GameState.Instance.TotalCoins.ToString("n0");

        

        // The distance needed for the current level L is L³ + 500L. At level 10 that is 1000 +
        // 5000 = 6000 m.
        long levelDenom = gameState.CurrentLevel * gameState.CurrentLevel * gameState.CurrentLevel + 500 * gameState.CurrentLevel;

        // The fraction of the current level already covered. For example, 1500 m at level 10 gives
        // 0.25. At MaxLevel it is forced to 1, a full meter.
        float normalizedPos = (float)gameState.DistanceInCurrentLevel / levelDenom;

        if (gameState.CurrentLevel == GameState.MaxLevel)
        {
            normalizedPos = 1;
        }

        // Gets a point in the hill's local space along GameOverPanel's path. The hill's matrix
        // then converts it to world space.
        Vector3 levelMeterPosition = iTween.PointOnPath(GameOverPanel.LocalPathPoints, normalizedPos);

        Vector3 gryllsWorldPoint = this.GreenHillGameObject.transform.localToWorldMatrix.MultiplyPoint3x4(levelMeterPosition);

        // Both offsets are applied in world space, after the point is placed on the path: -30 on
        // x, then +0.05 on y.
        gryllsWorldPoint.x -= 30.0f;

        this.GryllsGameObject.transform.position = gryllsWorldPoint;

        Vector3 gryllsPos = this.GryllsGameObject.transform.position;
        gryllsPos.y += 0.05f;
        this.GryllsGameObject.transform.position = gryllsPos;

        // Re-applies aspect-ratio scaling after the move, when the marker has that component.
        AspectRatioScaler scaler = GryllsGameObject.GetComponent(typeof(AspectRatioScaler)) as AspectRatioScaler;
        if (scaler)
        {
            scaler.ApplyModifications();
        }

        if (gameState.CurrentLevel == GameState.MaxLevel)
        {
            NextLevelDistanceText.Text = string.Empty;
        }
        else
        {
            // With the figures above, 6000 - 1500 shows as "4500 m".
            NextLevelDistanceText.Text = (levelDenom - gameState.DistanceInCurrentLevel) + " m";
        }

        // Puts the mask, hill, top background and the background's direct children on the "Mask"
        // layer. Deeper descendants keep their layers.
        int lmLayer = LayerMask.NameToLayer("Mask");
        this.LevelMeterMask.layer = lmLayer;
        this.GreenHillGameObject.layer = lmLayer;
        this.TopBGGameObject.layer = lmLayer;

        int count = this.TopBGGameObject.transform.GetChildCount();
        for (int i = 0; i < count; ++i)
        {
            this.TopBGGameObject.transform.GetChild(i).gameObject.layer = lmLayer;
        }

        // Done last so that the mask copies the marker's final local position.
        this.LevelMeterMask.transform.localPosition = this.GryllsGameObject.transform.localPosition;
	}

	/// <summary>
	/// Event handler for UIHighLevelHelper's OnClick event.
	/// </summary>
	void OnGameCenterPressed()
	{
        F84GameCenterBinding.ShowLeaderboard();
	}





    /// <summary>
    /// Event handler for UIHighLevelHelper's OnClick event.
    /// </summary>
    void OnBackPressed()
    {
        UIPanelManager.instance.BringIn("LevelSelectPanel");
    }
}
