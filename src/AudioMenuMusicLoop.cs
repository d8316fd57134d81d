using UnityEngine;

/// <summary>
/// Leaving a run for the menus: stops the game music and plays the menu source.
/// </summary>
public class AudioMenuMusicLoop : MonoBehaviour
{
	public void PlayMenuMusic()
	{
		GameObject audioListener = GameObject.FindWithTag("AudioListener");
		audioListener.GetComponent<MusicManager>().Stop();
		audioListener.GetComponent<AudioSource>().Play();
	}
}
