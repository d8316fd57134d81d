/*
 * Runs the in-game currency store screen. It shows coin and grub balances, turns taps on store
 * items into either a free coin grant or an Android in-app purchase, and credits the matching
 * item's amount when the billing manager reports success. The panel relies on being enabled and
 * disabled once at load: the first OnEnable only creates the billing manager object, and the first
 * OnDisable sets isInitialized, so store setup and metrics run only on later visits. Billing
 * callbacks and currency-changed events are subscribed in OnEnable and removed in OnDisable, so
 * they only arrive while the panel is active. The tap handler and the billing callbacks share the
 * readiness flags and the purchase error pair.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoreCoinsPanel : MonoBehaviour
{
    public SpriteText CoinText;
    public SpriteText GrubText;
    public GameObject PurchaseProcessingGameObject;
    public GameObject BackButtonGameObject;
    public GameObject StoreButtonGameObject;
    /// <summary>
    /// Tappable buttons whose parents carry the MoreCoinsItem data; Start registers a tap handler
    /// on each one, and GetProduct scans them to find what was bought.
    /// </summary>
    public GameObject[] ItemGameObjects;
    public UIScrollList ScrollList;
    
    public AudioClip SndBuy;
    public AudioClip SndGrubBuy;
    
    /// <summary>
    /// Public and static so it can be set before the panel is shown; when true, the next real visit
    /// scrolls to CoinsScrollToItem instead of the top, and OnDisable resets it so it applies to
    /// one visit only.
    /// </summary>
    public static bool IsScrollingToCoins = false;
    
    public UIListItemContainer CoinsScrollToItem;
    
    /// <summary>
    /// False until the first OnDisable; while false, OnEnable only sets up the billing manager and
    /// OnDisable skips the store-leave metric.
    /// </summary>
    private bool isInitialized = false;
    
    // Purchasing data
    private bool canMakePayments = false;
    /// <summary>
    /// Both this and canMakePayments are set only by billingSupport. OnEnable clears this one on
    /// each visit, so paid taps are ignored until billing support is reported again after
    /// IABAndroid.init.
    /// </summary>
    private bool isProductListReceived = false;
    /// <summary>
    /// True while the processing overlay is shown; it blocks new paid purchases until a billing
    /// callback or GetProduct clears it.
    /// </summary>
    private bool isPurchaseProcessing = false;
    
    /// <summary>
    /// Set together with purchaseErrorItemID by a cancel or fail callback, and cleared when a new
    /// purchase starts; while set, purchaseSuccessful will not credit a success for that same item.
    /// </summary>
    private bool purchaseError = false;
    private string purchaseErrorItemID = string.Empty;
    
    /// <summary>
    /// Holds the billing manager object created on first enable; its parent is set to null, so it
    /// sits at the scene root.
    /// </summary>
    private GameObject _androidManager = null;
    
    // Android Public Key
    private static string ANDROID_PUBLIC_KEY = "ANDROID_PUBLIC_KEY_PLACEHOLDER";
    
    // List of product IDs

    public static string[] ProductIDs =
    {
        "freeCoins",
        "FreeCoins",
        "com.f84games.survivalrun.newcoinpack0",
        "com.f84games.survivalrun.newcoinpack1",
        "com.f84games.survivalrun.newcoinpack2",
        "com.f84games.survivalrun.newcoinpack3",
        "com.f84games.survivalrun.newcoinpack4",
        "com.f84games.survivalrun.newcoinpack5",
        "com.f84games.survivalrun.grubpack0",
        "com.f84games.survivalrun.grubpack1",
        "com.f84games.survivalrun.grubpack2",
        "com.f84games.survivalrun.grubpack3",
        "com.f84games.survivalrun.grubpack4",
        "com.f84games.survivalrun.grubpack5"
    };
    
    private void OnEnable( )
    {
        // Only later visits refresh the store; the very first enable falls through to the else
        // branch.
        if(isInitialized)
        {
            OnCoinsUpdated();
            OnGrubsUpdated();
        
            SessionStats.Instance.OnCoinStoreEnter();
            SessionStats.Instance.UpdateGameFlow(name);
    
            // Forces paid taps to wait for a fresh billingSupportedEvent from the init call below.
            isProductListReceived = false;
    
            IABAndroid.init(ANDROID_PUBLIC_KEY);
            
            // Hides any overlay left showing from the previous visit so taps are not blocked.
            EnablePurchaseProcessing( false );
            
            //Id likes were given, cleanup the scroll list.
            RemoveUsedFreeCoinsElementsFromScrollList();
        
            if(IsScrollingToCoins)
            {
                ScrollList.ScrollToItem( CoinsScrollToItem, 0.0f );
            }
            else
            {
                ScrollList.ScrollListTo( 0.0f );
            }
        
            // Making use of the time spent on the scroll, first scroll is fine cause its  static, second scroll also works fine.
            // Stops the game from chucking good fps when entering and exiting Coins Panel multiple times. 
            System.GC.Collect();
            
        }
        else
        {   
            //Creates an IAP GameObject if not active.
            // Only required for the first time.
            if (!_androidManager)
            {
                // Created once, as _androidManager keeps the reference across later enables.
                _androidManager = new GameObject("IABAndroidManager");
                _androidManager.transform.parent = null;
                _androidManager.AddComponent<IABAndroidManager>();
            }
        }
        
        // Billing Events
        IABAndroidManager.billingSupportedEvent += billingSupport;
        IABAndroidManager.purchaseSucceededEvent += purchaseSuccessful;
        IABAndroidManager.purchaseCancelledEvent += purchaseCancelled;
        IABAndroidManager.purchaseFailedEvent += purchaseFailed;
        IABAndroidManager.purchaseRefundedEvent += purchaseRefunded;
        IABAndroidManager.purchaseSignatureVerifiedEvent += purchaseVerified;
        IABAndroidManager.transactionsRestoredEvent += restoreTransactionsFinished;
        IABAndroidManager.transactionRestoreFailedEvent += restoreTransactionsFailed;
        
        // Purchases
        MoreCoinsItem.CoinsUpdated += OnCoinsUpdated;
        MoreCoinsItem.GrubsUpdated += OnGrubsUpdated;
    
        Debug.Log("OnEnable");
    }
    
    private void OnDisable( )
    {
        // Metrics
        if(isInitialized)
        {
            // Skipped on the first disable, which only marks the panel initialized; every later
            // disable closes the store visit opened in OnEnable.
            SessionStats.Instance.OnCoinStoreLeave();
        }
        
        isInitialized = true;
        IsScrollingToCoins = false;
        
        // Billing Events
        IABAndroidManager.billingSupportedEvent -= billingSupport;
        IABAndroidManager.purchaseSucceededEvent -= purchaseSuccessful;
        IABAndroidManager.purchaseCancelledEvent -= purchaseCancelled;
        IABAndroidManager.purchaseFailedEvent -= purchaseFailed;
        IABAndroidManager.purchaseRefundedEvent -= purchaseRefunded;
        IABAndroidManager.purchaseSignatureVerifiedEvent -= purchaseVerified;
        IABAndroidManager.transactionsRestoredEvent -= restoreTransactionsFinished;
        IABAndroidManager.transactionRestoreFailedEvent -= restoreTransactionsFailed;
        
        // Purchases
        MoreCoinsItem.CoinsUpdated -= OnCoinsUpdated;
        MoreCoinsItem.GrubsUpdated -= OnGrubsUpdated;
        
    }

    private void Start( )
    {
        // Add input delegate to each container item
        for( int i = 0, count = ItemGameObjects.Length; i < count; ++i )
        {
            // Each entry is expected to carry a UIActionBtn; its taps are routed to OnInput.
            UIActionBtn uiBtn = ItemGameObjects[i].GetComponent<UIActionBtn>();
            uiBtn.data = i;
            uiBtn.AddInputDelegate(OnInput);
        }
        
        // Start runs after the first OnEnable, which does not refresh the labels, so this fills
        // them for the first display.
        OnCoinsUpdated( );
        OnGrubsUpdated( );
    }
    
    private void OnInput( ref POINTER_INFO ptr )
    {
        if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            // The MoreCoinsItem sits on the tapped button's parent, the same lookup GetProduct
            // uses.
            MoreCoinsItem item = ptr.targetObj.gameObject.transform.parent.gameObject.GetComponent<MoreCoinsItem>();
            
            Debug.Log("Found this: " + item.ProductID);
            // The first two MoreCoinsItem product IDs are free entries. Each sets its own liked
            // flag, adds 500 to both Coins and TotalCoins, saves, opens a web page and drops the
            // used entry from the list.
            if (item.ProductID == MoreCoinsItem.ProductIDs[0] )
            {
                GameState.Instance.IsLikedOnFacebook = true;
                int freeCoinsAmount = 500;
                GameState.Instance.Coins += freeCoinsAmount;
                GameState.Instance.TotalCoins += freeCoinsAmount;
                OnCoinsUpdated();	
                GameState.Instance.WriteSaveDataToMemCard();
                Application.OpenURL("http://www.game-page.example/");
                RemoveUsedFreeCoinsElementsFromScrollList();	
            }
            else if (item.ProductID == MoreCoinsItem.ProductIDs[1] )            
            {
                GameState.Instance.LikedF84GamesOnFacebook = true;
                int freeCoinsAmount = 500;
                GameState.Instance.Coins += freeCoinsAmount;
                GameState.Instance.TotalCoins += freeCoinsAmount;
                OnCoinsUpdated();	
                GameState.Instance.WriteSaveDataToMemCard();
                
                Application.OpenURL("http://www.studio-page.example/");
                RemoveUsedFreeCoinsElementsFromScrollList();	
            }
            else if( 
                    ( canMakePayments ) && ( isProductListReceived ) && 
                    ( ! isPurchaseProcessing ) )
            {
                // Paid purchase path, taken only when billing is supported, the product list flag
                // is set and no purchase is pending; otherwise the tap does nothing. The overlay
                // goes up before the request so a second tap cannot start another purchase.
                EnablePurchaseProcessing( true );
                
                // Buy the product!
                purchaseError = false;
                // Together with the line above, clears the error pair so a failure from an earlier
                // attempt cannot block crediting this one.
                purchaseErrorItemID = string.Empty;

                IABAndroid.purchaseProduct(item.ProductID);
            }
        }   
    }
    
    private void OnCoinsUpdated( )
    {
        // "n0" formats with group separators and no decimals, so 12345 shows as 12,345 under an
        // English culture.
        CoinText.Text = GameState.Instance.Coins.ToString( "n0" );
    }
    
    private void OnGrubsUpdated( )
    {
        GrubText.Text = GameState.Instance.GrubCount.ToString();
    }
    
    private void OnBackPressed()
    {
        UIPanelManager.instance.BringIn( "LevelSelectPanel" );
    }
    
    private void OnStorePressed()
    {
        UIPanelManager.instance.BringIn( "StorePanel" );
    }
    
    /// <summary>
    /// On regaining focus, and on resume below, billing setup is retried only while support has not
    /// been reported, so a first init that got no support report can be repeated.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
    	if ( !focus ) 
    		return;
    	if (!canMakePayments)
        	IABAndroid.init(ANDROID_PUBLIC_KEY);
    }

    private void OnApplicationPause(bool pause)
    {
    	if ( pause ) 
    		return;
    	if (!canMakePayments)
        	IABAndroid.init(ANDROID_PUBLIC_KEY);
    }

    private void OnApplicationQuit()
    {
        IABAndroid.stopBillingService();
    }

    // Google Billing
    private void billingSupport (bool supported)
    {
        Debug.Log("Billing is " + (supported ? "supported" : "not supported"));
        
        // One report sets both readiness flags, so unsupported billing leaves every paid tap
        // ignored.
        canMakePayments = supported;
        
        isProductListReceived = supported;
    }

    private void purchaseSuccessful (string itemID, string devPayLoad = "")
    {
        // Credits unless an error was recorded for this same item since the last purchase started.
        // For example, after item X is cancelled, a later success for X is ignored until the next
        // tap clears the flag, while a success for another item is still credited.
        if (!purchaseError || (purchaseError && itemID != purchaseErrorItemID))
        {
            Debug.Log("Purchase successful: " + itemID + ", " + devPayLoad);
            GetProduct (itemID);
        }
        else
        {
            Debug.Log("Purchase was marked as successful by Prime31 but failed one of our manual checks");
            EnablePurchaseProcessing( false );
        }
    }

    private void purchaseCancelled (string itemID, string devPayLoad = "")
    {
        Debug.Log("Purchase cancelled : " + itemID + ", " + devPayLoad);
        // Records the item so a success later reported for it is not credited.
        purchaseError = true;
        purchaseErrorItemID = itemID;
        EnablePurchaseProcessing( false );
    }

    private void purchaseFailed (string itemID, string devPayLoad = "")
    {
        Debug.Log("Purchase failed : " + itemID + ", " + devPayLoad);
        purchaseError = true;
        purchaseErrorItemID = itemID;
        EnablePurchaseProcessing( false );
    }

    private void purchaseRefunded (string itemID, string devPayLoad = "")
    {
        Debug.Log("Purchase refunded : " + itemID + ", " + devPayLoad);
        EnablePurchaseProcessing( false );
    }
    
    private void purchaseVerified ( Hashtable hash )
    {
        Debug.Log("Purchase verified");
    }

    private void restoreTransactionsFinished ( )
    {
        Debug.Log("Restore transactions finished");
    }
    
    private void restoreTransactionsFailed ( string error )
    {
        Debug.Log("Restore transactions failed");
    }

    private void EnablePurchaseProcessing( bool isEnabled )
    {
        isPurchaseProcessing = isEnabled;
        // Shows the overlay by moving it to the panel origin and hides it by moving it far off to
        // 1110, 1110, keeping z at -7; the flag set above is what OnInput checks before a new
        // purchase.
        if( isEnabled )
            PurchaseProcessingGameObject.transform.localPosition = new Vector3( 0.0f, 0.0f, -7.0f );
        else
            PurchaseProcessingGameObject.transform.localPosition = new Vector3( 1110.0f, 1110.0f, -7.0f );
    }
    
    private void GetProduct (string productIdentifier)
    {
        int purchasedCoinAmount = 0;
        int purchasedGrubAmount = 0;
        
        // Sums the amount of every item whose ID matches, sorting by currency type and playing the
        // matching buy sound per match. A product listed twice is credited twice, and an ID with
        // no match adds nothing. For example, one coin item with Amount 1000 raises Coins and
        // TotalCoins by 1000 each and leaves GrubCount unchanged.
        for ( int i = 0, count = ItemGameObjects.Length; i < count; ++i )
        {
            MoreCoinsItem item = ItemGameObjects[i].gameObject.transform.parent.gameObject.GetComponent<MoreCoinsItem>();
                
            if( item.ProductID == productIdentifier )
            {        
                if( item.currencyType == MoreCoinsItem.CurrencyType.Coins )
                {
                    AudioMgr.Instance.PlayAtVolume( SndBuy );
                    purchasedCoinAmount += item.Amount;
                }
                else 
                {
                    AudioMgr.Instance.PlayAtVolume( SndGrubBuy );
                    purchasedGrubAmount += item.Amount;
                }
            }
        }
        
        // Credits, save, label refresh, IAP counter and purchase metric all run even when nothing
        // matched, and the overlay is hidden last.
        GameState.Instance.Coins += purchasedCoinAmount;
        GameState.Instance.TotalCoins += purchasedCoinAmount;
        GameState.Instance.GrubCount += purchasedGrubAmount;
        GameState.Instance.WriteSaveDataToMemCard();
        
        OnCoinsUpdated();
        OnGrubsUpdated();
        
        // Update our session stats
        GameState.Instance.TotalIAPs++;
        SessionStats.Instance.OnCoinStorePurchase( productIdentifier );
        
        EnablePurchaseProcessing( false );
    }
    
    /// <summary>
    /// Rebuilds the list without the free entries whose liked flag is already set. All other rows
    /// are kept, the list is cleared with ClearList(false), and the same GameObjects are added back
    /// in their original order. Called on each later visit and right after a free grant.
    /// </summary>
    public void RemoveUsedFreeCoinsElementsFromScrollList()
    {
        //First remove the FreeCoins scroll items from List
        List<GameObject> itemsToKeepList = new List<GameObject>();
        
        for ( int i = 0 ; i < ScrollList.Count; ++i)
        {   
            MoreCoinsItem item = ScrollList.GetItem(i).gameObject.GetComponent<MoreCoinsItem>();
            
            // Rows with no MoreCoinsItem, such as headers, are always kept.
            if (item)
            {
                if ( ( 
                    item.ProductID == MoreCoinsItem.ProductIDs[0] && GameState.Instance.IsLikedOnFacebook ) || 
                    ( item.ProductID == MoreCoinsItem.ProductIDs[1] && GameState.Instance.LikedF84GamesOnFacebook ) )
                    {
                        continue;
                    } 
            }
            itemsToKeepList.Add(ScrollList.GetItem(i).gameObject);
        }
        
        ScrollList.ClearList( false );
        
        for ( int i = 0; i < itemsToKeepList.Count; ++i )
        {
            ScrollList.AddItem( itemsToKeepList[i]);
        }   
    }    
}
