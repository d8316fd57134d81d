/*
 * Loads GameplayScene additively in the background at reduced loading priority when started.
 */
using UnityEngine;

public class Test : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{	
		Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
		Application.LoadLevelAdditiveAsync("GameplayScene");
		
	}
}
