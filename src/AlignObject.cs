/*
 * Moves the object horizontally to the midpoint of two chosen x values when play starts, and draws
 * editor guide lines for the bounds, the current centre and the computed midpoint.
 */
using UnityEngine;

public class AlignObject : MonoBehaviour
{

	public float leftValue;
	public float rightValue;
	public float currentCenter;
	float alignedCenter;
	public float gizmoLineLength = 3;

	// Use this for initialization
	void Start ()
	{
		// Worked example: leftValue -2 and rightValue 6 give an aligned centre of 2, which becomes
		// the local x.
		alignedCenter = (leftValue + rightValue)/2;
		Vector3 lp = transform.localPosition;
		lp.x =  alignedCenter;
		transform.localPosition = lp;
	}
	
	 void OnDrawGizmosSelected() {
		drawLineForValue(leftValue, Color.red);
		drawLineForValue(rightValue, Color.red);
		drawLineForValue(currentCenter, Color.blue);
		// The midpoint is recomputed here so the green line follows edits made in the inspector
		// outside play mode.
		alignedCenter = (leftValue + rightValue)/2;
		drawLineForValue(alignedCenter, Color.green);
		
	}
	
	void drawLineForValue(float _value, Color _color){
		float currentYHeight = gizmoLineLength;
		Gizmos.color = _color;
	   	Vector3 topP = new Vector3();
	    // Each line is offset from the object's world x, not its local x.
	    topP.x = gameObject.transform.position.x + _value;
	   	topP.y += gameObject.transform.position.y + currentYHeight / 2;
	    Vector3 bottomP = topP;
	    bottomP.y -= currentYHeight;
	   	Gizmos.DrawLine(topP, bottomP);
	}
	
	
}
