using UnityEngine;

/// <summary>
/// Plays one-shot sounds and voice lines at the player's sound volume. Made on first use.
/// </summary>
public class AudioMgr : MonoBehaviour
{
	private static AudioMgr instance;
	
	private AudioSource source;
	
	public static AudioMgr Instance
	{
		get
		{
			if( instance == null )
			{
				GameObject audioGameObject = new GameObject("AudioMgr");
				instance = audioGameObject.AddComponent<AudioMgr>();
				instance.source = audioGameObject.AddComponent<AudioSource>();
				instance.source.playOnAwake = false;
			}
			return instance;
		}
	}
	
	public void PlayAtVolume(AudioClip clip, float volume = 1f)
	{
		source.PlayOneShot(clip, volume * GameState.Instance.SoundVolume);
	}
	
	public void PlayVO(AudioClip[] clips)
	{
		if( clips == null || clips.Length == 0 )
		{
			return;
		}
		PlayAtVolume(clips[Random.Range(0, clips.Length)]);
	}
}
