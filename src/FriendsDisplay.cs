/*
 * Builds a vertical list of FriendPane objects cloned from a prefab, parents them to this object,
 * and caps the list at maxNumPanes. Start adds nine identical sample entries, so with a cap of
 * five only the first five are created. addFriendPane takes the rank from the current list count
 * or from a given position, and stacks appended panes downward from panesOrigin. The scroll and
 * tab button handlers only log their own names.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendsDisplay : MonoBehaviour {
    public GameObject friendPane;
    private int currentScroll;
    public int maxNumPanes = 5;
    private List<GameObject> friendPanes = new List<GameObject>();
    public Vector2 panesOrigin = new Vector2(0, 3.5f);
    public float panesSpacing = 2;
		
	// Initialization
	private void Start() {
        FacebookFriendInfo friend = new FacebookFriendInfo();
        friend.name = "Friend";
        friend.score = 10000;
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
        addFriendPane(friend);
    }
	
	// Update is called once per frame
	private void Update() {}

    public int NumPanes {
        get {
            return friendPanes.Count;
        }
    }

    /// <summary>
    /// A position other than -1 skips placement, so the pane keeps the prefab's local position; in
    /// that case position only sets the displayed rank.
    /// </summary>
    public void addFriendPane(FacebookFriendInfo friendInfo, int position=-1) {
        if (NumPanes >= maxNumPanes) {
            return;
        }
        GameObject friendPaneObject = (GameObject) Instantiate(friendPane);
        friendPaneObject.transform.parent = transform;
        int paneRank;
        if (position == -1) {
            paneRank = NumPanes;
            // Panes step downward: with an origin y of 3.5 and spacing of 2, the third pane (rank
            // 2) sits at y = -0.5.
            float y = panesOrigin.y + paneRank * -panesSpacing;
            friendPaneObject.transform.localPosition = 
                new Vector3(panesOrigin.x, y, -1);
        }
        else {
            paneRank = position;
        }
        FriendPane friendPaneComponent = friendPaneObject.GetComponent<FriendPane>();
        // With a null friendInfo the labels and rank stay unset, but the pane still counts toward
        // the cap.
        if (friendInfo != null) {
            friendPaneComponent.assignFriendInfo(friendInfo);
            friendPaneComponent.setRank(paneRank+1);
        }
        friendPanes.Add(friendPaneObject);
    }

    public void updateToScrollPosition(int position) {
    
    }

    public void onScrollUpButtonClicked() {
        Debug.Log("onScrollUpButtonClicked()");
    }

    public void onScrollDownButtonClicked() {
        Debug.Log("onScrollDownBtnClicked()");
    }

    public void onFriendsButtonClicked() {
        Debug.Log("onFriendsButtonClicked()");
    }

    public void onWorldWideButtonClicked() {
        Debug.Log("onWorldWideButtonClicked()");
    }
}
