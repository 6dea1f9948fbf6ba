/*
 * Holds the string key that names an item's durability entry in its metadata.
 */
using System;

[Serializable]
public static class MetadataInventoryItemKeys
{
    public const string Durability = "durability";
}
