using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// @class SupplyDropSlot
///
/// @note This class controls each individual spin of supply drops. 
/// To start drop rolling - call startSpin() don't touch update
/// </summary>
public class SupplyDropSlot : MonoBehaviour
{
	public List<GameObject> slotItemList = new List<GameObject>();
	
	public float centerOffset = 2.0f;
	public float itemScale = 1.0f;

	public enum SlotType
	{
		Currency,
		StoreItems
	}
	
	public SlotType Type;
	
	public Transform SlotItemPosition;
	
	public UIScrollList StoreScrollList;
	
	private GameObject currentSlotItem;
	
	/// <summary>
	/// Speed of the slot drop and the speed it the slot drop will decrement - the feel of the supply drop can be customized with this variables
	/// </summary>
	public float spinSpeed;
	
	private float currentSpinSpeed;
	
	public float spinDecrement;
	
	private Vector3 slotItemStartPos;
	
	private Vector3 slotItemEndPos;
	
	// how soon after tapping the supply drop will start stopping
	public float timeAfterTapUntilStop;
	
	private float timeUntilStop;
	
	private bool spinning;
	
	private bool shouldStop;
	
	private bool lastSpinIsNext;
	
	private bool onLastSpin;
	
	public GameObject[] slotMasks;
	
	public Camera maskCameraReference;
	
	public float waitTimeBeforeSlowdown;
	
	private float currentWaitTimeBeforeSlowdown;
	
	public SpriteText RewardText;
	
	private string initialRewardText;

	private SupplyDropSlot[] slotComponents;
	
	private float currentTimeUntilAutoClose;
	
	/// <summary>
	/// how soon to stop the supply-drop after all the slots are done spinning
	/// </summary>
	private float timeUntilAutoClose = 2;
	
	private float totalCost;
		
	private float totalPercentage;
	
	private float currentTime;
	
	private float _deltaTime;
	
	private float lastTimeTicked;
	
	public AudioClip tickAudioClip;
		
	public AudioClip currencyAudioClip;
	
	public AudioClip gearAudioClip;
	
	public static int MaskLayerNumber = 13;
	
    void Start()
	{
		// A store-item reel with an empty list is filled from the store. Any other reel must have
		// its items assigned already and only needs masking.
		if (Type == SlotType.StoreItems && slotItemList.Count == 0)
		{
			cloneRelevantStoreItems();
		}
		else
		{
			setupMaskingForCurrency();
		}
		
		for (int i = 0; i < slotMasks.Length; i++)
		{
			slotMasks[i].layer = MaskLayerNumber;
		}
		
		// The weights need the final item list, so this must run after the list is filled.
		determineTotalCost();
		
		initialRewardText = RewardText.Text;
		
		// All reels share this GameObject; the array is used to check whether every reel has
		// stopped.
		slotComponents = gameObject.GetComponents<SupplyDropSlot>();
	}
	
	void setupMaskingForCurrency()
	{		
		for (int i = 0; i < slotItemList.Count; i++)
		{
			Sprite tempSprite = slotItemList[i].GetComponent<Sprite>();
			
			tempSprite.SetCamera(maskCameraReference);
			
			slotItemList[i].layer = MaskLayerNumber;
		}
	}
	
	void cloneRelevantStoreItems()
	{
		GameObject[] storeItemsList = StoreScrollList.sceneItems;
		
		
		for (int i = 0, C = storeItemsList.Length; i < C; ++i)
		{
			StoreItem tempStoreItem = storeItemsList[i].GetComponent<StoreItem>();

			if (tempStoreItem && tempStoreItem.Icon)
			{
				// && binds tighter than ||, so the NOOK/platform check limits only wallpapers. The
				// default character and flag are never offered.
				if (Type == SlotType.StoreItems && 
					(tempStoreItem.SaveKey != GameState.SaveKey.Character0 && tempStoreItem.SaveKey != GameState.SaveKey.FlagDefault) &&
					(tempStoreItem.Type == StoreItem.ItemType.Character || tempStoreItem.Type == StoreItem.ItemType.Flag ||
					 tempStoreItem.Type == StoreItem.ItemType.Gear ||
					tempStoreItem.Type == StoreItem.ItemType.Utility || tempStoreItem.Type == StoreItem.ItemType.Wallpaper && (GameState.NOOK || Application.platform != RuntimePlatform.Android))
					)
				{
					//create gameobject for list
					GameObject tempGameObject = new GameObject();
					
					//add a SupplyDropSlotItem as a component of it
					tempGameObject.AddComponent<SupplyDropSlotItem>();
					
					//set it
					SupplyDropSlotItem tempSupplyDropSlotItem = tempGameObject.GetComponent<SupplyDropSlotItem>();
					
					//set the type of this one to store item
					tempSupplyDropSlotItem.genericType = SupplyDropSlotItem.ItemType.StoreItem;				
			
					//set the icon and name of it to that of the store item it is linked to
					tempSupplyDropSlotItem.Icon = Instantiate(tempStoreItem.Icon) as GameObject;
				
					tempSupplyDropSlotItem.StoreItemReference = tempStoreItem.GetComponent<StoreItem>();

					//add it to our list
					slotItemList.Add(tempGameObject);
				
					Sprite tempSprite = (tempSupplyDropSlotItem.Icon.GetComponent<Sprite>());
					
					tempSprite.SetCamera(maskCameraReference);
					
					// Clone and icon go on the mask layer and render through the mask camera, the
					// same as the slot masks.
					tempGameObject.layer = 	tempSupplyDropSlotItem.Icon.layer = 
						tempSupplyDropSlotItem.gameObject.layer = MaskLayerNumber;
								
					tempSupplyDropSlotItem.Icon.transform.parent = tempGameObject.transform;
					
					tempGameObject.transform.parent = SlotItemPosition;
					tempGameObject.transform.position = new Vector3(0, 0, 0);
					// localPosition is set last, so the clone ends at the origin of
					// SlotItemPosition.
					tempGameObject.transform.localPosition = new Vector3(0, 0 , 0);									
					
					//set the icon object transform
					tempSupplyDropSlotItem.Icon.transform.position = new Vector3(0, 0, 0);
					tempSupplyDropSlotItem.Icon.transform.localPosition = new Vector3(0, 0, 0);		
					
					tempSupplyDropSlotItem.Icon.transform.localScale = new Vector3(itemScale, itemScale, itemScale);
				}
			}
		}
	}
	
	void OnEnable()
	{
		// Reset on enable so the first Update delta doesn't include the time spent disabled.
		currentTime = Time.realtimeSinceStartup;
	}
	
    public void startSpin()
	{
		lastTimeTicked = Time.realtimeSinceStartup;
		
		//let the reward text know this is our first try
		RewardText.Text = initialRewardText;
		
		//set the positions for the items to fly from
		slotItemStartPos = SlotItemPosition.position;
		// Items enter centerOffset above the centre and are swapped out centerOffset below it.
		slotItemStartPos.y += centerOffset;
		
		slotItemEndPos = SlotItemPosition.position;
		slotItemEndPos.y -= centerOffset;
		
		//littlehack to set all to unactivated in viewer if viewer using
		deactivateAllSlotItems();
		displayRandomItem();
		
		//set the boolean to be true based off this slot is done
		spinning = true;
		
		//set the initial spin speed
		currentSpinSpeed = spinSpeed;
		
		lastSpinIsNext = false;
		onLastSpin = false;
		shouldStop = false;
	}
	
	public void requestStop()
	{
		if(shouldStop == false)
		{
			// Only the first tap starts the stop timers; repeated taps don't restart them.
			currentWaitTimeBeforeSlowdown = waitTimeBeforeSlowdown;
			
			timeUntilStop = timeAfterTapUntilStop;
			
			shouldStop = true;
		}
		
		int notDonespinningCount = 0;
			
		for (int i = 0; i < slotComponents.Length;i++)
		{
			if(slotComponents[i].isSpinning() == true)
			{
				notDonespinningCount++;
			}
		}
			
		// Once no reel is spinning, a further tap moves the whole object far away.
		if(notDonespinningCount == 0)
		{
			this.gameObject.transform.localPosition = new Vector3(1000, 1000, 1000);
		}
	}

	private void stopSpin()
	{
		// Clear spinning first so AllSlotsAreDone counts this reel. Only the last reel to finish
		// arms the auto-close timer.
		spinning = false;
		getCurrentSlotItemReward();
		
		if (AllSlotsAreDone() == true)
		{
			currentTimeUntilAutoClose = timeUntilAutoClose;
		}
	}
	
	public bool isSpinning()
	{
		return spinning;
	}
	
	private bool AllSlotsAreDone()
	{
		int notDonespinningCount = 0;
		
		for (int i = 0; i < slotComponents.Length;i++)
		{
			if(slotComponents[i].isSpinning() == false)
			{
				notDonespinningCount++;
			}
		}
		
		if(notDonespinningCount == slotComponents.Length)
		{
			return true;
		}
		
		return false;
	}
	
	void deactivateAllSlotItems()
	{
		for (int i = 0, ic = slotItemList.Count; i < ic; ++i)
		{
			slotItemList[i].SetActiveRecursively(false);
		}
	}

    void Update()
	{
		// Real time is used, so spinning and auto-close keep running when Time.timeScale changes.
		_deltaTime = Time.realtimeSinceStartup - currentTime;
		currentTime = Time.realtimeSinceStartup;
		
		//minor hack to get things to stop spinning
		if(spinning == true)
		{	
			if (slotItemList.Count == 0)
			{
				return;
			}
			
			Vector3 newPos = currentSlotItem.transform.position;
			
			newPos.y -= currentSpinSpeed;
			
			currentSlotItem.transform.position = newPos;
			
			//condition for when a slot item needs to be replaced
			if(currentSlotItem.transform.position.y <= slotItemEndPos.y)
			{
				//condition for spinning to stop
				if(shouldStop == false)
				{
					displayRandomItem();
				}
				else if(lastSpinIsNext == true)
				{								
					onLastSpin = true;
					// Only this final item comes from the weighted draw. Items shown while
					// spinning are picked uniformly and award nothing.
					displayChosenItem();
				}
				else
				{
					//if spinning can stop, decrease its speed - should eventually slow to a halt
					if(currentWaitTimeBeforeSlowdown < 0)
					{
						// Speed drops by spinDecrement for each item that passes, but never below
						// spinDecrement, so the reel keeps moving until the chosen item lands.
						currentSpinSpeed -= spinDecrement;
					
						//don't slow it down too much
						if(currentSpinSpeed < spinDecrement)
						{
							currentSpinSpeed = spinDecrement;
						}
					}
					
					displayRandomItem();
				}
				
			}
			
			//finally, if we've reach the final spin and we're back to the center, stop
			if(currentSlotItem.transform.position.y <= SlotItemPosition.position.y && onLastSpin == true)
			{
				// Snap exactly to the centre, because the last step can pass it.
				currentSlotItem.transform.position = SlotItemPosition.position;
				
				stopSpin();
			}
			
			if(shouldStop == true)
			{
				//once we've gone past a certain time, stop all new items from appearing and slow spin to complete halt
				if(currentWaitTimeBeforeSlowdown < 0)
				{
					timeUntilStop -= _deltaTime;
					
					if(timeUntilStop <= 0)
					{
						lastSpinIsNext = true;
					}
				}
				else
				{
					currentWaitTimeBeforeSlowdown -= _deltaTime;
				}
			}
		}
		else
		{
			if(currentTimeUntilAutoClose > 0)
			{
				currentTimeUntilAutoClose -= _deltaTime;
				
				if(currentTimeUntilAutoClose <= 0)
				{
					SendMessageUpwards("CloseSupplyDrop");
				}
			}
		}
	}
	
	private void displayRandomItem()
	{		
		if(currentSlotItem)
		{
			currentSlotItem.SetActiveRecursively(false);
		}
			
		// The int overload excludes the max, so this picks any item.
		int itemNumber = Random.Range(0, slotItemList.Count);
		
		//reroll if doesn't pick a new item
		if(currentSlotItem == slotItemList[itemNumber])
		{
			if(itemNumber < (slotItemList.Count - 1))
			{
				itemNumber++;
			}
			else
			{
				itemNumber = Random.Range(0, (slotItemList.Count - 1));
			}
		}
				
		slotItemList[itemNumber].SetActiveRecursively(true);
		
		currentSlotItem = slotItemList[itemNumber];
		
		currentSlotItem.transform.position = slotItemStartPos;
		
		AudioMgr.Instance.PlayAtVolume(tickAudioClip, 1);
	}
	
	
	void displayChosenItem()
	{
		int itemNumber = determineItemNumber();
			
		currentSlotItem.SetActiveRecursively(false);
			
		slotItemList[itemNumber].SetActiveRecursively(true);
		
		currentSlotItem = slotItemList[itemNumber];
		
		slotItemList[itemNumber].SetActiveRecursively(true);
		
		currentSlotItem = slotItemList[itemNumber];
		
		currentSlotItem.transform.position = slotItemStartPos;
	}
	
	void getCurrentSlotItemReward()
	{
		SupplyDropSlotItem slotItemScript = currentSlotItem.GetComponent<SupplyDropSlotItem>();

		if(Type == SlotType.StoreItems)
		{
			AudioMgr.Instance.PlayAtVolume(gearAudioClip, 1);			
			Debug.Log("got store item");
		}
		else
		{
			AudioMgr.Instance.PlayAtVolume(currencyAudioClip, 1);
			Debug.Log("got "+slotItemScript.currencyAmount + " coins");
		}
		

		
		// A false result is only logged; the reward text and analytics still run.
		if(slotItemScript.GiveReward() == false)
		{
			Debug.Log("already have item");
		}
		
		updateRewardText();
	}
	
	void updateRewardText()
	{
		SupplyDropSlotItem slotItemScript = currentSlotItem.GetComponent<SupplyDropSlotItem>();
		
		if(slotItemScript.genericType == SupplyDropSlotItem.ItemType.Currency)
		{
			RewardText.Text = "You received "+slotItemScript.currencyAmount +" "+ slotItemScript.CurrencyString+"!";
			// SessionStats sends its event once it holds both a currency and a store-item reward.
			SessionStats.Instance.GotSupplyDropReward(SupplyDropSlotItem.ItemType.Currency, slotItemScript.currencyAmount + " " + slotItemScript.CurrencyString);
		}
		
		if(slotItemScript.genericType == SupplyDropSlotItem.ItemType.StoreItem)
		{
			SessionStats.Instance.GotSupplyDropReward(SupplyDropSlotItem.ItemType.StoreItem, slotItemScript.StoreItemReference.ItemName);
			
			switch (slotItemScript.StoreItemReference.Type) {
				case StoreItem.ItemType.Flag:
					RewardText.Text = "You received the " + slotItemScript.StoreItemReference.ItemName + " flag!";					
					break;
				case StoreItem.ItemType.Character:
					RewardText.Text = "You received the " + slotItemScript.StoreItemReference.ItemName + " character!";					
					break;
				case StoreItem.ItemType.Utility:
					RewardText.Text = "You received a " + slotItemScript.StoreItemReference.ItemName + "!";
					break;
				case StoreItem.ItemType.Wallpaper:
					RewardText.Text = "You received " + slotItemScript.StoreItemReference.ItemName + " wallpaper!";					
					break;
				case StoreItem.ItemType.Gear:
					RewardText.Text = "You received " + slotItemScript.StoreItemReference.ItemName + "!";					
					break;
			} 
		}
	}
	
	int determineItemNumber()
	{
		// The float overload includes both ends. Each item owns the band up to its
		// maxPercentRange. With ranges 66.7 and 100, a draw of 50 picks item 0 and 70 picks item
		// 1.
		float chosenNumber = Random.Range(0, totalPercentage);
				
		//find out what chosenNumber is associated with
			for(int i = 0; i < slotItemList.Count; i++)
			{
				SupplyDropSlotItem slotItemScript = slotItemList[i].GetComponent<SupplyDropSlotItem>();
			
				if(chosenNumber <= slotItemScript.maxPercentRange)
				{
					return i;
				}
			}

		
		// Falls back to the last item if rounding leaves the draw above every range.
		return slotItemList.Count - 1;
	}
	
	/// <summary>
	/// Each item weighs the inverse of its cost, so cheaper rewards come up more often. A zero
	/// amount or weight makes that inverse infinite.
	/// </summary>
	void determineTotalCost()
	{
		totalCost = 0;
		
		// store items
		for (int i = 0, ic = slotItemList.Count; i < ic; ++i)
		{
			SupplyDropSlotItem slotItemScript = slotItemList[i].GetComponent<SupplyDropSlotItem>();
			// supply drop weight 1 is most likely, 4 means fewer chance of getting
			if(slotItemScript.StoreItemReference && Type == SlotType.StoreItems)
			{
				// For example, SupplyDropWeight 4 gives 0.25, against 1 for weight 1.
				totalCost += (1f / slotItemScript.StoreItemReference.SupplyDropWeight);
			}
			else
			{
				float currencyCost = slotItemScript.currencyAmount;
				
				if(slotItemScript.currencyType == SupplyDropSlotItem.CurrencyType.Grubs)
				{
					// Grub amounts are converted to coin value before weighting, the same as in
					// getProportions.
					currencyCost *= SupplyDropSlotItem.GrubCoinValue;
				}
				
				totalCost += (1f / currencyCost);
			}
		}
		
		getProportions();
	}
	
	void getProportions()
	{
		
		totalPercentage = 0;
		
		for(int i = 0; i < slotItemList.Count; i++)
		{
			SupplyDropSlotItem slotItemScript = slotItemList[i].GetComponent<SupplyDropSlotItem>();
			
			float propOfTotal;
			
			if(slotItemScript.StoreItemReference && Type == SlotType.StoreItems)
			{
				propOfTotal = (1f / slotItemScript.StoreItemReference.SupplyDropWeight) / totalCost;
			}
			else
			{
				float currencyCost = slotItemScript.currencyAmount;
				
				if(slotItemScript.currencyType == SupplyDropSlotItem.CurrencyType.Grubs)
				{
					currencyCost *= SupplyDropSlotItem.GrubCoinValue;
				}
				
				// For example, 100 and 200 coins weigh 0.01 and 0.005 out of 0.015, giving 66.7%
				// and 33.3%.
				propOfTotal = (1f / currencyCost) / totalCost;
			}

			//the proportion is smaller than 1, so to get percentage, multiply
			propOfTotal *= 100;
			
			totalPercentage += propOfTotal;
			
			// Stores the running sum, so the ranges climb in list order to about 100, which
			// determineItemNumber relies on.
			slotItemScript.maxPercentRange = totalPercentage;
		}
	}
}
