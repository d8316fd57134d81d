using UnityEngine;

/// <summary>
/// One friend of the Facebook web build, as the page sends it and the friends display shows it.
/// </summary>
public class FacebookFriendInfo
{
	public string name;
	public string picUrl;
	public string squarePicUrl;
	public string facebookId;
	public long score;
	public long totalDistance;
	public long longestRun;
	public Texture2D squarePicTexture;
}
