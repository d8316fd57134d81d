/*
 * Widens the sprite to the full screen width and keeps its height, converted to pixels through
 * worldUnitsPerScreenPixel.
 */
using UnityEngine;

[RequireComponent (typeof(Sprite))]
public class ClampSpriteHorizontal : MonoBehaviour
{
		
	// Use this for initialization
	void Start ()
	{
		Sprite sprite = GetComponent<Sprite>();
		sprite.Start();
		Vector2 newSize = new Vector2(Screen.width, sprite.height / sprite.worldUnitsPerScreenPixel);
		sprite.PixelSize = newSize;
	
	}
	
}
