/*
 * Drives the options screen: three drag sliders set music volume, sound volume and sensitivity as
 * values from 0 to 1, and three toggles flip tutorial, friend markers and zen mode in GameState.
 * Changes are kept in GameState and written to save data when the panel is disabled on later
 * visits. Each later enable restores every slider and toggle from GameState one frame after
 * showing, and Start removes rows marked by DisableIf for the current platform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OptionsPanel : MonoBehaviour
{
    /// <summary>
    /// Slider x range in world units. Its width of 3.2 is the divisor used to map a position to a 0
    /// to 1 value, so changing either end needs that constant changed too.
    /// </summary>
    private const float SliderMin = -0.4f;
    private const float SliderMax = 2.8f;
    
    public Transform MusicSliderTransform;
    public Transform SoundSliderTransform;
    public Transform SensitivitySliderTransform;

    public GameObject TutorialOnGameObject;
    public GameObject TutorialOffGameObject;
    
    public GameObject FriendGameObject;
    public GameObject FriendOnGameObject;
    public GameObject FriendOffGameObject;
    
    public GameObject ZenModeGameObject;    
    public GameObject ZenModeOnGameObject;
    public GameObject ZenModeOffGameObject;
    
    public Camera GUICamera;
    
    public SpriteText VersionText;
    public UIScrollList optionsList;
    
    public MusicManager MusicMgr;
    
    public AudioSource[] MusicSources;
    public AudioSource[] MusPlyrSources;
    
    /// <summary>
    /// Cached in Start, which runs before any later enable, so OnDisplayed can use it.
    /// </summary>
    private GameState gameState;
    
    private bool isInitialized = false;
    
    void OnDisable( )
    {
    	// The first disable comes from setup, so nothing is saved then.
    	if( isInitialized )
    	{
        	GameState.Instance.WriteSaveDataToMemCard();
    	}
    	isInitialized = true;
    }
    
    void OnEnable( )
    {
    	if( isInitialized )
    	{
    	    StartCoroutine( OnDisplayed( ) );
    	    
			SessionStats.Instance.UpdateGameFlow(name);
        }
    }

    // Use this for initialization
    void Start( )
    { 
        gameState = GameState.Instance;
        RemoveDisabledElementsFromScrollList();
        
        VersionText.Text = "Survival Run: v" + gameState.Version;
    }
    
    private IEnumerator OnDisplayed( )
    {
        // Hard one frame delay to allow GO to be properly set active and scaled
        yield return null;
        
        SetMusicVolume( gameState.MusicVolume );
        SetSoundVolume( gameState.SoundVolume );
        SetTutorial( gameState.IsTutorialActive );
        SetFriendMarker( gameState.AreFriendMarkersActive );
        SetZenMode( gameState.ZenModeActive );
        SetSensitivity( gameState.Sensitivity );
    }
    
    private void OnMusicMoved( )
    {
        // Converts the pointer to world x with the GUI camera and clamps it to the slider range;
        // for example, x = 1.2 gives (1.2 + 0.4) / 3.2 = 0.5, and x = 3.0 is clamped to 2.8,
        // giving 1.
        float x = GUICamera.ScreenToWorldPoint( Input.mousePosition ).x;
        
        if( x > SliderMax )
            x = SliderMax;
        else if( x < SliderMin )
            x = SliderMin;
        
        Vector3 pos = MusicSliderTransform.position;
        pos.x = x;
        MusicSliderTransform.position = pos;
        
        float volume = ( x - SliderMin ) / 3.2f;
        gameState.MusicVolume = volume;
        
        // Copies the audio sources on the object named "Music Player" into MusicSources from index
        // 2 on, so that object must exist and MusicSources must hold at least two more entries
        // than it has sources.
        MusPlyrSources  = GameObject.Find("Music Player").GetComponents<AudioSource>();
        
        for( int i = 0, count = MusPlyrSources.Length; 
            i < count; ++i )
        {
            MusicSources[i+2] = MusPlyrSources[i];
        }
        
        for(int i = 0, count = MusicSources.Length; 
            i < count; ++i )
        {
            // Music sources ignore the listener volume, so the sound slider, which sets
            // AudioListener.volume, does not also scale music.
            MusicSources[i].ignoreListenerVolume = true;
            MusicSources[i].volume = volume;
        }
        
        MusicMgr.volume = volume;
    }
    
    private void OnSoundMoved( )
    {
        float x = GUICamera.ScreenToWorldPoint( Input.mousePosition ).x;
        
        if( x > SliderMax )
            x = SliderMax;
        else if( x < SliderMin )
            x = SliderMin;
        
        Vector3 pos = SoundSliderTransform.position;
        pos.x = x;
        SoundSliderTransform.position = pos;
        
        float volume = ( x - SliderMin ) / 3.2f;
        gameState.SoundVolume = volume;
        
        // Sets the global listener volume, which affects every source except those marked to
        // ignore it.
        AudioListener.volume = volume;
    }
    
    private void OnSensitivityMoved( )
    {
        float x = GUICamera.ScreenToWorldPoint( Input.mousePosition ).x;
        
        if( x > SliderMax )
            x = SliderMax;
        else if( x < SliderMin )
            x = SliderMin;
        
        Vector3 pos = SensitivitySliderTransform.position;
        pos.x = x;
        SensitivitySliderTransform.position = pos;
        
        // Same clamped mapping as the volume sliders, so sensitivity is also stored from 0 to 1.
        float sensitivity = ( x - SliderMin ) / 3.2f;
        gameState.Sensitivity = sensitivity;
    }
    
    private void OnTutorialPressed( )
    {
        gameState.IsTutorialActive = !gameState.IsTutorialActive;
        SetTutorial( gameState.IsTutorialActive );
    }
    
    private void OnFriendMarkersPressed( )
    {
        gameState.AreFriendMarkersActive = !gameState.AreFriendMarkersActive;
        SetFriendMarker( gameState.AreFriendMarkersActive );
    }
    
    private void OnZenModePressed( )
    {
        gameState.ZenModeActive = !gameState.ZenModeActive;
        SetZenMode( gameState.ZenModeActive );
    }
    
    private void SetMusicVolume( float t )
    {
        Vector3 pos = MusicSliderTransform.localPosition;
        // Inverse of the drag mapping: t = 0.5 puts the handle at -0.4 + 1.6 = 1.2.
        pos.x = SliderMin + ( t * 3.2f );
        MusicSliderTransform.localPosition = pos;
    }
    
    private void SetSoundVolume( float t )
    {
        Vector3 pos = SoundSliderTransform.localPosition;
        pos.x = SliderMin + ( t * 3.2f );
        SoundSliderTransform.localPosition = pos;
    }
    
    private void SetTutorial( bool isOn )
    {
        if( isOn )
        {
            TutorialOnGameObject.SetActiveRecursively( true );
            TutorialOffGameObject.SetActiveRecursively( false );
        }
        else
        {
            TutorialOnGameObject.SetActiveRecursively( false );
            TutorialOffGameObject.SetActiveRecursively( true );
        }
    }
    
    private void SetFriendMarker( bool isOn )
    {
        if( isOn )
        {
            FriendOnGameObject.SetActiveRecursively( true );
            FriendOffGameObject.SetActiveRecursively( false );
        }
        else
        {
            FriendOnGameObject.SetActiveRecursively( false );
            FriendOffGameObject.SetActiveRecursively( true );
        }
    }
    
    private void SetZenMode( bool isOn )
    {
        if( isOn )
        {
            ZenModeOnGameObject.SetActiveRecursively( true );
            ZenModeOffGameObject.SetActiveRecursively( false );
        }
        else
        {
            ZenModeOnGameObject.SetActiveRecursively( false );
            ZenModeOffGameObject.SetActiveRecursively( true );
        }
    }
    
    private void SetSensitivity( float t )
    {
        Vector3 pos = SensitivitySliderTransform.localPosition;
        pos.x = SliderMin + ( t * 3.2f );
        SensitivitySliderTransform.localPosition = pos;
    }
    
    /// <summary>
    /// Rebuilds optionsList from its sceneItems, dropping each row whose DisableIf has the flag for
    /// the running platform set (iOS on iPhone, Android on Android). Rows without DisableIf are
    /// kept, and the kept rows are re-added in order after ClearList(false).
    /// </summary>
    public void RemoveDisabledElementsFromScrollList()
    {
        List<GameObject> itemsToKeepList = new List<GameObject>();
        
        for ( int i = 0 ; i < optionsList.sceneItems.Length; ++i)
        {   
            DisableIf item = optionsList.sceneItems[i].GetComponent<DisableIf>();
            
            if (item)
            {
                if ( ( 
                     item.iOS && Application.platform == RuntimePlatform.IPhonePlayer ) || 
                     ( item.Android && Application.platform == RuntimePlatform.Android ) )
                    {
                        continue;
                        
                    } 
            }
            itemsToKeepList.Add(optionsList.sceneItems[i]);
        }
        
        optionsList.ClearList( false );
        
        for ( int i = 0; i < itemsToKeepList.Count; ++i )
        {
            optionsList.AddItem( itemsToKeepList[i]);
        }   
    }
    
    
    private void OnBackPressed( )
    {
        UIPanelManager.instance.BringIn( "LevelSelectPanel" );
    }
}
