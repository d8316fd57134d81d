using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Generates a stampede by moving a group of animals across the screen.
/// </summary>
public class Stampede : MonoBehaviour
{
    private float startX;
    private float endX;
    private const float Speed = 10;

    public AudioSource SourceStampede;

    public AudioClip SndSfxStampede;
    public Transform StartTransform;
    public Transform EndTransform;
    public Transform[] AnimalTransforms;

    protected void Awake()
    {
        startX = StartTransform.localPosition.x;
        endX = EndTransform.localPosition.x;
        SourceStampede = GetComponent<AudioSource>();
        SourceStampede.clip = SndSfxStampede;
        SourceStampede.loop = true;
        SourceStampede.Play();
        SourceStampede.minDistance = 20;
        SourceStampede.volume = .7f;
    }

    protected void FixedUpdate()
    {
        foreach (Transform T in AnimalTransforms)
        {
            // calulate amount of movement
            float distanceToMove = -Speed*Time.deltaTime;

            // apply the offset
            Vector3 Pos = T.localPosition;
            Pos.x += distanceToMove;

            // past the end, wrap them back to the start
            if (Pos.x <= endX)
            {
                // Carry the overshoot past endX to keep spacing. For example, endX -50, startX 50
                // and x -50.3 give 49.7.
                Pos.x = startX + (Pos.x - endX);
            }

            T.localPosition = Pos;
        }
    }
}
