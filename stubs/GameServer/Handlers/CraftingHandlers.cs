// Stand-in for the game's server: crafting at the map's tables (job I5).
// CTSCrafting_CraftChannel tells the room the player is busy at a table (STCCrafting_CraftChannel).
// CTSCrafting_SuccessfullyCraftedItem is checked against the recipe catalogue the server sent
// (RecipeCatalog, by name): the ingredients scaled to the batch (CraftingBatch) must be in the bag,
// and a paid craft needs the instant-craft price. Then the ingredients (and the price) are taken,
// the result is credited and everyone gets STCCrafting_SuccessfullyCraftedItem (the crafter's copy
// credits the bag and sets the money), the crafter gets the recipe's profession XP and the craft
// (and the price paid) counts for quests. A refused craft gets the bag back as the server has it,
// since the client took the ingredients off before asking.
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        void On(ServerSession s, CTSCrafting_CraftChannel p)
        {
            if (s.IsGuest || s.Room == null) return;
            SendToRoom(s.Room, new STCCrafting_CraftChannel { playername = s.Username, roomName = s.Room, isActive = p.isActive }, s);
        }

        void On(ServerSession s, CTSCrafting_SuccessfullyCraftedItem p)
        {
            if (s.IsGuest) return;
            ServerAccount a = s.Account;
            CraftingRecipe recipe = Catalogues.Recipes.FirstOrDefault(r => r.recipeName == p.recipeName && r.resultItem.sprite_id == p.resultItemSpriteId);
            int quantity = CraftingBatch.ClampQuantity(p.craftQuantity);
            var ingredients = recipe == null ? null : CraftingBatch.ScaleIngredients(recipe.ingredients, quantity);
            int price = p.hasPaidForCraft ? CraftingBatch.GetInstantCraftPrice(recipe, quantity) : 0;
            string refusal = recipe == null ? "no such recipe"
                : !CommonUtilityInventory.HasRequiredIngredients(a.ItemsInventory, ingredients) ? "missing ingredients"
                : a.Money < price ? "not enough money" : null;
            if (refusal != null)
            {
                Log(s + ": craft of " + p.recipeName + " x" + quantity + " refused (" + refusal + ")");
                SyncInventory(s);
                return;
            }

            foreach (var ingredient in ingredients) TakeItems(s, ingredient.sprite_id, ingredient.quantity);
            a.Money -= price;
            ReportQuestEvent(s, QuestObjectiveType.SpendMoney, "", price);
            var result = new SkChestGain { Type = recipe.resultItem.type, Value = recipe.resultItem.sprite_id.ToString(), Quantity = CraftingBatch.GetResultQuantity(recipe, quantity) };
            GrantItems(s, new[] { result });
            Log(a.Username + " crafted " + result.Quantity + " x " + recipe.recipeName + (price > 0 ? " for " + price + "g" : ""));
            SendToAll(new STCCrafting_SuccessfullyCraftedItem
            {
                playername = a.Username,
                goTargetCraftingTable = p.goTargetCraftingTable ?? "",
                roomName = s.Room ?? "",
                recipeName = recipe.recipeName,
                resultItem = result,
                resultItemSpriteId = recipe.resultItem.sprite_id,
                moneyPaidForCraft = price,
                moneyLeft = a.Money,
            });
            GrantCraftXp(s, recipe);
            ReportQuestEvent(s, QuestObjectiveType.CraftItem, result.Value, result.Quantity);
        }
    }
}
