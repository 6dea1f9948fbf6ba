using System;

/// <summary>A stack of one item kind in the legacy stack inventory.</summary>
[Serializable]
public class SkInventoryStack
{
    public EnumItemId ItemId;
    public int Quantity;
}
