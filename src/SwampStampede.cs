using UnityEngine;

public class SwampStampede : MonoBehaviour
{
    public Animation[] GatorAnimations;
	
	void Awake()
	{
		// vary the speed and start time of the animations
		foreach(Animation gator in GatorAnimations)
		{
			// Every entry must have a "snap" clip. Random speed and start phase keep the gators
			// from snapping in unison.
			AnimationState gatorState = gator["snap"];
			gatorState.speed = Random.Range(1.5f, 2.0f);
			gatorState.normalizedTime = Random.Range(0.0f, 1.0f);
		}
	}
}
