using UnityEngine;

/// <summary>
/// A coin on the track. It is taken when it comes within the runner's reach; GameWorld hears
/// collected and flies it to the meter.
/// </summary>
public class Collectible : MonoBehaviour
{
	public delegate void CollectedEventHandler(GameObject collectibleGameObject);
	public static event CollectedEventHandler collected;
	
	public Animation HoverAnimation;
	public AnimationState HoverAnimationState;
	
	void Awake()
	{
		if( HoverAnimation == null )
		{
			HoverAnimation = GetComponentInChildren<Animation>();
		}
		HoverAnimationState = HoverAnimation["hover"];
	}
	
	/// <summary>
	/// The coin's worth: the distance tier, doubled by a running magnet of level 5 to 9 and tripled
	/// at level 10.
	/// </summary>
	public static int Value(bool isCoinMagnetActive, int coinMagnetLevel)
	{
		int value = CollectibleSpawner.CurrentColorCount;
		if( isCoinMagnetActive && coinMagnetLevel >= 10 )
		{
			value *= 3;
		}
		else if( isCoinMagnetActive && coinMagnetLevel >= 5 )
		{
			value *= 2;
		}
		return value;
	}
	
	void FixedUpdate()
	{
		Adventurer runner = Adventurer.Instance;
		if( runner == null || !runner.IsCollecting || !runner.IsWithinReach(transform.position) )
		{
			return;
		}
		
		GameState state = GameState.Instance;
		int value = Value(runner.IsCoinMagnetActive, state.CoinMagnetLevel);
		state.CurrentCoins += value;
		state.Coins += value;
		state.TotalCoins += value;
		state.CurrentScore += value * (state.CurrentLevel + 10);
		
		if( collected != null )
		{
			collected(gameObject);
		}
	}
}
