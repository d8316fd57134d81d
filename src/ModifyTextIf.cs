/*
 * At start, replaces the text of spriteText with newText when the running platform matches one of
 * the enabled flags (Android, iOS or the NOOK build). The private debug flags would force a match
 * if set to true.
 */
using UnityEngine;

public class ModifyTextIf : MonoBehaviour 
{
	public SpriteText spriteText;
	public bool Android;
	public bool iOS;
	public bool Nook;
	
	bool debugAndroid = false;
	bool debugiOS = false;
	bool debugNook = false;
	
	public string newText;
	
	// Use this for initialization
	void Start () 
	{
		if(Application.platform == RuntimePlatform.Android && Android || Android && debugAndroid)
		{
			spriteText.Text = newText;
		}
		if(Application.platform == RuntimePlatform.IPhonePlayer && iOS || iOS && debugiOS)
		{
			spriteText.Text = newText;
		}
		if(GameState.NOOK && Nook || Nook && debugNook)
		{
			spriteText.Text = newText;
		}
	}
}
