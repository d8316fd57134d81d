using UnityEngine;

public class BackgroundLoader : MonoBehaviour
{
	public static bool IsLoadingComplete;
	
	public GameObject JungleWaterfallPrefab;
	public GameObject PatagoniaPillarPrefab;
	public GameObject ForestLoadingGapPrefab;
}
