/*
 * Shows the end-of-run recap. When enabled it updates the high score and the cumulative-score
 * achievements and fills the score, distance, level and coin texts. It then adds the run's
 * distance to the level meter and rolls over as many levels as that distance covers. The meter
 * animation is a chain of iTween value tweens along the hill path, one per level gained, driven by
 * the fromT, toT, finalT and levelCounter values that OnEnable sets up. OnGameOver, which Start
 * subscribes, counts the game and plays the panel sound. Buttons and controller input lead to
 * other panels.
 */
using UnityEngine;

public class GameOverPanel : MonoBehaviour
{
	public SpriteText	CurrentScoreText;
	public SpriteText	CurrentDistanceText;
	public SpriteText	NextLevelDistanceText;
	public SpriteText	LevelText;
	public SpriteText	CurrentCoinsText;
	public SpriteText	TotalCoinsText;
	
	public GameObject	ZennoroGameObject;
	public GameObject	LevelMeterMask;
	public GameObject	GreenHillGameObject;
	
	public iTweenPath  HillPath;
	
	/// <summary>
	/// These arrays are static, so they are built only once and shared by every panel instance.
	/// </summary>
	public static Vector3[] PathPoints;
	public static Vector3[] LocalPathPoints;
	
	private GameState gameState;
	
	private int         levelCounter;
	private int         startingLevel;
	
	/// <summary>
	/// fromT and toT bound the current tween segment as fractions of a level, and finalT is where
	/// the meter ends inside the last level reached.
	/// </summary>
	private float       fromT;
    private float       toT;
	private float		finalT;
	
	private long      currentGoalDistance;
	
	private bool		achievedHighScore;
	
	public  AudioClip   SfxLevelUp;
	public  AudioClip   SfxMeterIncrement;
	
	
	public  AudioClip[] VoRecapGood;
	public  AudioClip[] VoRecapBad;
	
	public  AudioSource VoRecapSource;
	
	public  bool		bSndGoodJob;
	
	public  AudioSource PanelSource;
	public  AudioSource GameSource;
	public  MusicManager MusicMgr;
	
	public  ParticleSystem MeterParticles;
	
	public  GameObject GameCenterButton;
	private Vector3 GameCenterInitialPosition;
	
	public  GameObject TwitterButton;
	private Vector3 TwitterInitialPosition;
	
	public  AudioMenuMusicLoop MenuMusicLoop;
	public  MainMenuPanel mainMenuPanel;
	
	void OnEnable()
	{
		// The path is computed only on the first enable, so later moves of the hill in world space
		// do not change the stored local points.
		if(PathPoints == null)
		{
			HillPath.Awake();
			PathPoints = iTweenPath.GetPath(HillPath.pathName);
			LocalPathPoints = new Vector3[PathPoints.Length];
        	
			Matrix4x4 matrix = GreenHillGameObject.transform.worldToLocalMatrix;
			// iTween PathPoints are global, but the puzzle piece is attached to the hill and moves with it so the path needs to be local
			for(int i = 0; i < LocalPathPoints.Length; ++i)
				LocalPathPoints[i] = matrix.MultiplyPoint3x4(PathPoints[i]);
		}
		
		// gameState is assigned only in Start, which Unity runs after the first OnEnable, so that
		// first enable builds the path and stops here.
		if(gameState == null) return;
		
		Debug.Log ("GameOverPanel.OnEnable()");
		bSndGoodJob = false;
		if(VoRecapSource == null)
			VoRecapSource = gameObject.AddComponent<AudioSource>();
		long currentScore = gameState.CurrentScore;
		if(currentScore > gameState.HighestScore)
		{
			gameState.HighestScore = currentScore;
			F84GameCenterBinding.ReportScore("com.f84games.survivalrun.highscores", gameState.HighestScore);
			bSndGoodJob = true;
			achievedHighScore = true;
		}
		else
		{
			achievedHighScore = false;
		}
		gameState.TotalScore += currentScore;
		// Progress below a threshold is reported as a fraction. Example: a total of 25,000,000
		// reports 0.25 toward the first achievement.
		if(gameState.TotalScore > 100000000)
		{ 
			F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.TotalScore0", 1f);
			GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.TotalScore0, true);
			
			if(gameState.TotalScore > 500000000)
			{
				F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.TotalScore1", 1f);
				GameState.Instance.SetIsObjectiveEarned(GameState.SaveKey.TotalScore1, true);
				
			}
			else
			{
				float per = (gameState.TotalScore / 500000000f);
				if(per > 1)
					per = 1;
				
				F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.TotalScore1", per);
			}
		}
		else
		{
			float per = (gameState.TotalScore / 100000000f);
			if(per > 1)
				per = 1;
			
			F84GameCenterBinding.ReportAchievement("com.f84games.survivalrun.TotalScore0", per);
		}
		
		CurrentScoreText	.	Text =	currentScore					.	ToString("n0");
		CurrentDistanceText	.	Text =	gameState.CurrentDistance		.	ToString("n0") + " m";
		
		string currentLevel = gameState.CurrentLevel.ToString();
		if(gameState.CurrentLevel == GameState.MaxLevel)
		{
			currentLevel += " MAX";	
		}
		LevelText			.	Text =	currentLevel;
		CurrentCoinsText	.	Text =	gameState.CurrentCoins			.	ToString("n0");
		TotalCoinsText		.	Text =	gameState.Coins					.	ToString("n0");
		
		// turn on the mask
		
		LevelMeterMask.SetActiveRecursively(true);
		int zennoroMaskLayer = LayerMask.NameToLayer("Mask");
		LevelMeterMask.layer=zennoroMaskLayer;
		GreenHillGameObject.layer = zennoroMaskLayer;
		
		// The distance a level needs is level cubed plus 500 times level. Example: level 10 needs
		// 1,000 + 5,000 = 6,000 m.
		long distanceToNextLevel = gameState.CurrentLevel * gameState.CurrentLevel * gameState.CurrentLevel + 500 * gameState.CurrentLevel; // find the max distance for this level
		currentGoalDistance = distanceToNextLevel;
		// Example: 3,000 m already in level 10 gives a fromT of 0.5.
		fromT = (float)gameState.DistanceInCurrentLevel / distanceToNextLevel;     // get the t value we start using based on the distance we start with from this level.
		NextLevelDistanceText.	Text =	(distanceToNextLevel - gameState.DistanceInCurrentLevel).ToString() + " m";
		gameState.DistanceInCurrentLevel += gameState.CurrentDistance;                       // add the distance we traveled
		startingLevel = gameState.CurrentLevel;                                             // store the starting level in case we score multiple times this run, less math 
		levelCounter = 0;
		// This loop carries the surplus distance into each following level and stops at MaxLevel.
		// Example: level 10 with 3,000 m plus a 4,000 m run gives 7,000, which exceeds 6,000. That
		// leaves 1,000 m in level 11, which needs 6,831 m, so levelCounter is 1 and finalT is
		// about 0.146.
		for (; gameState.DistanceInCurrentLevel >= distanceToNextLevel && gameState.CurrentLevel < GameState.MaxLevel; distanceToNextLevel = gameState.CurrentLevel * gameState.CurrentLevel * gameState.CurrentLevel + 500 * gameState.CurrentLevel)
		{
			gameState.DistanceInCurrentLevel -= distanceToNextLevel;
			gameState.CurrentLevel++;
			levelCounter++;
		}
		
		finalT = (float)gameState.DistanceInCurrentLevel / distanceToNextLevel;    // get the t value we should end at based on our current level & distance
		if(levelCounter > 0)
	        {
	            toT = 1f;    // we are stopping at the end of this level
	        }
	        else
	        {
	            toT = finalT;
	        }
			// VoRecap reads levelCounter, fromT and finalT, so it must run after they are set.
			VoRecap();
			
			
			// At max level the marker is parked at a fixed spot and no meter animation runs.
			if(gameState.CurrentLevel == GameState.MaxLevel)
			{
				ZennoroGameObject.transform.localPosition = new Vector3(-1.745866f,-1.90726f,-0.5f);
				NextLevelDistanceText.	Text =	"";
				LevelText			.	Text =	GameState.MaxLevel.ToString() + " MAX";
				
			}
			else
			{
				BeginMeterMove();	
			}
	        // These subscriptions are removed in OnDisable, so each enable adds exactly one
	        // handler.
	        F84iCadeManager.buttonDown += OnControllerButtonDown;
			
			F84GameCenterManager.playerAuthenticated += OnGameCenterAuthenticated;
			if(F84GameCenterBinding.isPlayerAuthenticated)
			{
				GameCenterButton.transform.localPosition = GameCenterInitialPosition;
			}
			else
			{
				// The button is moved far offscreen instead of deactivated, and
				// OnGameCenterAuthenticated brings it back to its saved position.
				GameCenterButton.transform.localPosition = new Vector3(10000,10000,10000);
			}
			
			if(F84Twitter.IsTwitterAvailable())
			{
				TwitterButton.transform.localPosition = TwitterInitialPosition;
			}	
			else
			{
				TwitterButton.transform.localPosition = new Vector3(10000,10000,10000);	
			}
			
			SessionStats.Instance.UpdateGameFlow(this.name);	
			SessionStats.Instance.OnRunEnd();
			Debug.Log("GameOverPanel::OnEnable complete");
			GameState.Instance.WriteSaveDataToMemCard();
			System.GC.Collect();
	}
	
	void OnDisable()
	{
		F84iCadeManager.buttonDown -= OnControllerButtonDown;
		F84GameCenterManager.playerAuthenticated -= OnGameCenterAuthenticated;
	}
	
	void OnGameCenterAuthenticated()
	{
		// positions the button back to where we expect it after we moved it offscreen
		GameCenterButton.transform.localPosition = GameCenterInitialPosition;
	}
	
	void OnGameCenterPressed()
	{
		F84GameCenterBinding.ShowLeaderboard();
	}

	
	void Start()
	{
		
		gameState = GameState.Instance;
		// The positions are saved here so that OnEnable can restore the buttons after moving them
		// offscreen.
		GameCenterInitialPosition = GameCenterButton.transform.localPosition;
		TwitterInitialPosition = TwitterButton.transform.localPosition;
		
		GameState.GameOver += OnGameOver;
	}
	
	public void OnGameOver(){
		GameState.Instance.TotalGames++;
		PanelSource = gameObject.GetComponent<AudioSource>();
		MusicMgr = GameObject.FindGameObjectWithTag("AudioListener").GetComponent<MusicManager>();
		MusicMgr.Stop();
		PanelSource.playOnAwake = false;
		PanelSource.volume = 0.4f * gameState.MusicVolume;
		PanelSource.Play();
	}
	
    void BeginMeterMove()
    {
        // Each tween sends its t to OnMeterMoveUpdate every frame and calls OnMeterMoveComplete at
        // the end.
        iTween.ValueTo(this.gameObject, iTween.Hash("from",  fromT,
													"to",    toT,
													"speed", 0.5f,
													"ignoretimescale", true,
													"easetype", iTween.EaseType.linear,
													"onupdate",    "OnMeterMoveUpdate",
													"oncomplete",  "OnMeterMoveComplete"));
    }
    
    private void OnMeterMoveUpdate(float t)
    {
        // Uses the hill's local path points, so the marker stays on the hill wherever it has moved.
        ZennoroGameObject.transform.localPosition = iTween.PointOnPath(GameOverPanel.LocalPathPoints, t);
        AspectRatioScaler ars = ZennoroGameObject.GetComponent(typeof(AspectRatioScaler)) as AspectRatioScaler;
		if(ars != null)
			ars.ApplyModifications();
		
        // Example: a goal of 6,000 m at t 0.5 shows 3,000 m remaining.
        NextLevelDistanceText.Text = ((int)(currentGoalDistance - (t*currentGoalDistance))).ToString() + " m";
		AudioMgr.Instance.PlayAtVolume(SfxMeterIncrement,0.2f);
    
    }
    
    /// <summary>
    /// Each completed tween is one level gained. The next tween restarts from 0 and runs to the end
    /// of the level, except the last one, which stops at finalT.
    /// </summary>
    private void OnMeterMoveComplete()
    {
        if(0 < levelCounter)
        {
            levelCounter--;
            fromT = 0.0f;
            AudioMgr.Instance.PlayAtVolume(SfxLevelUp,1f);
            
            if(levelCounter == 0)
            {
                toT = finalT;
            }
            else
            {
                toT = 1f;
            }
            startingLevel++;
			LevelText.Text = startingLevel.ToString();
            // The goal is recomputed for the new level with the same formula, so the
            // remaining-distance text is correct for it.
            currentGoalDistance = startingLevel * startingLevel * startingLevel + 500 * startingLevel;
            BeginMeterMove();
        }
        else
        {
            // The final text uses the stored remainder instead of the tween value, so it shows the
            // exact distance.
            NextLevelDistanceText.Text = (currentGoalDistance - gameState.DistanceInCurrentLevel).ToString() + " m";
            if(achievedHighScore && Application.platform != RuntimePlatform.Android && F84Twitter.IsTwitterAvailable())
            {
				GameState.Instance.DisplayInGameNotification(GameState.GameNotification.TwitterNote);
                    
            }
        }
    }
    
    private void VoRecap()
    {
        VoRecapSource.playOnAwake = false;
        if(bSndGoodJob)
        {
		    // Random.Range with integer arguments excludes the upper bound, so any clip in the
		    // array can be picked.
		    VoRecapSource.clip = VoRecapGood[Random.Range(0,VoRecapGood.Length)];
		    VoRecapSource.Play();
        }
        else
        {
            // Without a high score, the bad voice line plays only when the meter advanced by less
            // than a tenth of a level; each level gained is a whole one.
            if(levelCounter + finalT - fromT < 0.1f)
            {
                // Example: fromT 0.5, finalT 0.55 and no levels gained give 0.05, which plays a
                // bad clip.
                VoRecapSource.clip = VoRecapBad[Random.Range(0,VoRecapBad.Length)];
                VoRecapSource.Play();
            }
            else
            {
                VoRecapSource.clip = VoRecapGood[Random.Range(0,VoRecapGood.Length)];
                VoRecapSource.Play();
            }
        }
    }
	private void OnControllerButtonDown(F84iCadeManager.iCadeState buttonValue)
	{
		// Only these buttons restart play from the recap screen.
		if(buttonValue == F84iCadeManager.iCadeState.ButtonB ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonD ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonF ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonH ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonJ ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonL ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonN ||
		   buttonValue == F84iCadeManager.iCadeState.ButtonS)
		   {
				Debug.Log("GameOverPanel.OnControllerButtonDown");
				UIPanelManager.instance.BringIn("GameplayPanel");
				mainMenuPanel.OnPlayPressed();
		   }
	}
	
	private void OnTwitterPressed()
	{
		string text = "I just scored " + gameState.CurrentScore.ToString("n0") + " points in @SurvivalRunGame with @TrailExpert. http://link.example/survivalrun";
		F84Twitter.ShowTweetSheet(text);
	}
	
	private void OnBackPressed()
	{
		// Each navigation handler switches panels and restarts the menu music, since OnGameOver
		// stopped the game music.
		UIPanelManager.instance.BringIn("LevelSelectPanel");
		MenuMusicLoop.PlayMenuMusic();
	}
	
	private void OnFreeCoinsPressed()
	{
		UIPanelManager.instance.BringIn("MoreCoinsPanel");
		MenuMusicLoop.PlayMenuMusic();
	}
	
	private void OnStorePressed()
	{
		UIPanelManager.instance.BringIn("StorePanel");
		MenuMusicLoop.PlayMenuMusic();
	}
}
