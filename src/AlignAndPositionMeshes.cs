using UnityEngine;

public class AlignAndPositionMeshes : MonoBehaviour {

	public GameObject leftMeshGameObject;
	public GameObject rightMeshGameObject;
	
	Mesh leftMesh;
	Mesh rightMesh;
	
	// The X vaue of the point you want to middle the mesh on.
	public float centerPoint;
	
	public float spaceBetweenMeshes;
	
	float widthOfCombinedMeshes;
	
	// We can't predetermine the widths of meshes at runtime, so we do it in LateUpdate.
	void OnEnable () {
	}
	
	/// <summary>
	/// Runs every frame because mesh bounds and positions can change after enable. Both targets
	/// need a MeshFilter or the frame is skipped.
	/// </summary>
	void LateUpdate () {
		
		MeshFilter leftMeshFilter = leftMeshGameObject.GetComponent<MeshFilter>();
		MeshFilter rightMeshFilter = rightMeshGameObject.GetComponent<MeshFilter>();

		if(!leftMeshFilter || !rightMeshFilter) return;
		
		leftMesh = leftMeshFilter.sharedMesh;
		rightMesh = rightMeshFilter.sharedMesh;
		
		// trying to figure out how much to translate the second mesh so the meshes don't overlap
		// we do this by setting the last mesh's position to the first mesh's, then adding the first mesh's width to the last mesh's x
		Vector3 firstLocalPosition = leftMeshGameObject.transform.localPosition;
		Vector3 secondLocalPosition = rightMeshGameObject.transform.localPosition;
		
		// Places the right mesh one gap past the left mesh's width. Bounds are in mesh space, so
		// this assumes unscaled children.
		secondLocalPosition.x = firstLocalPosition.x + leftMesh.bounds.size.x + spaceBetweenMeshes;
		
		// then set it!
		rightMeshGameObject.transform.localPosition = secondLocalPosition;
		
		// The gap is counted once. Example: widths 2 and 3 with a gap of 0.5 give 5.5.
		widthOfCombinedMeshes = leftMesh.bounds.size.x + spaceBetweenMeshes + rightMesh.bounds.size.x;
		
		// center of the rect composed of the meshes we just defined the size of above
		float midpointOfMeshes = leftMeshGameObject.transform.localPosition.x + widthOfCombinedMeshes / 2;
		// measure how much they other weel is off from where it should be
		float translateAmount = gameObject.transform.localPosition.x + centerPoint - midpointOfMeshes; 
		Vector3 leftMeshPosition = leftMeshGameObject.transform.localPosition;
		Vector3 rightMeshPosition = rightMeshGameObject.transform.localPosition;
		leftMeshPosition.x += translateAmount;
		rightMeshPosition.x += translateAmount;
		// and be done with it
		leftMeshGameObject.transform.localPosition = leftMeshPosition;
		rightMeshGameObject.transform.localPosition = rightMeshPosition;
	}
	
	 void OnDrawGizmosSelected() {
		drawLineForValue(centerPoint, Color.red);
	}
	
	/// <summary>
	/// Draws a vertical gizmo line at an x offset from this object's world position, centred on its
	/// y.
	/// </summary>
	void drawLineForValue(float _value, Color _color){
		float currentYHeight = 2f;
		Gizmos.color = _color;
	   	Vector3 topP = new Vector3();
	    topP.x = gameObject.transform.position.x + _value;
	   	topP.y += gameObject.transform.position.y + currentYHeight / 2;
	    Vector3 bottomP = topP;
	    bottomP.y -= currentYHeight;
	   	Gizmos.DrawLine(topP, bottomP);
	}
	
}
