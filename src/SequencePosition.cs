using System;

/// <summary>
/// One sample of a character's movement, sent in batches (CTS/STCSendSequencePositions). Declared
/// here so the name does not bind to System.SequencePosition.
/// </summary>
[Serializable]
public class SequencePosition
{
    public int millisecondsPassedSincePreviousSequence;
    public float X;
    public float Y;
    public float Speed;
    public float vSpeed;
    /// <summary>Animator state hash.</summary>
    public int AnimName;
    public bool Ground;
    public bool isSwimming;
    public bool isSleeping;
    public bool isSitting;
    public bool isRight;
}
