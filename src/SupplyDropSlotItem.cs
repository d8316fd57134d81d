using UnityEngine;

/// <summary>
/// Holds one possible supply-drop reward: either a currency amount or a store item that is unlocked
/// or counted up.
/// </summary>
public class SupplyDropSlotItem : MonoBehaviour {


	public enum ItemType{ Currency, StoreItem}
	
	public static int GrubCoinValue = 10000;
	
	public float chanceToSpawn; // the chance the item will spawn in that slot
	public GameObject Icon;
	
	public StoreItem StoreItemReference; // what uniue reward can we give
	public ItemType genericType; // is this a generic StoreItem or currency
	
	// currency reference
	public int currencyAmount; // currency amount
	public CurrencyType currencyType; // is it coins or grubs
	public enum CurrencyType{ Coins, Grubs }
	
	
	/// <summary>
	/// Label for the reward. Coins are always plural, and grubs are singular only when the amount
	/// is 1 or less.
	/// </summary>
	public string CurrencyString{
		get{	return	currencyType == CurrencyType.Coins?"Coins":currencyAmount > 1?"Grubs":"Grub"; }
	}
	
	public float maxPercentRange;
	/// <summary>
	/// Returns true only when currency was paid out. A store-item grant, or an already owned
	/// non-utility item, returns false.
	/// </summary>
	public bool GiveReward(){
		if(genericType == ItemType.Currency){
			if(currencyType == CurrencyType.Coins){
				GameState.Instance.Coins += currencyAmount;
				StoreItem.FireEventCoinsUpdated();
				Debug.Log ("Gave coin reward of: " + currencyAmount);
				return true;
			}	else if(currencyType == CurrencyType.Grubs){
				GameState.Instance.GrubCount += currencyAmount;
					StoreItem.FireEventGrubsUpdated();
					Debug.Log ("Gave grub reward of: " + currencyAmount);
				return true;
			}
			
		}	else{
			// Non-utility items are one-time unlocks. If the save flag is already set, nothing
			// changes and no event fires.
			if(StoreItemReference.Type != StoreItem.ItemType.Utility){		// we grant non-utility items once
				if(!GameState.Instance.GetBool(StoreItemReference.SaveKey)){	// if we don't have it 
					GameState.Instance.SetBool(StoreItemReference.SaveKey, true); // grant the prize
					StoreItem.FireEventItemChanged();
					Debug.Log ("don't have yet! unlocking" );
				}
				
			}	else{	// if it's a Utilty StoreItem we increment the count
				// Utility items stack, so each grant adds exactly one to the saved count.
				int newVal = GameState.Instance.GetInt(StoreItemReference.SaveKey) + 1;
				GameState.Instance.SetInt(StoreItemReference.SaveKey, newVal);
				StoreItem.FireEventItemChanged();
				Debug.Log ("got utility. incrementing to " +  newVal);
			}
			
		}
		return false;
	}
	
	
	
	
	
}
