using UnityEngine;

/// <summary>
/// Turns the finger into the runner's controls: a drag becomes a swipe, two quick taps a double
/// tap, both raised as static events; the tilt is the device's sideways acceleration scaled by
/// the player's sensitivity.
/// </summary>
public class InputManager : MonoBehaviour
{
	public enum SwipeDirection
	{
		Left,
		Right,
		Up,
		Down
	}
	
	public delegate void SwipeEventHandler(SwipeDirection direction);
	public delegate void TapEventHandler();
	
	public static event SwipeEventHandler swipe;
	public static event TapEventHandler doubleTap;
	
	// A drag shorter than this share of the screen's height is a tap.
	private const float SwipeScreenRatio = 0.05f;
	// Two taps closer than this many real seconds are a double tap.
	private const float DoubleTapTime = 0.3f;
	
	private Vector3 pressPosition;
	private bool isPressed;
	private float lastTapTime = -1f;
	
	/// <summary>
	/// Sideways tilt; the default sensitivity of 0.5 passes it on unscaled.
	/// </summary>
	public static float Tilt
	{
		get { return Input.acceleration.x * GameState.Instance.Sensitivity * 2f; }
	}
	
	void Update()
	{
		if( Input.GetMouseButtonDown(0) )
		{
			pressPosition = Input.mousePosition;
			isPressed = true;
		}
		else if( Input.GetMouseButtonUp(0) && isPressed )
		{
			isPressed = false;
			Vector3 drag = Input.mousePosition - pressPosition;
			if( drag.magnitude >= SwipeScreenRatio * Screen.height )
			{
				SwipeDirection direction;
				if( Mathf.Abs(drag.x) > Mathf.Abs(drag.y) )
				{
					direction = drag.x < 0f ? SwipeDirection.Left : SwipeDirection.Right;
				}
				else
				{
					direction = drag.y < 0f ? SwipeDirection.Down : SwipeDirection.Up;
				}
				if( swipe != null )
				{
					swipe(direction);
				}
			}
			else if( lastTapTime >= 0f && Time.realtimeSinceStartup - lastTapTime <= DoubleTapTime )
			{
				lastTapTime = -1f;
				if( doubleTap != null )
				{
					doubleTap();
				}
			}
			else
			{
				lastTapTime = Time.realtimeSinceStartup;
			}
		}
	}
}
