/*
 * Fills the pause screen when it opens and drives its confirmation popup. The run's score,
 * distance and coins are shown, or zeros in zen mode. The next objective's title, description and
 * one icon are shown, or cleared when there is none or zen mode is on. The new-game and main-menu
 * buttons both bring the popup on screen and record in isMainMenuExitQueued which action a
 * confirmation should perform. Cancel and confirm move the popup back off-screen, and confirm acts
 * on that flag.
 */
using UnityEngine;

public class PausePanel : MonoBehaviour
{
    public SpriteText CurrentScoreText;
    public SpriteText CurrentDistanceText;
    public SpriteText CurrentCoinsText;
    public AudioSource[] GameSource;
    public AudioSource MenuSource;
    
    public GameObject QuitPopup;
    public SpriteText QuitText;

    public ObjectiveItem NextObjective;

    /// <summary>
    /// Set to false by OnNewGamePressed and to true by OnMainMenuPressed, and read by
    /// OnQuitConfirmed. It defaults to false, so a confirm with no earlier press starts a new game.
    /// </summary>
    bool isMainMenuExitQueued;
    bool isQuitPopupDisplayed;
    /// <summary>
    /// Unity method that gets called when this object becomes enabled or active.
    /// </summary>
    private void OnEnable()
    {
        if (!GameState.Instance.ZenModeActive)
        {
            // The "n0" format adds group separators and drops decimals, so 12345 shows as "12,345"
            // under an English culture.
            this.CurrentScoreText.Text = GameState.Instance.CurrentScore.ToString("n0");
            this.CurrentDistanceText.Text = GameState.Instance.CurrentDistance.ToString("n0") + " m";
            this.CurrentCoinsText.Text = GameState.Instance.CurrentCoins.ToString("n0");
        }
        else
        {
            this.CurrentScoreText.Text = "0";
            this.CurrentDistanceText.Text = "0 m";
            this.CurrentCoinsText.Text = "0";
        }

        // Looked up on every enable, replacing any value assigned in the inspector. An object
        // tagged "AudioListener" with an AudioSource must exist, or this line throws.
        this.MenuSource = GameObject.FindGameObjectWithTag("AudioListener").GetComponent<AudioSource>();

        // The popup is hidden by moving it far away rather than deactivating it. The press
        // handlers move it back to (0, 1, -10).
        QuitPopup.transform.localPosition = new Vector3(1000, 1000, 1000);

        GameState.SaveKey nxtObjective = GameState.Instance.GetNextObjective();
        if (nxtObjective != GameState.SaveKey.ObjectiveNone && !GameState.Instance.ZenModeActive)
        {
            //sets the text
            NextObjective.TitleText.Text = GameState.Instance.GetObjectiveTitle(nxtObjective);
            NextObjective.DescriptionText.Text = GameState.Instance.GetObjectiveDescription(nxtObjective);

            //set the icon
            int objectiveIcon = GameState.Instance.GetObjectiveIconIndex(nxtObjective);

            // Exactly one icon is shown, by scale. With objectiveIcon 2 and four icons, icons 0, 1
            // and 3 get zero scale and icon 2 gets scale 1. An index outside the array leaves
            // every icon hidden.
            for (int i = 0; i < NextObjective.Icons.Length; i++)
            {
                if (i != objectiveIcon)
                    NextObjective.Icons[i].transform.localScale = Vector3.zero;
                else
                    NextObjective.Icons[i].transform.localScale = new Vector3(1, 1, 1);
            }
        }
        else
        {
            NextObjective.TitleText.Text = string.Empty;
            NextObjective.DescriptionText.Text = string.Empty;
            for (int i = 0; i < NextObjective.Icons.Length; i++)
            {
                NextObjective.Icons[i].transform.localScale = Vector3.zero;
            }
        }

        // Reports this GameObject's name to SessionStats each time the panel opens.
        SessionStats.Instance.UpdateGameFlow(this.name);
    }

    /// <summary>
    /// Unity method that gets called when the scripts are loaded.
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Event handler for UIHighLevelHelper's OnClick event.
    /// </summary>
    private void OnResumePressed()
    {
        // Restores normal game speed.
        Time.timeScale = 1;
    }

    // "do you want to restart" pops up
    // quit popup ( newgamepressed)
    private void OnNewGamePressed()
    {
        isMainMenuExitQueued = false;

        isQuitPopupDisplayed = true;

        QuitPopup.transform.localPosition = new Vector3(0, 1, -10);

        QuitText.Text = "Are you sure you want to start a new game?";
        
    }


    // "are you sure you want to exit" pops up
    // quit popup ( main menu pressed) 
    private void OnMainMenuPressed()
    {
        isMainMenuExitQueued = true;

        isQuitPopupDisplayed = true;

        QuitPopup.transform.localPosition = new Vector3(0, 1, -10);

        QuitText.Text = "Are you sure you want to exit?";
    }

    private void OnQuitCancelled()
    {
        isQuitPopupDisplayed = false;

        QuitPopup.transform.localPosition = new Vector3(1000, 1000, 1000);
    }

    private void OnQuitConfirmed()
    {
        isQuitPopupDisplayed = false;

        QuitPopup.transform.localPosition = new Vector3(1000, 1000, 1000);

        // The flag set by the button that opened the popup picks the branch.
        if (isMainMenuExitQueued)
        {
            UIPanelManager.instance.BringIn("LevelSelectPanel");

            // Turns off the gameplay camera and its children before the menu audio starts.
            Camera.mainCamera.gameObject.SetActiveRecursively(false);

            MenuSource.Play();
        }
        else
        {
            UIPanelManager.instance.BringIn("GameplayPanel");

            // GameplayPanel is brought in before the new-game event fires.
            GameState.FireEventStartNewGame();
        }
    }
}
