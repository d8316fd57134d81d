using UnityEngine;

/// <summary>
/// A power-up on the track, taken like a coin: the mega coin's coins, the coin magnet, the boost,
/// or a golden grub.
/// </summary>
public class PowerUp : MonoBehaviour
{
	public enum Type
	{
		MegaCoin,
		CoinMagnet,
		Boost,
		GoldenGrub
	}
	
	public delegate void CollectedEventHandler(Type type);
	public static event CollectedEventHandler Collected;
	
	public Type PowerUpType;
	public PrefabCache ParentCache;
	public PlatformPiece ParentPlatform;
	
	// Power-ups float at head height.
	private const float ReachHeight = 3f;
	
	void FixedUpdate()
	{
		Adventurer runner = Adventurer.Instance;
		if( runner == null || !runner.IsCollecting || !runner.IsWithinReach(transform.position, 0.8f, ReachHeight) )
		{
			return;
		}
		
		GameState state = GameState.Instance;
		switch( PowerUpType )
		{
			case Type.MegaCoin:
				int coins = 25 * state.MegaCoinLevel;
				state.CurrentCoins += coins;
				state.Coins += coins;
				state.TotalCoins += coins;
				Debug.Log("Mega coin: " + coins + " coins");
				break;
			case Type.CoinMagnet:
				runner.BeginCoinMagnet();
				break;
			case Type.Boost:
				runner.BeginBoost();
				break;
			case Type.GoldenGrub:
				state.GrubCount += 1;
				Debug.Log("Golden grub!");
				if( !state.GrubNotificationDisplayed )
				{
					state.DisplayInGameNotification(GameState.GameNotification.SupplyDropNote);
					state.GrubNotificationDisplayed = true;
				}
				break;
		}
		
		Type type = PowerUpType;
		Recycle();
		if( Collected != null )
		{
			Collected(type);
		}
	}
	
	public void Recycle()
	{
		if( ParentPlatform != null && ParentPlatform.AttachedPowerUp == this )
		{
			ParentPlatform.AttachedPowerUp = null;
		}
		ParentPlatform = null;
		
		if( ParentCache != null )
		{
			transform.parent = ParentCache.CacheTransform;
			ParentCache.Recycle(gameObject);
		}
		else
		{
			// The golden grub is instantiated, not cached.
			Destroy(gameObject);
		}
	}
}
