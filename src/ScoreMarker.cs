using UnityEngine;

/// <summary>
/// A marker beside the track: "LONGEST RUN!" or a friend's name where the run passes their score.
/// </summary>
public class ScoreMarker : MonoBehaviour
{
	public SpriteText ScoreText;
}
