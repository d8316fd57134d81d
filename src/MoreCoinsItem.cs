/*
 * Describes one purchasable coin or grub pack in the store. On Awake it looks up its product ID
 * and amount in static tables by its PurchaseType and hooks input on its child button. The static
 * CoinsUpdated and GrubsUpdated events let other code announce currency changes, and the Fire
 * methods call them only when something is subscribed.
 */
using System;
using UnityEngine;
using F84iAPFramework;

public class MoreCoinsItem : MonoBehaviour
{
	public enum CurrencyType
	{
		Coins,
		Grubs
	}
	
	public CurrencyType currencyType;
	
	public enum PurchaseType
	{
		LikeSurvivalRun,
		LikeF84Games,
	    CoinPack0,
	    CoinPack1,
	    CoinPack2,
	    CoinPack3,
	    CoinPack4,
		CoinPack5,
	    GrubPack0,
	    GrubPack1,
	    GrubPack2,
	    GrubPack3,
	    GrubPack4,
	    GrubPack5
	}

	/// <summary>
	/// Both tables are indexed by (int)PurchaseType, so their order must match the enum's 14
	/// values. For example, GrubPack1 is value 9, giving an amount of 12.
	/// </summary>
	public static string[] ProductIDs = {"LikeSurvivalRun", "LikeF84Games",
		"com.f84games.survivalrun.newcoinpack0", "com.f84games.survivalrun.newcoinpack1",
		"com.f84games.survivalrun.newcoinpack2", "com.f84games.survivalrun.newcoinpack3",
		"com.f84games.survivalrun.newcoinpack4", "com.f84games.survivalrun.newcoinpack5",
		"com.f84games.survivalrun.grubpack0", "com.f84games.survivalrun.grubpack1", "com.f84games.survivalrun.grubpack2",
		"com.f84games.survivalrun.grubpack3", "com.f84games.survivalrun.grubpack4", "com.f84games.survivalrun.grubpack5"};
	
	private static int[] ProductAmounts = {500, 500, 10000, 75000, 200000, 500000, 1500000, 4000000, 2, 12, 30, 70, 200, 500};
	
	public PurchaseType Type;
	public string ProductID;
	public int Amount;
	
	public delegate void ItemEventHandler();
	public static event ItemEventHandler CoinsUpdated;
	public static event ItemEventHandler GrubsUpdated;
	
	private UIActionBtn button;
	
	public static void FireEventCoinsUpdated()
	{
		if(CoinsUpdated != null) CoinsUpdated();
	}
	
	public static void FireEventGrubsUpdated()
	{
		if(GrubsUpdated != null) GrubsUpdated();
	}
	
	void Awake()
	{
		button = GetComponentInChildren<UIActionBtn>();
		button.AddInputDelegate(OnInput);
		
		ProductID = ProductIDs[(int)Type];
		Amount = ProductAmounts[(int)Type];
	}
	
	void OnInput(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
		}
	}
}
