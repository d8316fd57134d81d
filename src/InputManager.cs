using UnityEngine;

public class InputManager : MonoBehaviour
{
	public enum SwipeDirection
	{
		Left,
		Right,
		Up,
		Down
	}
}
