using UnityEngine;

/// <summary>
/// The game music on the "AudioListener" object. A set is one of the "Music Player" sources,
/// found by its clip's name; volume applies to all of them.
/// </summary>
public class MusicManager : MonoBehaviour
{
	private float musicVolume = 1f;
	
	public float volume
	{
		get { return musicVolume; }
		set
		{
			musicVolume = value;
			foreach( AudioSource source in Sources() )
			{
				source.volume = value;
			}
		}
	}
	
	AudioSource[] Sources()
	{
		GameObject musicPlayer = GameObject.Find("Music Player");
		return musicPlayer != null ? musicPlayer.GetComponents<AudioSource>() : new AudioSource[0];
	}
	
	public void Play(string setName)
	{
		Stop();
		AudioSource[] sources = Sources();
		foreach( AudioSource source in sources )
		{
			if( source.clip != null && source.clip.name == setName )
			{
				source.volume = musicVolume;
				source.Play();
				return;
			}
		}
		// An unknown set plays the first source.
		if( sources.Length > 0 )
		{
			sources[0].volume = musicVolume;
			sources[0].Play();
		}
	}
	
	public void Stop()
	{
		foreach( AudioSource source in Sources() )
		{
			source.Stop();
		}
	}
}
