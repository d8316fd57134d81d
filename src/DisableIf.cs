/*
 * Deactivates and unparents the object on a platform whose flag is set, at most once, either at
 * Start or on enable depending on disableOnEnable.
 */
using UnityEngine;

public class DisableIf : MonoBehaviour
{
	public bool iOS;
	public bool Android;
	public bool Nook;
	
	private bool debugAndroid;
	public bool disableOnEnable;
	private bool debugiOS, debugNook;
	
	bool modificationsMade;
	
	// Use this for initialization
	void Start ()
	{

		if(!disableOnEnable)
			makeModifications();
	}

	void OnEnable(){
		if(disableOnEnable)
			makeModifications();
	}
		
	void makeModifications(){
				// The guard makes the check run only once, so later enables leave the object
				// alone.
				if(modificationsMade) return;
				
				if(Application.platform == RuntimePlatform.Android && Android ||
				    Android && debugAndroid)
				{
					
					gameObject.SetActiveRecursively(false);
					gameObject.transform.parent = null;
				}
				if(Application.platform == RuntimePlatform.IPhonePlayer && iOS ||
				    iOS && debugiOS)
				{
					
					gameObject.SetActiveRecursively(false);
					gameObject.transform.parent = null;
				}
				
				if( (GameState.NOOK && Nook) || (Nook && debugNook) ){
					
					gameObject.SetActiveRecursively(false);
					gameObject.transform.parent = null;
				}
				
				// With all three flags set, the object is disabled on every platform.
				if(iOS && Android && Nook){
					gameObject.SetActiveRecursively(false);
					gameObject.transform.parent = null;
				}
				
				// Set even when nothing was disabled, which stops any later check.
				modificationsMade = true;
	}
}
