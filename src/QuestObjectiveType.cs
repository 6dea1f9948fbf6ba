/// <summary>
/// Types de quêtes
/// </summary>
public enum QuestObjectiveType
{
    /// <summary>
    /// The values start at 1, so a field left at its default of 0 holds no objective type; from
    /// there the numbers run without gaps up to 20.
    /// </summary>
    TalkNpc = 1, // AKA NPC_DIALOG Talk to a specific NPC
    CollectItem = 2, // Collect specific materials
    DeliverItem = 3, // Deliver items to NPC
    CraftItem = 4, // Craft a specific item
    KillPet = 5, // Defeat a pet in combat
    VisitMap = 6, // Go to a specific area
    Harvest = 7, // Harvest plants
    PlantSeed = 8, // Plant seeds
    SpendMoney = 9, // Spend an amount of coins
    ReachLevel = 10, // Reach a specific player level
    /// <summary>
    /// VisitMapObject is 11 and stays separate from VisitMap at 6, so code that checks one type
    /// does not match the other.
    /// </summary>
    VisitMapObject = 11, // activate a specific MapObject (remotely tracked quests)
    FertilizePlant = 12, // Apply fertilizer to plants
    LockPlant = 13, // Lock a plant with a padlock
    ListMarketplaceItem = 14,       // Put an item for sale on the marketplace
    SelectCombatTarget = 15,        // Select a pet as the combat target (click pet quick select button)
    ActionBarAttack = 16,           // Use action bar slot 1 (attack slot)
    ActionBarSit = 17,              // Use the dedicated action bar sit slot
    /// <summary>
    /// MoveLeft, MoveRight and MoveJump take 18 to 20, the highest values; the next new type would
    /// be 21.
    /// </summary>
    MoveLeft = 18,                  // Move the player to the left on a map (team chapter)
    MoveRight = 19,                 // Move the player to the right on a map (team chapter)
    MoveJump = 20,                  // Make the player jump at least once (team chapter)
}
