/*
 * Runs the level-select screen. Each time it is enabled, it resets the scroll list to its first
 * page, shows the best score and places icons for the two equipped gear slots. It also listens for
 * controller buttons until it is disabled. Arrow taps and scroll snaps both go through
 * SetArrowColors, so the darker arrow follows the current page. Play, from a tap or any of
 * controller buttons A to H, restores the time scale, switches music and brings in the gameplay
 * panel.
 */
using UnityEngine;
using F84iAPFramework;

public class LevelSelectPanel : MonoBehaviour
{
    public UIScrollList ScrollList;
	public SpriteText HighScoreText;

	public GameObject[] GearIcons;
	public GameObject[] QuestionIcons;
	public Transform[] IconMarkers;
	
	public MeshRenderer LeftButtonMeshRenderer;
	public MeshRenderer RightButtonMeshRenderer;

	/// <summary>
	/// Set only in Start. Unity calls OnEnable before Start on first activation, so this is false
	/// during the first OnEnable, which skips GC.Collect. It also stops OnPlayPressed from using
	/// the audio references before Start has found them.
	/// </summary>
	bool hasStarted = false;
	
	private MusicManager MusicMgr;
	private AudioSource MenuSource;
	
	void Start()
	{	
		hasStarted = true;

		MusicMgr = GameObject.FindWithTag ("AudioListener").GetComponent<MusicManager>();
		MenuSource = GameObject.FindWithTag("AudioListener").GetComponent<AudioSource>();
		
		ScrollList.AddItemSnappedDelegate(OnItemSnapped);
	}
	
	void OnEnable()
	{		
		LeftButtonMeshRenderer.material.color = new Color(0.117647058823529f,0.117647058823529f,0.117647058823529f);
		RightButtonMeshRenderer.material.color = Color.white;
		
		ScrollList.ScrollToItem(0, 0);
		
		HighScoreText.Text = GameState.Instance.HighestScore.ToString("n0");

		// Gear values are shifted down by one to index GearIcons, so gear value 3 selects
		// GearIcons[2]. A value of 0 gives -1, which matches no icon and leaves the question mark
		// showing.
		int leftIndex = (int)GameState.Instance.GetGearAtIndex(0) - 1;
		int rightIndex = (int)GameState.Instance.GetGearAtIndex(1) - 1;

		// By default, set everything to the question mark
		QuestionIcons[0].transform.localPosition = IconMarkers[0].localPosition;
		QuestionIcons[1].transform.localPosition = IconMarkers[1].localPosition;

		// First, set everything to not show
		foreach(GameObject tempGearIcon in GearIcons)
		{
			tempGearIcon.transform.localPosition = new Vector3(1000,0,0);
		}
		
		if(GearIcons.Length > 0)
		{
			for(int i=0; i<GearIcons.Length; i++)
			{
				// If both slots hold the same gear, the else-if places that icon only at the left
				// marker, and the right question mark stays.
				if(i == leftIndex)
				{
					GearIcons[i].transform.localPosition = IconMarkers[0].localPosition;
					QuestionIcons[0].transform.localPosition = new Vector3(1000,0,0);
				}
				else if(i == rightIndex)
				{
					GearIcons[i].transform.localPosition = IconMarkers[1].localPosition;
					QuestionIcons[1].transform.localPosition = new Vector3(1000,0,0);	
				}
			}
		}

		SessionStats.Instance.UpdateGameFlow(this.name);
		
		// First play doesn't need any kind of cleanup.
		if (hasStarted)
		{
            System.GC.Collect();
		}   
		
		// On NOOK builds the list is trimmed to its first page, removing items from the end until
		// one remains.
		if (GameState.NOOK) removeExtraScrollScreens();
		
		F84iCadeManager.buttonDown += OnControllerButtonDown;
	}
	
	void OnDisable()
	{
		F84iCadeManager.buttonDown -= OnControllerButtonDown;
	}

	void OnItemSnapped(IUIListObject item)
	{
		SetArrowColors(item.Index);
	}
	
	void OnPlayPressed()
	{
		Debug.Log ("OnPlayPressed(): hasStarted: " + hasStarted);
		if(hasStarted)
		{
			Debug.Log("OnPlayPressed");
			// Time scale may still be 0 from the main menu's Awake, so it is set back to 1 before
			// gameplay starts.
			Time.timeScale = 1f;

			MusicMgr.Play("Set1");
			MenuSource.Stop ();

			UIPanelManager.instance.BringIn("GameplayPanel");
			
			GameState.FireEventStartNewGame();
		}
	}
	
	void OnGearPressed ()
	{
		// The static flag is set before the store panel comes in, so that panel can read it when
		// it opens.
		StorePanel.IsScrollingToGear = true;
		UIPanelManager.instance.BringIn("StorePanel");
	}
	
	
	void OnRightArrowTapped()
	{
		SetArrowColors(1);
		ScrollList.ScrollToItem(ScrollList.GetItem(1), 1f);
	}
	void OnLeftArrowTapped()
	{
		SetArrowColors(0);
		ScrollList.ScrollToItem(ScrollList.GetItem(0), 1f);
	}
	void SetArrowColors(int index)
	{
		// Index 0 darkens the left arrow; every other index darkens the right one.
		if(index == 0)
		{
			LeftButtonMeshRenderer.material.color = new Color(0.117647058823529f,0.117647058823529f,0.117647058823529f);
			RightButtonMeshRenderer.material.color = Color.white;
		}
		else
		{
			LeftButtonMeshRenderer.material.color = Color.white;
			RightButtonMeshRenderer.material.color = new Color(0.117647058823529f,0.117647058823529f,0.117647058823529f);
		}
	}
	
	
	void OnControllerButtonDown(F84iCadeManager.iCadeState buttonValue)
	{
		if(buttonValue == F84iCadeManager.iCadeState.A || buttonValue == F84iCadeManager.iCadeState.B 
			|| buttonValue == F84iCadeManager.iCadeState.C || buttonValue == F84iCadeManager.iCadeState.D
			|| buttonValue == F84iCadeManager.iCadeState.E || buttonValue == F84iCadeManager.iCadeState.F
			|| buttonValue == F84iCadeManager.iCadeState.G || buttonValue == F84iCadeManager.iCadeState.H)
		{
			Debug.Log("LevelSelectPanel.OnControllerButonDown");
			OnPlayPressed();
		}
	}
	
	
	private void removeExtraScrollScreens()
	{
		while(ScrollList.Count > 1)
		{
			ScrollList.RemoveItem(ScrollList.Count - 1, true);
		}
	}
}
