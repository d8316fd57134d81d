/*
 * Fills one friend row's text labels and picture from a FacebookFriendInfo record.
 * assignFriendInfo sets name, score, total distance and longest run, and sets the picture only
 * when a texture is present. The rank label is not touched there; the caller sets it separately
 * through setRank.
 */
using UnityEngine;

public class FriendPane : MonoBehaviour {
    public Sprite friendPicSprite;
    public SpriteText friendName;
    public SpriteText highScore;
    public SpriteText longestRun;
    public SpriteText rank;
    public SpriteText totalDistance;
		
	// Initialization
	private void Start() {}
	
	// Update is called once per frame
	private void Update() {}

    public void assignFriendInfo(FacebookFriendInfo friendInfo) {
        setName(friendInfo.name);
        setScore(friendInfo.score);
        setTotalDistance(friendInfo.totalDistance);
        setLongestRun(friendInfo.longestRun);
        // Unity's object-to-bool conversion skips a null or destroyed texture, so the sprite keeps
        // whatever picture it already had.
        if (friendInfo.squarePicTexture) {
            setPic(friendInfo.squarePicTexture);
        }
    }

    public void setRank(int value) {
        // A value of 3 is shown as "#3".
        rank.Text = "#" + value.ToString();
    }
	
	public void setLongestRun(long value){
		longestRun.Text = value.ToString();
	}
	
	public void setTotalDistance(long value){
		totalDistance.Text = value.ToString();
	}
	
	public void setName(string value){
		friendName.Text = value;
	}
	
	public void setScore(long value){
		highScore.Text = value.ToString();
	}
	
	public void setPic(Texture2D texture) {
		// A new material is created on every call, using the shader looked up by that name.
		Material material = new Material(Shader.Find("Texture Only Blended No Fog"));
        friendPicSprite.SetMaterial(material);
        friendPicSprite.SetTexture(texture);
        // The sprite takes the texture's pixel size, so a 50x50 texture gives a 50x50 sprite.
        friendPicSprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
	}
}
