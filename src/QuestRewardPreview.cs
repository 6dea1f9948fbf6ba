/*
 * XP and gold a quest gives at turn-in, as computed by QuestRuntime.ComputeRewards.
 */
using System;

[Serializable]
public class QuestRewardPreview
{
    public int xp;
    public int money;
}
