/*
 * Adds a free coins entry, or the free coins title, to the store scroll list when GameState.NOOK
 * is set. On tap, an entry grants 500 coins, sets the matching liked flag, saves and removes
 * itself. Each component instance plays one role chosen by linkType. Start inserts it only while
 * its reward is unclaimed, and the title is taken out once both rewards are claimed.
 */
using UnityEngine;

public class NookFacebookBtn : MonoBehaviour 
{
	public UIScrollList storeList;
	public UIActionBtn facebookBtn;
	
	public SpriteText CoinText;
	public enum LinkType
 	{
		SurvivalRun,
		F84Games,
		FreeCoinsTitle
	};
	public GameObject FreeCoinsTitleObject;
	public IUIListObject FreeCoinsText;
	
 	public LinkType linkType;

	private IUIListObject facebookListObject;
	
	// Use this for initialization
	void Start () 
	{
		if( !GameState.NOOK ) 
			return;
		
		if( Application.platform == RuntimePlatform.Android ||  
			Application.platform == RuntimePlatform.WindowsEditor  ) 
		{
			if( ( !GameState.Instance.IsLikedOnFacebook && linkType == LinkType.SurvivalRun ) || 
				( !GameState.Instance.LikedF84GamesOnFacebook && linkType == LinkType.F84Games ) )
			{
				facebookListObject = (IUIListObject)gameObject.GetComponent(typeof(IUIListObject));
				FreeCoinsText = (IUIListObject)FreeCoinsTitleObject.GetComponent( typeof( IUIListObject ) );
 				// Keeps the title row first: an entry goes to index 1 when the title is already at
 				// index 0, otherwise to index 0, so the final order depends on which Start runs
 				// first.
 				if (storeList.GetItem(0) == FreeCoinsText)
				{
					storeList.InsertItem(facebookListObject, 1);
				}
				else
				{
					storeList.InsertItem(facebookListObject, 0);
				}
				
				 // Add input delegate to each container item
				facebookBtn.AddInputDelegate(OnInput);
			}
		}
		// Unlike link entries, the title is inserted without the platform check, whenever either
		// reward is unclaimed; it gets no tap handler, so OnInput only ever sees SurvivalRun or
		// F84Games.
		if (linkType == LinkType.FreeCoinsTitle )
		{
			if( !GameState.Instance.IsLikedOnFacebook || ( !GameState.Instance.LikedF84GamesOnFacebook ) )
			{
				facebookListObject = (IUIListObject)gameObject.GetComponent(typeof(IUIListObject));
 				storeList.InsertItem(facebookListObject, 0);
			}
		}
	}
	
	private void OnInput( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			if (linkType == LinkType.SurvivalRun )
			{
				GameState.Instance.IsLikedOnFacebook = true;
				int freeCoinsAmount = 500;
				GameState.Instance.Coins += freeCoinsAmount;
				GameState.Instance.TotalCoins += freeCoinsAmount;
				CoinText.Text = GameState.Instance.Coins.ToString( "n0" );
				GameState.Instance.WriteSaveDataToMemCard();
				removeItemFromStore();
				Application.OpenURL("http://www.game-page.example/");
			}
			else
			{
				GameState.Instance.LikedF84GamesOnFacebook = true;
				int freeCoinsAmount = 500;
				GameState.Instance.Coins += freeCoinsAmount;
				GameState.Instance.TotalCoins += freeCoinsAmount;
				CoinText.Text = GameState.Instance.Coins.ToString( "n0" );
				GameState.Instance.WriteSaveDataToMemCard();
				removeItemFromStore();
				
				Application.OpenURL("http://www.studio-page.example/");
			}
		}
	}
	
	/// <summary>
	/// Removes this entry from the list and, once both flags are set, also removes the title row;
	/// it stops after the first match. FreeCoinsText is assigned only in the link branch of Start,
	/// which this title lookup depends on.
	/// </summary>
	private void removeItemFromStore()
	{
		for (int i = 0; i < storeList.Count; i++)
		{
			if (storeList.GetItem(i) == facebookListObject)
			{
				storeList.RemoveItem(i, true);
				
				if (GameState.Instance.IsLikedOnFacebook && GameState.Instance.LikedF84GamesOnFacebook )
				{
					for (int j = 0; j < storeList.Count; j++)
					{
						if (storeList.GetItem(j) == FreeCoinsText)
						{
							storeList.RemoveItem(j, true);	
							
							return;
						}
					}
				}
				return;
			}
		}
	}
}
