using UnityEngine;

public class CollectibleSpawner : MonoBehaviour
{
	public static int CurrentColorCount = 1;
	
	public GameObject CoinPrefab;
	
	public GameObject Spawn() { return null; }
	public void Recycle(GameObject collectibleGameObject) {}
	public void ForceCleanup() {}
}
