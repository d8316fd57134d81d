using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The pool of coins, and the coins' value tier: the Coin Value upgrades double them past a
/// distance (levels 1 to 5) and triple them past a longer one (levels 6 to 10).
/// </summary>
public class CollectibleSpawner : MonoBehaviour
{
	public static int CurrentColorCount = 1;
	
	public GameObject CoinPrefab;
	
	// Indexed by the Coin Value level, as the store's texts give them.
	private static readonly float[] DoubleValueDistances = { 1500f, 1400f, 1300f, 1200f, 1000f };
	private static readonly float[] TripleValueDistances = { 3000f, 2750f, 2500f, 2250f, 2000f };
	
	private Queue<GameObject> pool = new Queue<GameObject>();
	private List<GameObject> spawned = new List<GameObject>();
	
	public static int GetColorCount(int coinValueLevel, long distance)
	{
		if( coinValueLevel >= 6 && distance > TripleValueDistances[Mathf.Min(coinValueLevel, 10) - 6] )
		{
			return 3;
		}
		// Levels above five keep the last doubling distance.
		if( coinValueLevel >= 1 && distance > DoubleValueDistances[Mathf.Min(coinValueLevel, 5) - 1] )
		{
			return 2;
		}
		return 1;
	}
	
	void FixedUpdate()
	{
		int colorCount = GetColorCount(GameState.Instance.CoinValueLevel, GameState.Instance.CurrentDistance);
		if( colorCount > CurrentColorCount )
		{
			CurrentColorCount = colorCount;
			Debug.Log("Coins are now worth " + colorCount);
		}
	}
	
	public GameObject Spawn()
	{
		GameObject coin = pool.Count > 0 ? pool.Dequeue() : Instantiate(CoinPrefab) as GameObject;
		coin.SetActiveRecursively(true);
		spawned.Add(coin);
		return coin;
	}
	
	// A coin goes back under the spawner, so a recycled platform does not bring it back.
	public void Recycle(GameObject collectibleGameObject)
	{
		if( !spawned.Remove(collectibleGameObject) )
		{
			return;
		}
		collectibleGameObject.SetActiveRecursively(false);
		collectibleGameObject.transform.parent = transform;
		pool.Enqueue(collectibleGameObject);
	}
	
	public void ForceCleanup()
	{
		foreach( GameObject coin in spawned.ToArray() )
		{
			Recycle(coin);
		}
	}
}
