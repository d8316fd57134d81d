/*
 * Keeps a scrollbar thumb's vertical position matched to the ScrollList's scroll position every
 * frame. Start first rescales the parent's x position for the screen's aspect ratio. SetIsEnabled
 * shows the bar by restoring that x, or hides it by moving the parent off-screen.
 */
using UnityEngine;

public class Scrollbar : MonoBehaviour
{
    public UIScrollList ScrollList;
    private Transform scrollbarTransform;
    private const float StartHeight = 3.67f;
    private const float EndHeight = -4.1f;
    private Vector3 initialPosition;

    /// <summary>
    /// Unity method that gets called when the scripts are loaded.
    /// </summary>
    private void Start()
    {
        this.scrollbarTransform = this.transform;

        //account for aspect ratio
        float screenRatio = (float)Screen.width / (float)Screen.height;

        Vector3 pos = scrollbarTransform.parent.localPosition;
        // Scales x against a 2:3 reference. A 640x960 screen gives a factor of 1, and 768x1024
        // gives 0.75 / 0.667 = 1.125.
        pos.x = pos.x * (screenRatio / (2.0f / 3.0f));
        initialPosition = pos;
        scrollbarTransform.parent.localPosition = pos;
    }

    public void SetIsEnabled(bool isEnabled)
    {
        this.enabled = isEnabled;

        // Enabling restores the position computed in Start. Disabling keeps the current y and z
        // and sets x to 1000.
        Vector3 pos = initialPosition;
        if (!isEnabled)
        {
            pos = scrollbarTransform.parent.localPosition;
            pos.x = 1000f;
        }

        scrollbarTransform.parent.localPosition = pos;
    }


	/// <summary>
	/// Unity method that gets called every frame.
	/// </summary>
    private void Update()
    {
        float scrollPosition = this.ScrollList.ScrollPosition;
        Vector3 pos = scrollbarTransform.localPosition;
        // Maps the scroll position linearly: 0 gives 3.67, 1 gives -4.1, and 0.5 gives 3.67 -
        // 3.885 = -0.215.
        pos.y = StartHeight + scrollPosition * (EndHeight - StartHeight);

        scrollbarTransform.localPosition = pos;
    }
}
