/*
 * Shifts this object's local position by moveBy once at start when one of its enabled platform
 * flags matches the running platform: Android and iOS by runtime platform, Nook by GameState.NOOK.
 */
using UnityEngine;

public class MoveIf : MonoBehaviour
{
    public bool iOS = false;
    public bool Android = false;
    public bool Nook = false;

    public Vector3 moveBy = new Vector3(0f,0f,0f);
    
    // Debug Tools
    private bool debugiOS = false;
    private bool debugAndroid = false;
    private bool debugNook = false;

    // Use this for initialization
    void Start()
    {
        ApplyModifications( );
    }
    
    //Move the UIButton as required.
    public void ApplyModifications( )
    {
        if( ( ( Application.platform == RuntimePlatform.Android && Android ) || ( Android && debugAndroid ) ) || 
            ( ( Application.platform == RuntimePlatform.IPhonePlayer && iOS ) || ( iOS && debugiOS ) ) ||
            ( ( GameState.NOOK && Nook ) || ( Nook && debugNook ) ) )
        {
            // The shift is additive, so calling ApplyModifications again moves the object again;
            // for example, moveBy (0, -10, 0) applied twice lowers it by 20.
            gameObject.transform.localPosition += moveBy;
        }
    }
}
