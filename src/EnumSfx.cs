/// <summary>
/// Sound effect keys with implicit values, from BUTTON_ACTION_CLICK at 0 to PET_FEED at 33.
/// Inserting a member in the middle of the list renumbers every entry after it and changes any
/// number already stored, so new sounds belong at the end.
/// </summary>
public enum EnumSfx
{
    BUTTON_ACTION_CLICK,
    MESSAGE_BUBBLE_ROOM,
    MESSAGE_GLOBAL_OR_DM,
    LEVEL_UP,
    CRAFT_SUCCESS,
    CRAFT_FAILED,
    WON_ITEM,
    WON_COIN,
    ENTER_ROOM,
    EXIT_ROOM,
    CHARACTER_JUMP,
    CHARACTER_WALK,
    CHARACTER_HARVEST_ORE,
    CHARACTER_HARVEST_ORE_FINISHED,
    CHARACTER_HARVEST_TREE,
    CHARACTER_HARVEST_PLANT,
    CHARACTER_GET_ITEM,
    CHARACTER_PLANT_SEED,
    OPEN_PANEL,
    CLOSE_PANEL,
    OPEN_CRAFTING_TABLE,
    OPEN_CRAFTING_TABLE_ANVIL,
    GET_SOMETHING,
    ENTER_WATER,
    SPEND_MONEY_COIN_BUY_STUFF,
    WATER_SPLASH,
    MOVE_BUSHES,
    THROW_MAGIC_ORB,
    DAMAGE_MONSTER,
    APPLY_POTIONS,
    REGEN_MANA_LIFE,
    QUEST_ACCEPT,
    QUEST_COMPLETE,
    PET_FEED
}
