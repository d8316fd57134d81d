using UnityEngine;

/// <summary>
/// The survival store: shows coins and grubs, equips the gear bought or tapped, runs the supply
/// drop and the Sherpa, and sends the player for more coins or grubs when he has too few.
/// </summary>
public class StorePanel : MonoBehaviour
{
	public static bool IsScrollingToGear = false;
	
	public SpriteText CoinText;
	public SpriteText GrubText;
	public UIScrollList ScrollList;
	public UIListItemContainer GearScrollToItem;
	public GameObject SupplyDrop;
	public SherpaPopup SherpaPopup;
	
	private bool hasStarted = false;
	
	void Start()
	{
		hasStarted = true;
		Subscribe();
		OnCoinsUpdated();
		OnGrubsUpdated();
	}
	
	void OnEnable()
	{
		// The first enable, at scene load, comes before Start and does nothing.
		if( !hasStarted )
		{
			return;
		}
		
		Subscribe();
		GameState.Instance.StoreEntrances++;
		SessionStats.Instance.UpdateGameFlow(name);
		OnCoinsUpdated();
		OnGrubsUpdated();
		HideSupplyDrop();
		SherpaPopup.transform.localPosition = new Vector3(1000f, 1000f, 1000f);
		
		if( IsScrollingToGear )
		{
			IsScrollingToGear = false;
			ScrollList.ScrollToItem(GearScrollToItem, 0f);
		}
		else
		{
			ScrollList.ScrollListTo(0f);
		}
	}
	
	void OnDisable()
	{
		StoreItem.CoinsUpdated -= OnCoinsUpdated;
		StoreItem.GrubsUpdated -= OnGrubsUpdated;
		StoreItem.NotEnoughCoins -= OnNotEnoughCoins;
		StoreItem.NotEnoughGrubs -= OnNotEnoughGrubs;
		StoreItem.GearSelected -= OnGearSelected;
		StoreItem.SupplyDropBought -= OnSupplyDropBought;
		StoreItem.LevelBought -= OnLevelBought;
	}
	
	void Subscribe()
	{
		// Removed first, so Start and a later enable never add a handler twice.
		OnDisable();
		StoreItem.CoinsUpdated += OnCoinsUpdated;
		StoreItem.GrubsUpdated += OnGrubsUpdated;
		StoreItem.NotEnoughCoins += OnNotEnoughCoins;
		StoreItem.NotEnoughGrubs += OnNotEnoughGrubs;
		StoreItem.GearSelected += OnGearSelected;
		StoreItem.SupplyDropBought += OnSupplyDropBought;
		StoreItem.LevelBought += OnLevelBought;
	}
	
	void OnCoinsUpdated()
	{
		CoinText.Text = GameState.Instance.Coins.ToString("n0");
	}
	
	void OnGrubsUpdated()
	{
		GrubText.Text = GameState.Instance.GrubCount.ToString();
	}
	
	void OnNotEnoughCoins()
	{
		MoreCoinsPanel.IsScrollingToCoins = true;
		UIPanelManager.instance.BringIn("MoreCoinsPanel");
	}
	
	void OnNotEnoughGrubs()
	{
		UIPanelManager.instance.BringIn("MoreCoinsPanel");
	}
	
	// A tapped gear comes off when it is on; else it goes into a free slot, or replaces the first
	// when both are taken.
	void OnGearSelected(StoreItem.Gear gear)
	{
		GameState state = GameState.Instance;
		int slot;
		if( state.GetGearAtIndex(0) == gear || state.GetGearAtIndex(1) == gear )
		{
			slot = state.GetGearAtIndex(0) == gear ? 0 : 1;
			state.SetGearAtIndex(slot, StoreItem.Gear.None);
			Debug.Log("Unequipped " + gear);
			return;
		}
		
		slot = state.GetGearAtIndex(0) == StoreItem.Gear.None ? 0 : state.GetGearAtIndex(1) == StoreItem.Gear.None ? 1 : 0;
		state.SetGearAtIndex(slot, gear);
		Debug.Log("Equipped " + gear + " in slot " + slot);
	}
	
	void OnSupplyDropBought()
	{
		SupplyDrop.transform.localPosition = new Vector3(0f, 0f, -5f);
		foreach( SupplyDropSlot slot in SupplyDrop.GetComponents<SupplyDropSlot>() )
		{
			slot.startSpin();
		}
	}
	
	void OnLevelBought()
	{
		GameState.Instance.TotalSherpasUsed++;
		SherpaPopup.transform.localPosition = new Vector3(0f, 0f, -5f);
		SherpaPopup.Show();
		SessionStats.Instance.OnSherpaUsed();
	}
	
	void CloseSupplyDrop()
	{
		HideSupplyDrop();
		// The rewards are saved when the drop closes.
		GameState.Instance.WriteSaveDataToMemCard();
	}
	
	void HideSupplyDrop()
	{
		SupplyDrop.transform.localPosition = new Vector3(1000f, 1000f, 1000f);
	}
	
	void OnBackPressed()
	{
		UIPanelManager.instance.BringIn("LevelSelectPanel");
	}
	
	void OnMoreCoinsPressed()
	{
		UIPanelManager.instance.BringIn("MoreCoinsPanel");
	}
}
