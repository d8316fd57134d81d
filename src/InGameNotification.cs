/*
 * A notification popup whose Type property drives everything: setting it fills the header and body
 * text for that kind of notification and decides which button row sits at the origin. The Twitter
 * row is placed there only for TwitterNote, and the normal row for every other kind. The buttons
 * call DismissNotification, which moves the whole object to (1000,1000,1000), or OnTweetPressed,
 * which dismisses the popup and then opens a tweet sheet with the current score.
 */
using UnityEngine;
using F84iAPFramework;

public class InGameNotification : MonoBehaviour
{
	public SpriteText headerText;
	public SpriteText bodyText;
	
	public Transform normalButtonSet;
	public Transform twitterButtonSet;
	
	GameState.GameNotification _Type;
	public GameState.GameNotification Type
	{
		get {return _Type;}
		set
		{
			_Type = value;
			// Enum values without a case here leave the previous header and body text in place.
			switch(_Type)
			{
			case GameState.GameNotification.CharacterNote :
				headerText.Text = "Looking Good!";
				bodyText.Text = "Check out all the different characters in the store!";
				break;
			case GameState.GameNotification.FacebookNote :
				headerText.Text = "Get Free Coins!";
				bodyText.Text = "Like Survival Run and GARVETEC Games on Facebook for free coins!";
				break;

			case GameState.GameNotification.GearNote :
				headerText.Text = "Gear Extravaganza!";
				bodyText.Text = "Be sure to try out different gear combinations for the best results!";
				break;

			case GameState.GameNotification.SherpaNote :
				headerText.Text = "Wise Wisdom Awaits!";
				bodyText.Text = "Talk to the Sherpa to auto level up!";
				break;

			case GameState.GameNotification.SupplyDropNote :				
				headerText.Text = "Looking to Spend Some Grubs?";
				bodyText.Text = "A supply drop could come in handy right now!";
				break;

			case GameState.GameNotification.TwitterNote :
				headerText.Text = "New High Score!";
				bodyText.Text = "Congratulations! Don't forget to post your high score on Twitter!";
				break;

			case GameState.GameNotification.UpdateNote :
				headerText.Text = "Your Version of Survival Run is Out of Date";
				
				string store = "the App Store";
				// The NOOK flag is checked before the platform, so a NOOK build gets its own store
				// name even if the platform reports Android. Every other build falls back to the
				// App Store.
				if (GameState.NOOK) store = "the Nook Store";
				else if (Application.platform == RuntimePlatform.Android) store = "Google Play";
				
				bodyText.Text = "Be sure to head to " + store + "  to update now!";
				break;
			}
			
			if (_Type == GameState.GameNotification.TwitterNote)
			{
				twitterButtonSet.localPosition = Vector3.zero;
				normalButtonSet.localPosition = new Vector3(1000,1000,1000);
			}
			else
			{
				normalButtonSet.localPosition = Vector3.zero;
				twitterButtonSet.localPosition = new Vector3(1000,1000,1000);
			}
		}
	}
	
	public void DismissNotification()
	{
		this.gameObject.transform.position = new Vector3(1000,1000,1000);
	}
	
	public void OnTweetPressed()
	{
		DismissNotification();
		// ToString("n0") formats the score with group separators and no decimals, so 1234567
		// becomes "1,234,567" under an English culture. Dismissing first moves the popup away
		// before the sheet opens.
		string tweetString = "I just scored " + GameState.Instance.CurrentScore.ToString("n0") + " points in @SurvivalRunGame with @BearZennoro. http://goo.gl/P8dDp";
		F84Twitter.ShowTweetSheet(tweetString);
	}
	
	private void Start()
	{
		this.gameObject.transform.parent = null; // Detach this from its parent.
	}
}
