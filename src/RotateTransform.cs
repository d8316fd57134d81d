using UnityEngine;


/// <summary>
/// Spins its object around one local axis at Speed degrees per second, optionally ignoring time
/// scale.
/// </summary>
public class RotateTransform : MonoBehaviour
{
    public float Speed = 50;
    public bool useRealTime = false;
    private float currentTime;
    private float _deltaTime;

    public enum RotationAxis
    {
        X,
        Y,
        Z
    };

    public RotationAxis axis;
    Vector3 rotationVector;

    public enum RotationDirection
    {
        Left,
        Right
    };

    public RotationDirection direction;

	/// <summary>
	/// Unity method that gets called when the scripts are loaded.
	/// </summary>
	void Start()
	{
        // The axis is read only once here, so changing it at runtime has no effect.
        if (axis == RotationAxis.X)
        {
            rotationVector = new Vector3(1, 0, 0);
        }
        else if (axis == RotationAxis.Y)
        {
            rotationVector = new Vector3(0, 1, 0);
        }
        else if (axis == RotationAxis.Z)
        {
            rotationVector = new Vector3(0, 0, 1);
        }
	}

    void OnEnable()
    {
        // Reset on enable so the first delta doesn't include the time before or while disabled.
        currentTime = Time.realtimeSinceStartup;
    }

	/// <summary>
	/// Unity method that gets called every frame.
	/// </summary>
    void Update()
    {
        // Real time keeps the spin going while Time.timeScale is 0, e.g. on the pause screen.
        if (useRealTime)
        {
            _deltaTime = Time.realtimeSinceStartup - currentTime;
            currentTime = Time.realtimeSinceStartup;
        }
        else
        {
            _deltaTime = Time.deltaTime;
        }

        // Left gives a positive angle and Right a negative one; with Speed 50 and a 0.02 s frame,
        // Left turns 1 degree.
        gameObject.transform.Rotate(rotationVector * _deltaTime * Speed * ((direction == RotationDirection.Left) ? 1   :   -1));
    }
}
