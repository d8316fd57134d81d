/*
 * Scales and shifts the object once at Start when the screen aspect ratio lies strictly between
 * two bounds.
 */
using UnityEngine;

public class AspectRatioScaler : MonoBehaviour
{

	public Vector2 forRatioBetween;
	public Vector3 scaleBy = new Vector3(0.9f, 0.9f, 0.9f);
	public Vector3 moveBy = new Vector3(0,0,0);
	public void ApplyModifications(){
		// Example: 1920 by 1080 gives 1.78, which is inside the bounds 1.7 and 1.8.
		float currentAspectRatio = (float)Screen.width / (float)Screen.height;
	
		if(currentAspectRatio > forRatioBetween.x && currentAspectRatio < forRatioBetween.y)
		{	
			gameObject.transform.localScale = scaleBy;
			// Scale is set outright, but moveBy is added again on every call.
			gameObject.transform.localPosition += moveBy;
		}
		
	}
	
	
	
	// Use this for initialization
	void Start ()
	{
		ApplyModifications();
	}
}
