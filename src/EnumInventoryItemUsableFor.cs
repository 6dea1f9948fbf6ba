/// <summary>
/// Defines the player effect that an item can provide when used.
/// If an item can provide multiple effects, this enum will contain multiple flags.
/// </summary>
/// 
[System.Serializable]
public enum EnumInventoryItemUsableFor
{
    /// <summary>
    /// Each use has an explicit number, so reordering the lines leaves stored values unchanged;
    /// None, at 0, is the default for an unset field.
    /// </summary>
    None = 0,
    SetPlayerEffectColor = 1,
    Teleportation = 2,
    HealLife = 3,
    RegenEnergy = 4,
    ChangeCharacterSpeed = 5,
    SizeUp = 6,                 // increase the size of the player (?not implemented yet?)
    SizeDown = 7,               // reduce the size of the player (?not implemented yet?)
    Transparency = 8,
    Experience = 9,
    /// <summary>
    /// The decoration uses run consecutively from 10 through 18, right after Experience at 9.
    /// </summary>
    ChristmasDecoration = 10,
    HalloweenDecoration = 11,
    EasterDecoration = 12,
    ValentineDecoration = 13,
    NewYearDecoration = 14,
    StPatricksDayDecoration = 15,
    PosterDecoration = 16,
    StickerDecoration = 17,
    FlyingBalloonDecoration = 18
}
