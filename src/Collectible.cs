using UnityEngine;

public class Collectible : MonoBehaviour
{
	public delegate void CollectedEventHandler(GameObject collectibleGameObject);
	public static event CollectedEventHandler collected;
	
	public Animation HoverAnimation;
	public AnimationState HoverAnimationState;
}
