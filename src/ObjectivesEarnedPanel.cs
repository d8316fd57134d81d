/*
 * Fills a scroll list with one row per most recently earned objective, each showing its title, its
 * description and only its earned icon. It returns to the game over panel on Next or on any
 * controller button A to H. The first enable is skipped and the first disable only sets
 * isInitialized, so rows are built on later visits and destroyed again when the panel is left.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectivesEarnedPanel : MonoBehaviour
{
    public UIScrollList ScrollList;
    public GameObject ItemPrefab;
    public Scrollbar Slidebar;
	
	private bool isInitialized = false;
	
	
    private void OnEnable( )
    {
    	if( ! isInitialized )
    		return;
    		
        List<GameState.SaveKey> lastEarnedObjectives = GameState.Instance.ObjectivesLastEarned;
        
        for( int i = 0, count = lastEarnedObjectives.Count; i < count; ++i )
        {
            GameObject objectiveListItem = Instantiate( ItemPrefab ) as GameObject;
            ObjectiveItem item = objectiveListItem.GetComponent< ObjectiveItem>();
            
            item.TitleText.Text = GameState.Instance.GetObjectiveTitle( lastEarnedObjectives[i] );
            item.DescriptionText.Text = GameState.Instance.GetObjectiveDescription( lastEarnedObjectives[i] );
            int iconIndex = GameState.Instance.GetObjectiveIconIndex( lastEarnedObjectives[i] );

            // Hides every icon but the earned one by scaling it to zero; an index outside the
            // array hides them all.
            for( int j = 0, count2 = item.Icons.Length; j < count2; ++j )
            {
                if( j != iconIndex )
                    item.Icons[j].transform.localScale = Vector3.zero;
            }
            
            Debug.Log(item.TitleText.Text + "-" + item.DescriptionText.Text);
            ScrollList.AddItem( objectiveListItem );
        }
        
        // The scrollbar is enabled only when there are more than five rows, for example six earned
        // objectives.
        Slidebar.SetIsEnabled( ScrollList.Count > 5 ? true : false );
        
        SessionStats.Instance.UpdateGameFlow(name);
        
        // Subscribed per visit and removed in OnDisable, so controller presses only act while this
        // panel is shown.
        F84iCadeManager.buttonDown += OnControllerButtonDown;
        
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
        
        F84iCadeManager.buttonDown -= OnControllerButtonDown;
        
        isInitialized = true;
    }
    
    private void OnControllerButtonDown ( F84iCadeManager.iCadeState buttonValue )
    {
        switch( buttonValue )
        {
            case F84iCadeManager.iCadeState.A:
            case F84iCadeManager.iCadeState.B:
            case F84iCadeManager.iCadeState.C:
            case F84iCadeManager.iCadeState.D:
            case F84iCadeManager.iCadeState.E:
            case F84iCadeManager.iCadeState.F:
            case F84iCadeManager.iCadeState.G:
            case F84iCadeManager.iCadeState.H:
            {
                UIPanelManager.instance.BringIn( "GameOverPanel" );
                break;
            }
        }
    }
    
    private void OnNextPressed()
    {
        UIPanelManager.instance.BringIn( "GameOverPanel" );
    }
}
