using UnityEngine;

/// <summary>
/// Quit screen: resume, or leave gameplay by shutting off the game camera and starting menu music.
/// </summary>
public class QuitPanel : MonoBehaviour
{
    public AudioSource MenuSource;

    /// <summary>
    /// Unity method that gets called when this object becomes enabled or active.
    /// </summary>
    private void OnEnable()
    {
        SessionStats.Instance.UpdateGameFlow(this.name);
    }

    /// <summary>
    /// Event handler for UIHighLevelHelper's OnClick event.
    /// </summary>
    private void OnResumePressed()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Event handler for UIHighLevelHelper's OnClick event.
    /// </summary>
    private void OnGameplayExited()
    {
        // MenuSource must be assigned in the inspector; unlike PausePanel, this panel never looks
        // it up.
        Camera.mainCamera.gameObject.SetActiveRecursively(false);

        MenuSource.Play();
    }
}
