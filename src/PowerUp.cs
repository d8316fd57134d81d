using UnityEngine;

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
	
	public void Recycle() {}
}
