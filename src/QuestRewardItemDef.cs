/*
 * Plain serializable data for one quest reward, with quantity defaulting to one.
 */
using System;

[Serializable]
public class QuestRewardItemDef {
    public int spriteId;
    public string itemKey;
    public int quantity = 1;
}
