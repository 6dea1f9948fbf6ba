using System;

[Serializable]
public class STCSendChestAvailable
{
    /// <summary>Chest id, "public" for the public chest.</summary>
    public string StringId;
}
