/*
 * Drives the main menu. Awake freezes game time and starts the menu music, and on every tenth app
 * start it checks a server for a newer version. Start records where the logo, characters and
 * background bars sit, pushes them away with ResetItems, and then animates them back in two stages
 * after a short delay. Every tween ignores the time scale because time is frozen, and later
 * enables skip the delay and replay the slide-in. Start also sets music volumes and counts
 * launches toward a rating prompt, and the rating callbacks adjust that countdown and save it.
 */
using UnityEngine;
using System.Collections;
using F84iAPFramework;



public class MainMenuPanel : MonoBehaviour 
{
	public GameObject LogoGameObject;
	public GameObject ZennoroGameObject;
	public GameObject BearGameObject;
	public GameObject TopBG;
	public GameObject BottomBG;
	
	public GameObject MoreGames;
	
	public GameObject ComingSoon;
	
	private Vector3 LogoStartPosition;
	private Vector3 ZennoroStartPosition;
	private Vector3 BearStartPosition;
	private Vector3 TopBGStartPosition;
	private Vector3 BottomBGStartPosition;
	
	public AudioSource[] MusicSources;
	public AudioSource[] MusPlyrSources;

	private MusicManager MusicMgr;
	private AudioSource MenuSource;
	private bool hasStartBeenCalled = false;
	
	
	void Awake()
	{
		Time.timeScale = 0f;
		
		MusicMgr = GameObject.FindWithTag ("AudioListener").GetComponent<MusicManager>();
		MenuSource = GameObject.FindWithTag ("AudioListener").GetComponent<AudioSource>();
		MenuSource.playOnAwake = false;
		MenuSource.ignoreListenerVolume = true;
		MenuSource.volume = 0.5f * GameState.Instance.MusicVolume;
		MenuSource.Play();
		
		// AppStarts values of 10, 20, 30 and so on trigger the check; 0 is excluded even though 0
		// % 10 is 0.
		if(GameState.Instance.AppStarts % 10 == 0 && GameState.Instance.AppStarts != 0) // Don't show this on the first start.
		{
			StartCoroutine("IsAppOutDated");
		}
	}
	
	void OnEnable()
	{
		MoreGames.active = true;
		
		ComingSoon.active = false;
		
		// This runs only on re-enables after Start, when the start positions are known. Running
		// tweens are stopped, the items are pushed out again, and the slide-in starts without the
		// 0.15 second delay.
		if(hasStartBeenCalled)
		{
			iTween.Stop();
			
			ResetItems();
			
			OnIntroDelayComplete();
		}
		
		SessionStats.Instance.ResetGameFlow();
		
		SessionStats.Instance.UpdateGameFlow(this.name);
		
		F84iCadeManager.buttonDown += OnControllerButtonDown;
		
		F84RateOurApp.RatedYes += OnRateYes;
		F84RateOurApp.RatedNo += OnRateNo;
		F84RateOurApp.RatedLater += OnRateLater;
	}
	
	void OnDisable()
	{
		F84iCadeManager.buttonDown -= OnControllerButtonDown;
		
		F84RateOurApp.RatedYes -= OnRateYes;
		F84RateOurApp.RatedNo -= OnRateNo;
		F84RateOurApp.RatedLater -= OnRateLater;
	}
	
	void Start () 
	{
		UnityEngine.Camera.mainCamera.gameObject.SetActiveRecursively(false);
		
		// Apply aspect ratio modifications AFTER we disable the minigame cam(s)
		ApplyAspectRatioModifications(BearGameObject);
		ApplyAspectRatioModifications(LogoGameObject);
		ApplyAspectRatioModifications(ZennoroGameObject);
		
		// These are recorded once, after aspect ratio scaling, and ResetItems and the slide-in
		// tweens all measure from them. The background bars use world positions while the
		// characters and logo use local ones, matching the islocal flags in MoveCharacters.
		LogoStartPosition = LogoGameObject.transform.localPosition;
		ZennoroStartPosition = ZennoroGameObject.transform.localPosition;
		BearStartPosition = BearGameObject.transform.localPosition;
		TopBGStartPosition = TopBG.transform.position;
		BottomBGStartPosition = BottomBG.transform.position;
		
		ResetItems();

		// This 0 to 1 value tween only serves as a 0.15 second timer that ends in
		// OnIntroDelayComplete.
		iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.15f, "ignoretimescale", true, "onupdate","OnIntroUpdate", "oncomplete", "OnIntroDelayComplete", "easetype", iTween.EaseType.linear));
		
		//fetch the music player's sources
		MusPlyrSources = GameObject.Find("Music Player").GetComponents<AudioSource>();
		for (int x = 0; x < MusPlyrSources.Length; x++)
		{
			// Music player sources fill MusicSources from slot 2 onward, keeping the first two
			// inspector entries. MusicSources therefore needs at least two more slots than the
			// player has sources.
			MusicSources[x + 2] = MusPlyrSources[x];
		}
			
		for(int i = 0; i < MusicSources.Length; i++)
		{
			MusicSources[i].ignoreListenerVolume = true;
			MusicSources[i].volume = GameState.Instance.MusicVolume;
		}
		
		MusicMgr.volume = GameState.Instance.MusicVolume;
		AudioListener.volume = GameState.Instance.SoundVolume;
		
		F84iCadeManager.InitializeICade();
		
		// A target of 0 turns the rating prompt off. For example, with a target of 5 and
		// LaunchCount at 4, this launch raises the count to 5, the prompt shows, and the next
		// prompt is due 3 launches later. The save is written on every counted launch.
		if(GameState.Instance.TargetLaunchCountForRate > 0)
		{
			GameState.Instance.LaunchCount++;
			if(GameState.Instance.LaunchCount >= GameState.Instance.TargetLaunchCountForRate)
			{
				GameState.Instance.TargetLaunchCountForRate = 3;
				GameState.Instance.LaunchCount = 0;
				F84RateOurApp.Show ("Survival Run");
			}
			GameState.Instance.WriteSaveDataToMemCard();
		}
		
		hasStartBeenCalled = true;
		
		GameState.Instance.CheckForNotification();
	}
	
	void ResetItems()
	{
		// Offsets each item from its recorded start so the tweens can slide it back in. The
		// background bars move 7 units up and down, the logo 7 up, the Zennoro object 19 along x
		// and the bear 19 down.
		Vector3 temp = TopBGStartPosition;
		temp.y += 7;
		TopBG.transform.position = temp;
		
		temp = BottomBGStartPosition;
		temp.y -= 7;
		BottomBG.transform.position = temp;
		
		temp = LogoStartPosition;
		temp.y += 7;
		LogoGameObject.transform.localPosition = temp;
		
		temp = ZennoroStartPosition;
		temp.x += 19;
		ZennoroGameObject.transform.localPosition = temp;
		
		temp = BearStartPosition;
		temp.y -= 19;
		BearGameObject.transform.localPosition = temp;
	}
	
	void OnIntroUpdate(float t)
	{
		
	}
	
	void ApplyAspectRatioModifications(GameObject _object)
	{
		AspectRatioScaler[] aspectRatioComps = _object.GetComponents<AspectRatioScaler>();
		
		foreach(AspectRatioScaler aspectRatioComp in aspectRatioComps)
		{
			aspectRatioComp.ApplyModifications();
		}
	}
	
	void OnIntroDelayComplete()
	{
		
		// Only the top bar's tween has an oncomplete, so MoveCharacters starts when the top bar
		// lands, 0.25 seconds later.
		iTween.MoveTo(TopBG, iTween.Hash("position", TopBGStartPosition, "time", 0.25f, "ignoretimescale", true, "easetype", iTween.EaseType.easeOutCubic, "oncompletetarget", this.gameObject, "oncomplete", "MoveCharacters"));
		iTween.MoveTo(BottomBG, iTween.Hash("position", BottomBGStartPosition, "time", 0.25f, "ignoretimescale", true, "easetype", iTween.EaseType.easeOutCubic));
	}
	
	void MoveCharacters()
	{
		iTween.MoveTo(BearGameObject, iTween.Hash("position", BearStartPosition, "time", 0.25f, "ignoretimescale", true, "islocal", true, "easetype", iTween.EaseType.easeOutCubic));
		iTween.MoveTo(ZennoroGameObject, iTween.Hash("position", ZennoroStartPosition, "time", 0.25f, "ignoretimescale", true, "islocal", true, "easetype", iTween.EaseType.easeOutCubic));
		iTween.MoveTo(LogoGameObject, iTween.Hash("position", LogoStartPosition, "time", 0.25f, "ignoretimescale", true, "islocal", true, "easetype", iTween.EaseType.easeOutCubic));
	}
	
	public void OnPlayPressed()
	{
		UIPanelManager.instance.BringIn("LevelSelectPanel");
	}

	public void OnAchievementsPressed()
	{
		UIPanelManager.instance.BringIn ("ObjectivesPanel");
	}

	public void OnOptionsPressed()
	{
		UIPanelManager.instance.BringIn("OptionsPanel");
	}

	public void OnStatsPressed()
	{
		UIPanelManager.instance.BringIn("StatsPanel");
		
	}
	
	public void OnStorePressed()
	{
		UIPanelManager.instance.BringIn("StorePanel");
	}

	public void PlayTitleMusic()
	{
		MusicMgr.Stop();
		MenuSource.Play();
	}
	
	private void OnMoreGamesPressed()
	{
		// On Android the page opens through Application.OpenURL; other platforms show it in an
		// in-app web view.
		if(Application.platform == RuntimePlatform.Android) Application.OpenURL("http://www.game-site.example/more_games.php");
		else F84WebView.ShowURL ("http://www.game-site.example/more_games.php");
	}
	
	void OnControllerButtonDown(F84iCadeManager.iCadeState buttonValue)
	{
		if(buttonValue == F84iCadeManager.iCadeState.A || buttonValue == F84iCadeManager.iCadeState.B 
			|| buttonValue == F84iCadeManager.iCadeState.C || buttonValue == F84iCadeManager.iCadeState.D
			|| buttonValue == F84iCadeManager.iCadeState.E || buttonValue == F84iCadeManager.iCadeState.F
			|| buttonValue == F84iCadeManager.iCadeState.G || buttonValue == F84iCadeManager.iCadeState.H)
		{
			Debug.Log("MainMenuPanel.OnControllerButonDown");
			UIPanelManager.instance.BringIn("LevelSelectPanel");
		}
	}

	void OnRateYes()
	{
		// Yes and No both set the target to 0, which stops further prompts through the check in
		// Start. Later sets it to 5, so the prompt returns after five more launches.
		GameState.Instance.TargetLaunchCountForRate = 0;
		GameState.Instance.LaunchCount = 0;
		GameState.Instance.WriteSaveDataToMemCard();
		
		Application.OpenURL("itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=503421893");
	}
	
	void OnRateNo()
	{
		GameState.Instance.TargetLaunchCountForRate = 0;
		GameState.Instance.LaunchCount = 0;
		GameState.Instance.WriteSaveDataToMemCard();
	}
	
	void OnRateLater()
	{
		GameState.Instance.TargetLaunchCountForRate = 5;
		GameState.Instance.LaunchCount = 0;
		GameState.Instance.WriteSaveDataToMemCard();
	}
	
	IEnumerator IsAppOutDated()
	{
		bool AppIsOutDated = false;
		
		Debug.Log("checking version");
		string versionUrl = "http://version.game-site.example/endless_runner/php/survival-run-version.php";
		if(GameState.NOOK) versionUrl = "http://www.game-site.example/version/nook-version.php";
		else if(Application.platform == RuntimePlatform.Android) versionUrl = "http://www.game-site.example/version/android-version.php";

		
		WWW version_get = new WWW(versionUrl);
		yield return version_get;
		
		// A failed request counts as up to date, so network trouble never shows the update note.
		if (version_get.error != null)
		{
			Debug.Log("Error trying to get version num");
			AppIsOutDated = false;
		}
		else
		{
			Debug.Log(version_get.text);
			
			// This is an exact string comparison, so any text other than CurrentVersion counts as
			// out of date, not only a higher version.
			if(version_get.text != GameState.CurrentVersion)
			{
				AppIsOutDated = true;
			}
			else
			{
				AppIsOutDated = false;
			}
		}
		
		if(AppIsOutDated)
		{
			GameState.Instance.DisplayInGameNotification(GameState.GameNotification.UpdateNote);
		}
	}
}
