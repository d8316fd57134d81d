/*
 * Lists every objective with its earned icon, or icon 0 when it is not earned, and shows a button
 * for the achievements view only while the player is authenticated. Rows are built on each later
 * enable and cleared with ClearList(true) on disable, as the first enable is skipped.
 */
using UnityEngine;


public class ObjectivesPanel : MonoBehaviour 
{
    public UIScrollList ScrollList;
    public GameObject ItemPrefab;
    public GameObject GameCenterButton;
    
    private bool isInitialized = false;
    private Vector3 GameCenterInitialPosition;
    
    void OnEnable( )
    {
    	if( ! isInitialized )
    		return;
    	
        for( int i = 0; i < GameState.MaxObjectiveCount; ++i )
        {
            GameObject objectiveListItem = Instantiate( ItemPrefab ) as GameObject;
            ObjectiveItem item = objectiveListItem.GetComponent< ObjectiveItem>();
            
            // Relies on the MaxObjectiveCount objective keys following SingleScore0 in enum order;
            // for i = 2 the key is SingleScore0 + 2.
            GameState.SaveKey key = GameState.SaveKey.SingleScore0 + i;
            item.TitleText.Text = GameState.Instance.GetObjectiveTitle( key );
            item.DescriptionText.Text = GameState.Instance.GetObjectiveDescription( key );
            
            int iconIndex = 0;
            if( GameState.Instance.GetIsObjectiveEarned( key ) )
                iconIndex = GameState.Instance.GetObjectiveIconIndex( key );
            
            for( int j = 0, count2 = item.Icons.Length; j < count2; ++j )
            {
                if( j != iconIndex )
                    item.Icons[j].transform.localScale = Vector3.zero;
            }
            
            ScrollList.AddItem( objectiveListItem );
        }
        
        if( F84GameCenterBinding.isPlayerAuthenticated )
        {
            GameCenterButton.transform.localPosition = GameCenterInitialPosition;
        }
        else
        {
            // Hidden by moving it far outside view; the authenticated event or a later visit puts
            // it back at the position saved in Start.
            GameCenterButton.transform.localPosition = new Vector3( 10000.0f, 10000.0f, 10000.0f );
        }
        
        SessionStats.Instance.UpdateGameFlow(name);
        
        F84GameCenterManager.playerAuthenticated += OnGameCenterAuthenticated;
        
        // Making use of the time spent on the scroll, first scroll is fine cause its  static, second scroll also works fine.
        // Stops the game from chucking good fps when entering and exiting Objective Become Panel multiple times. 
        System.GC.Collect();
    }
    
    private void OnDisable( )
    {
    	if( isInitialized )
    	{
        	ScrollList.ClearList( true );
        }
        
        isInitialized = true;
        
        F84GameCenterManager.playerAuthenticated -= OnGameCenterAuthenticated;
    }
    
    private void Start()
    {
        // Start runs after the skipped first enable, so the saved position is ready before any
        // visit uses it.
        GameCenterInitialPosition = GameCenterButton.transform.localPosition;
    }
    
    private void OnGameCenterAuthenticated( )
    {
        GameCenterButton.transform.localPosition = GameCenterInitialPosition;
    }
    
    private void OnGameCenterPressed()
    {
        F84GameCenterBinding.ShowAchievements();
    }
    
    private void OnBackPressed()
    {
        UIPanelManager.instance.BringIn( "LevelSelectPanel" );
    }
}
