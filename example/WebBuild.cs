using UnityEngine;

/// <summary>
/// The Facebook web build's objects: FacebookManager with its friends display, friend pane prefab
/// and friends camera.
/// </summary>
public static class WebBuild
{
	public static void Build(Camera guiCamera)
	{
		FacebookManager manager = Blank.With<FacebookManager>("FacebookManager");
		manager.friendsCamera = Blank.With<Camera>("FriendsCamera", manager.transform);
		manager.friendsDisplay = Blank.With<FriendsDisplay>("FriendsDisplay", manager.transform);
		// Room for the display's nine sample panes and the friends the page sends.
		manager.friendsDisplay.maxNumPanes = 20;
		FriendPane pane = Blank.Fill(Blank.With<FriendPane>("FriendPane"));
		manager.friendsDisplay.friendPane = PlayerLoop.MakePrefab(pane.gameObject);
	}
}
