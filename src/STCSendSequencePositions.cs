using System;

/// <summary>A recorded path of another player, replayed step by step.</summary>
[Serializable]
public class STCSendSequencePositions
{
    public string Username;
    public SequencePosition[] Sequence;
}
