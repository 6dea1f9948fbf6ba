/*
 * Defines the game's fixed quest catalog and the scripted onboarding sequence that walks a new
 * player from movement to a first planting. OnboardingOrder lists the tutorial quest keys in play
 * order, and the lookup helpers read only that array through callbacks that report whether a key
 * is finished, so they hold no player state of their own. BuildAll produces one RaQuests per quest
 * through the QuestBuilder fluent chain, and each onboarding quest's Requires names the previous
 * entry in OnboardingOrder. Dailies and most side quests hang off onboarding keys through the same
 * Requires mechanism.
 */
using System;
using System.Collections.Generic;

public static class QuestCatalog
{
    /// <summary>First-time intro order: movement through first planting.</summary>
    public static readonly string[] OnboardingOrder =
    {
        Keys.LearnToMove,
        Keys.MeetLumin,
        Keys.LumberPickaxe,
        Keys.DiscoverMarketplace,
        Keys.CraftPadlocks,
        Keys.ProtectCrop,
        Keys.CraftFirstFertilizer,
        Keys.FirstStrike,
        Keys.NeighborMap,
        Keys.FirstPlanting
    };

    /// <summary>
    /// String constants for every quest key, shared with code outside this catalog. BuildAll passes
    /// literal strings to QuestBuilder.Create rather than these constants, so changing a value here
    /// does not rename the built quest, and the two must be kept identical by hand for any lookup
    /// by key to match.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// A legacy talk quest; it is not in OnboardingOrder, and BuildAll gates it behind
        /// first_planting so it only appears once the intro chain is over.
        /// </summary>
        public const string WelcomeKiro = "welcome_kiro";
        public const string FirstStrike = "first_strike";
        public const string StoneGatherer = "stone_gatherer";
        public const string LearnToMove = "learn_to_move";
        public const string MeetLumin = "meet_lumin";
        public const string MushroomHunt = "mushroom_hunt";
        public const string FlowerForPastel = "flower_for_pastel";
        public const string FirstHarvest = "first_harvest";
        public const string NeighborMap = "neighbor_map";
        public const string PestControl = "pest_control";
        public const string MorePests = "more_pests";
        public const string WoodRunner = "wood_runner";
        public const string LeafCollector = "leaf_collector";
        public const string TomatoDelivery = "tomato_delivery";
        public const string CraftTransparency = "craft_transparency";
        public const string CraftSizeUp = "craft_size_up";
        public const string SandForKiro = "sand_for_kiro";
        public const string HarvestTwice = "harvest_twice";
        public const string VisitWest = "visit_west";
        public const string RatononHunt = "ratonon_hunt";
        public const string StoneDelivery = "stone_delivery";
        public const string LuminSeeds = "lumin_seeds";
        public const string PastelBouquet = "pastel_bouquet";
        public const string ExplorerEast = "explorer_east";
        public const string BigPestSweep = "big_pest_sweep";
        public const string ReturnToKiro = "return_to_kiro";
        public const string FirstPlanting = "first_planting";
        public const string MarketSpender = "market_spender";
        public const string LevelUpApprentice = "level_up_apprentice";
        public const string NorthScout = "north_scout";
        public const string IronCuriosity = "iron_curiosity";
        public const string ChainMessenger = "chain_messenger";
        public const string SeedAndStone = "seed_and_stone";
        public const string GreenThumb = "green_thumb";
        public const string ShopAndFight = "shop_and_fight";
        public const string RisingStar = "rising_star";
        public const string LumberPickaxe = "lumber_pickaxe";
        public const string DiscoverMarketplace = "discover_marketplace";
        /// <summary>
        /// Legacy key, also outside OnboardingOrder; its quest now only redirects to craft_padlocks
        /// and unlocks after first_planting.
        /// </summary>
        public const string IronPickaxe = "iron_pickaxe";
        public const string CraftPadlocks = "craft_padlocks";
        public const string ProtectCrop = "protect_crop";
        public const string CraftFirstFertilizer = "craft_first_fertilizer";

        /// <summary>
        /// The Daily-prefixed keys name the repeatable quests at the end of BuildAll, each built
        /// with the same cooldown constant and the first_planting prerequisite.
        /// </summary>
        public const string DailyStoneRun = "daily_stone_run";
        public const string DailyPestSweep = "daily_pest_sweep";
        public const string DailyScoutEast = "daily_scout_east";
        public const string DailyLeafBundle = "daily_leaf_bundle";
        public const string DailyWoodCut = "daily_wood_cut";
        public const string DailyGreenHour = "daily_green_hour";
        public const string DailyHarvestLoop = "daily_harvest_loop";
        public const string DailyMushroomPick = "daily_mushroom_pick";
        public const string DailyMarketSnack = "daily_market_snack";
        public const string DailyHuntWest = "daily_hunt_west";
    }

    /// <summary>
    /// Reads the final array slot, currently first_planting, so it follows any change to the
    /// array's tail without edits here. It would throw IndexOutOfRangeException if OnboardingOrder
    /// were ever emptied.
    /// </summary>
    public static string LastOnboardingKey => OnboardingOrder[OnboardingOrder.Length - 1];

    /// <summary>
    /// True exactly when OnboardingIndex finds the key, so it shares that method's null handling
    /// and ordinal, case-sensitive matching.
    /// </summary>
    public static bool IsOnboardingKey(string questKey)
    {
        return OnboardingIndex(questKey) >= 0;
    }

    /// <summary>
    /// Returns the zero-based position of the key in OnboardingOrder, from 0 for learn_to_move
    /// through 9 for first_planting, or -1 when the key is absent.
    /// </summary>
    public static int OnboardingIndex(string questKey)
    {
        // Null and empty keys are rejected up front and reported as -1, the same result as an
        // unknown key, so callers need only one check.
        if (string.IsNullOrEmpty(questKey))
        {
            return -1;
        }

        // A linear scan is used; the array holds ten entries, so a dictionary would gain nothing.
        for (int i = 0; i < OnboardingOrder.Length; i++)
        {
            // Ordinal comparison matches byte for byte with no culture or case folding, so
            // "First_Planting" or a key with trailing spaces returns -1.
            if (string.Equals(OnboardingOrder[i], questKey, StringComparison.Ordinal))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// First quest to offer during onboarding: next unfinished key in order, or null when all are finished.
    /// </summary>
    public static string GetNextOnboardingKeyToOffer(Func<string, bool> isFinished, Func<string, bool> isInProgress)
    {
        // With no finished predicate there is no progress to consult, so the very first tutorial
        // step is offered, which suits a brand-new player.
        if (isFinished == null)
        {
            return OnboardingOrder[0];
        }

        // Walks the chain in order and stops at the first key the predicate reports unfinished.
        // With learn_to_move and meet_lumin finished and everything else unfinished, the calls
        // return true, true, false and lumber_pickaxe is offered. A finished later key does not
        // let the player skip an unfinished earlier one.
        for (int i = 0; i < OnboardingOrder.Length; i++)
        {
            string key = OnboardingOrder[i];
            if (!isFinished(key))
            {
                return key;
            }
        }

        // Null signals that every onboarding quest is finished; callers must treat it as "nothing
        // left to offer" and not pass it on as a key.
        return null;
    }

    /// <summary>
    /// Unlike GetNextOnboardingKeyToOffer, a null predicate yields false here: without progress
    /// data onboarding is assumed not done, so nothing gated on completion is opened by mistake.
    /// </summary>
    public static bool IsOnboardingComplete(Func<string, bool> isFinished)
    {
        if (isFinished == null)
        {
            return false;
        }

        // Stops at the first unfinished key, so the predicate is called at most ten times and
        // fewer when an early step is still open. The result is true only when all ten keys report
        // finished.
        for (int i = 0; i < OnboardingOrder.Length; i++)
        {
            if (!isFinished(OnboardingOrder[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each call builds a new list and a new array of freshly built quests, so callers get
    /// independent instances and should cache the result rather than rebuild it often. The array
    /// keeps the order of the Add calls below, which is not the same as OnboardingOrder.
    /// </summary>
    public static RaQuests[] BuildAll()
    {
        System.Collections.Generic.List<RaQuests> q = new System.Collections.Generic.List<RaQuests>();

        // The legacy greeting keeps only English text and a single Talk step. Its Requires of
        // first_planting means it cannot compete with the onboarding chain for the player's
        // attention.
        q.Add(QuestBuilder.Create("welcome_kiro")
            .Title("A Warm Welcome")
            .Summary("Talk to Kiro (legacy).")
            .Chapter("tutorial")
            .Requires("first_planting")
            .StartNpc("Kiro")
            .Difficulty(1).Minutes(1)
            .Intro("Kiro", "Hey %playername%! Good to see you around - come back anytime for combat tips.", "Thanks")
            .Talk("Kiro", "Talk to Kiro")
            .Outro("Kiro", "Farm and craft first - then fight when you're ready.", "Claim reward")
            .Build());

        // The head of the onboarding chain and the only quest with no Requires, so it is available
        // from the start. SilentAutoClaim is used, and it has no Intro or Outro dialogue, unlike
        // every other quest here. The three movement steps each need one occurrence.
        q.Add(QuestBuilder.Create("learn_to_move")
            .Title("First Steps").TitleTr("Premiers pas")
            .Summary("Learn to move and jump.").SummaryTr("Apprends a te deplacer et a sauter.")
            .Chapter("tutorial")
            .SilentAutoClaim()
            .Difficulty(1).Minutes(1)
            .MoveLeft(1, "Move left", "Aller a gauche")
            .MoveRight(1, "Move right", "Aller a droite")
            .MoveJump(1, "Jump", "Sauter")
            .Build());

        // Dialogue strings carry the %playername% token; this catalog passes it through unchanged
        // for whatever displays the line. Each localized overload takes the English text and
        // button label first and the French pair after.
        q.Add(QuestBuilder.Create("meet_lumin")
            .Title("Meet Lumin").TitleTr("Rencontrer Lumin")
            .Summary("Meet Lumin and learn the farm path.").SummaryTr("Rencontre Lumin et decouvre le chemin ferme.")
            .Chapter("tutorial")
            .Requires("learn_to_move")
            .StartNpc("Lumin")
            .Difficulty(1).Minutes(1)
            .Intro("Lumin", "Hey %playername%! Welcome to Dranono - plant, craft, and trade first. Combat comes later.", "Nice to meet you",
                "Salut %playername%! Bienvenue sur Dranono - plante, craft et echange d abord. Le combat viendra plus tard.", "Enchante")
            .Talk("Lumin", "Meet Lumin", "Rencontrer Lumin")
            .Outro("Lumin", "Glad you're here. Next I'll give you a wood seed so you can grow your first tool.", "Continue",
                "Content que tu sois la. Ensuite je te donne une graine de bois pour ton premier outil.", "Continuer")
            .Build());

        // Both GrantOnAccept items and the recipe materials are handed over when the quest is
        // accepted, so a player with an empty inventory can still finish every step. The steps
        // follow the growth cycle: plant the seed, fertilize it while growing, harvest it, then
        // craft.
        q.Add(QuestBuilder.Create("lumber_pickaxe")
            .Title("Tools from Trees").TitleTr("Outils des arbres")
            .Summary("Plant wood, boost it with fertilizer, harvest, craft a Wooden Pickaxe.").SummaryTr("Plante du bois, fertilise, recolte, craft une pioche en bois.")
            .Chapter("tutorial")
            .Requires("meet_lumin")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(8)
            .GrantOnAccept(EnumRessourcesSpriteId.SEED_TREE_WOOD, 1)
            .GrantOnAccept(EnumRessourcesSpriteId.DIVINE_FERTILIZER, 1)
            .GrantCraftMatsFromRecipes()
            .Intro("Lumin", "Here's a tree seed, Divine Fertilizer, and the wood for a Wooden Pickaxe. Plant the seed, fertilize while it grows, harvest, then craft the pickaxe at the Anvil.", "Let's craft",
                "Voici une graine d arbre, de l engrais divin, et le bois pour une pioche. Plante, fertilise pendant la croissance, recolte, puis craft a l enclume.", "C est parti")
            .PlantSeeds(1, "Plant 1 Tree Wood Seed", EnumRessourcesSpriteId.SEED_TREE_WOOD, "Planter 1 graine d arbre")
            .FertilizePlant(1, "Fertilize your growing tree", EnumRessourcesSpriteId.DIVINE_FERTILIZER, false,
                EnumRessourcesSpriteId.SEED_TREE_WOOD, "Fertiliser ton arbre en croissance")
            .Harvest(1, "Harvest your wood tree", ((int)EnumRessourcesSpriteId.WOOD).ToString(), "Recolter ton arbre")
            .Craft(45, 1, "Craft {count} Wooden Pickaxe at the Anvil", "Craft {count} pioche en bois a l enclume")
            .Outro("Lumin", "Solid work - you've got a real tool. Next: open the Marketplace west past the castle.", "Claim reward",
                "Beau travail - tu as un vrai outil. Ensuite: ouvre le Marche a l ouest apres le chateau.", "Recuperer la recompense")
            .Build());

        // — Onboarding: Marketplace and padlocks —

        q.Add(QuestBuilder.Create("discover_marketplace")
            .Title("Discover the Marketplace").TitleTr("Decouvrir le Marche")
            .Summary("Open the Marketplace and list Lumin's surplus flower for sale.").SummaryTr("Ouvre le Marche et mets en vente la fleur de Lumin.")
            .Chapter("economy")
            .Requires("lumber_pickaxe")
            .StartNpc("Lumin")
            .Difficulty(1).Minutes(3)
            .GrantOnAccept(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 1)
            .Intro("Lumin", "Keep west past the castle to the Marketplace. Here's a Young Orange Flower - list it for a few gold so you learn how selling works. Listing costs a tiny fee (1g).", "Open market",
                "Continue a l ouest apres le chateau vers le Marche. Voici une jeune fleur orange - mets-la en vente pour apprendre. Les frais sont faibles (1g).", "Ouvrir le marche")
            .VisitMapObject("Marketplace", "Open the Marketplace", "Ouvrir le Marche")
            .ListOnMarketplace(1, "List 1 Young Orange Flower for sale", EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, "Mettre 1 jeune fleur orange en vente")
            .Outro("Lumin", "You've listed surplus - that's the market loop. Next: craft padlocks to protect your crops.", "Claim reward",
                "Tu as mis en vente - c est la boucle marche. Ensuite: craft des cadenas pour proteger tes plantes.", "Recuperer la recompense")
            .Build());

        // Recipe materials are granted on accept, but the intro tells the player to mine the iron
        // rock themselves, and the Harvest step sits between the first and second Craft to match
        // that order.
        q.Add(QuestBuilder.Create("craft_padlocks")
            .Title("Craft Padlocks").TitleTr("Craft de cadenas")
            .Summary("Craft a Wooden Padlock, mine iron, upgrade to Iron Padlock.").SummaryTr("Craft un cadenas en bois, mine du fer, ameliore en cadenas de fer.")
            .Chapter("tutorial")
            .Requires("discover_marketplace")
            .StartNpc("Lumin")
            .Difficulty(3).Minutes(10)
            .GrantCraftMatsFromRecipes()
            .Intro("Lumin", "Here's the materials for the padlock recipes (you'll mine one iron rock yourself). Craft a Wooden Padlock at the Anvil, mine iron, smelt the ingots at the Furnace, then upgrade to an Iron Padlock.", "Let's lock it",
                "Voici les mats pour les recettes de cadenas (tu mines un minerai de fer toi-meme). Craft un cadenas bois a l enclume, mine, fond a la forge, puis cadenas de fer.", "Verrouillons")
            .Craft(240, 1, "Craft {count} Wooden Padlock at the Anvil", "Craft {count} cadenas en bois a l enclume")
            .Harvest(1, "Mine Iron Rock once", ((int)EnumRessourcesSpriteId.IRON_ROCK).ToString(), "Miner 1 minerai de fer")
            .Craft(76, 1, "Craft {count} Iron Ingots at the Furnace", "Craft {count} lingots de fer a la forge")
            .Craft(241, 1, "Craft {count} Iron Padlock at the Anvil", "Craft {count} cadenas de fer a l enclume")
            .Outro("Lumin", "Iron Padlock ready - next I'll give you a slow crop so you can lock it down.", "Claim reward",
                "Cadenas de fer pret - ensuite je te donne une culture lente a proteger.", "Recuperer la recompense")
            .Build());

        // Grants an olive seed so a growing plant is available to lock, though the intro presents
        // planting it as optional.
        q.Add(QuestBuilder.Create("protect_crop")
            .Title("Lock It Down").TitleTr("Verrouille ca")
            .Summary("Plant a slow olive crop and protect any growing plant with a padlock.").SummaryTr("Plante une olive lente et protege une plante en croissance avec un cadenas.")
            .Chapter("tutorial")
            .Requires("craft_padlocks")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .GrantOnAccept(EnumRessourcesSpriteId.SEED_TREE_OLIVE, 1)
            .Intro("Lumin", "Olives take about 15 minutes. Plant this seed if you want - then use any padlock on a growing plant so other players can't steal it.", "Protect it",
                "Les olives prennent environ 15 minutes. Plante cette graine si tu veux - puis mets un cadenas sur une plante en croissance.", "Proteger")
            .PlantSeeds(1, "Plant 1 Olive Seed", EnumRessourcesSpriteId.SEED_TREE_OLIVE, "Planter 1 graine d olive")
            .LockPlant(1, "Lock a growing plant with a padlock", null, null, "Verrouiller une plante en croissance")
            .Outro("Lumin", "Nice - padlocks buy you time. Next: craft your own fertilizer at the Liquid Mixing table.", "Claim reward",
                "Bien - les cadenas te donnent du temps. Ensuite: craft ton engrais a la table de melange.", "Recuperer la recompense")
            .Build());

        // Only recipe materials are granted, no finished fertilizer, so the Craft step must be
        // done before the fertilize step can use its product.
        q.Add(QuestBuilder.Create("craft_first_fertilizer")
            .Title("Homegrown Boost").TitleTr("Boost maison")
            .Summary("Craft Simple Fertilizer and apply it on any growing plant.").SummaryTr("Craft de l engrais simple et applique-le sur une plante en croissance.")
            .Chapter("tutorial")
            .Requires("protect_crop")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .GrantCraftMatsFromRecipes()
            .Intro("Lumin", "Head to the Liquid Mixing table and craft Simple Fertilizer, then use it on any growing plant.", "Let's fertilize",
                "Va a la table de melange, craft de l engrais simple, puis utilise-le sur une plante en croissance.", "Fertilisons")
            .Craft(235, 1, "Craft {count} Simple Fertilizer", "Craft {count} engrais simple")
            .FertilizePlant(1, "Fertilize a growing plant with Simple Fertilizer", EnumRessourcesSpriteId.SIMPLE_FERTILIZER, false,
                null, "Fertiliser une plante avec de l engrais simple")
            .Outro("Lumin", "You're set for farming. Last lesson: combat basics - target, throw, kill, then sit.", "Claim reward",
                "Tu es pret pour la ferme. Derniere lecon: bases du combat - cible, tire, tue, puis assieds-toi.", "Recuperer la recompense")
            .Build());

        // Combat follows the farming lessons in the chain; its four steps run in action order:
        // select a target, attack, defeat, sit.
        q.Add(QuestBuilder.Create("first_strike")
            .Title("First Strike").TitleTr("Premier coup")
            .Summary("Select a wild, attack with Magic Ball, defeat it, then Sit.").SummaryTr("Selectionne un monstre, attaque a la Magic Ball, vaincs-le, puis Assieds-toi.")
            .Chapter("tutorial")
            .Requires("craft_first_fertilizer")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .Intro("Lumin", "Use Next Target on your action bar, throw Magic Ball, defeat one wild pet, then Sit to recover.", "I'm ready",
                "Utilise Next Target sur ta barre d actions, lance la Magic Ball, vaincs un monstre, puis Assieds-toi pour recuperer.", "Je suis pret")
            .SelectCombatTarget(1, "Select a combat target", "Selectionner une cible de combat")
            .ActionBarAttack(1, "Attack with Magic Ball", "Attaquer avec la Magic Ball")
            .KillPets(1, "Defeat 1 wild pet", null, "Vaincre 1 monstre sauvage")
            .ActionBarSit(1, "Sit to recover", "S asseoir pour recuperer")
            .Outro("Lumin", "You can fight! Tutorial complete - explore side quests when you want.", "Claim reward",
                "Tu peux combattre! Tutoriel termine - explore les quetes secondaires quand tu veux.", "Recuperer la recompense")
            .Build());

        // Kept in the catalog as a placeholder with a single Talk step; it needs first_planting,
        // so it never appears during onboarding.
        q.Add(QuestBuilder.Create("iron_pickaxe")
            .Title("Iron Upgrade (Legacy)")
            .Summary("Legacy quest - replaced by Craft Padlocks.")
            .Chapter("tutorial")
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(3).Minutes(10)
            .Intro("Lumin", "This old path is closed - ask me about padlocks instead.", "Okay")
            .Talk("Lumin", "Talk to Lumin")
            .Outro("Lumin", "Use Craft Padlocks instead.", "Claim reward")
            .Build());

        // The ninth onboarding step, given by Pastel rather than Lumin; the map name passed to
        // VisitMap is the underscore form, also used by the daily scout quest.
        q.Add(QuestBuilder.Create("neighbor_map")
            .Title("Look Around")
            .Summary("Visit the map to the east (Map_1_0).")
            .Chapter("explore")
            .Requires("first_strike")
            .StartNpc("Pastel")
            .Difficulty(1).Minutes(3)
            .Intro("Pastel", "Walk east to Map_1_0, take a look around, then come back when you've seen it.", "I'll explore")
            .VisitMap("Map_1_0", "Visit Map_1_0")
            .Outro("Pastel", "Maps connect - explore safely. Lumin has one more tip before daily jobs open up.", "Claim reward")
            .Build());

        // Closes the onboarding chain and is the key LastOnboardingKey returns; the dailies and
        // several later quests require it. The tomato seed granted on accept is the same seed the
        // PlantSeeds filter asks for, so an empty inventory is no obstacle.
        q.Add(QuestBuilder.Create("first_planting")
            .Title("First Planting")
            .Summary("Plant another seed in a plot.")
            .Chapter("tutorial")
            .Requires("neighbor_map")
            .StartNpc("Lumin")
            .Difficulty(1).Minutes(3)
            .GrantOnAccept(EnumRessourcesSpriteId.SEED_TOMATO, 1)
            .Intro("Lumin", "Here's a tomato seed - plant it in a free plot. Food crops are your reason to come back tomorrow.", "Plant it")
            .PlantSeeds(1, "Plant 1 seed", EnumRessourcesSpriteId.SEED_TOMATO)
            .Outro("Lumin", "It's growing. Check back when ripe - daily jobs are unlocked now.", "Claim reward")
            .Build());

        // Requires first_strike, a mid-onboarding step, instead of first_planting, so by its
        // prerequisite it becomes reachable once the combat lesson is done, before onboarding
        // ends.
        q.Add(QuestBuilder.Create("pest_control")
            .Title("Pest Control")
            .Summary("Defeat 3 wild pets.")
            .Chapter("combat")
            .Requires("first_strike")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(5)
            .Intro("Kiro", "Wild pets are restless. Thin them out - defeat 3.", "Let's go!")
            .KillPets(3, "Defeat 3 wild pets")
            .Outro("Kiro", "The path feels safer already.", "Claim reward")
            .Build());

        // Each gather-and-deliver quest uses a matching pair: Collect of an item and count, then
        // Deliver of the same item and count to a named NPC.
        q.Add(QuestBuilder.Create("stone_gatherer")
            .Title("Stone Gatherer")
            .Summary("Collect 5 Stone for Kiro.")
            .Chapter("tutorial")
            .Requires("first_strike")
            .StartNpc("Kiro")
            .Difficulty(1).Minutes(3)
            .Intro("Kiro", "I need stones for the path. Bring me 5 Stone.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.STONE, 5, "Collect 5 Stone")
            .Deliver(EnumRessourcesSpriteId.STONE, 5, "Kiro", "Deliver 5 Stone to Kiro")
            .Outro("Kiro", "Perfect stones. Here's a little thanks.", "Claim reward")
            .Build());

        // Requires lumber_pickaxe, the third onboarding step, so like several gather quests below
        // it opens partway through onboarding.
        q.Add(QuestBuilder.Create("mushroom_hunt")
            .Title("Mushroom Hunt")
            .Summary("Collect 4 Red Mushrooms.")
            .Chapter("gather")
            .Requires("lumber_pickaxe")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(4)
            .Intro("Lumin", "Red mushrooms make good stock. Find 4 for me.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.RED_MUSHROOM, 4, "Collect 4 Red Mushrooms")
            .Deliver(EnumRessourcesSpriteId.RED_MUSHROOM, 4, "Lumin", "Deliver mushrooms to Lumin")
            .Outro("Lumin", "Smells earthy. Nice work.", "Claim reward")
            .Build());

        // Started by Lumin but turned in to Pastel through TurnInNpc, and the Outro speaker is
        // Pastel to match the turn-in.
        q.Add(QuestBuilder.Create("flower_for_pastel")
            .Title("Flower for Pastel")
            .Summary("Bring Young Orange Flowers to Pastel.")
            .Chapter("gather")
            .Requires("lumber_pickaxe")
            .StartNpc("Lumin")
            .TurnInNpc("Pastel")
            .Difficulty(2).Minutes(4)
            .Intro("Lumin", "Pastel loves orange flowers. Collect 3 and deliver them.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 3, "Collect 3 Young Orange Flowers")
            .Deliver(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 3, "Pastel", "Deliver flowers to Pastel")
            .Outro("Pastel", "These are lovely - here's your reward.", "Claim reward")
            .Build());

        // Harvest without a filter counts any harvested resource; compare the filtered harvest
        // steps in lumber_pickaxe and craft_padlocks.
        q.Add(QuestBuilder.Create("first_harvest")
            .Title("First Harvest")
            .Summary("Harvest any plant or resource 1 time.")
            .Chapter("tutorial")
            .Requires("lumber_pickaxe")
            .StartNpc("Kiro")
            .Difficulty(1).Minutes(3)
            .Intro("Kiro", "Try harvesting something else in the wild - flowers, ore nodes, bushes.", "Let's go!")
            .Harvest(1, "Harvest 1 resource")
            .Outro("Kiro", "You're getting the hang of it.", "Claim reward")
            .Build());

        // Second link in the combat side chain pest_control, more_pests, big_pest_sweep, with
        // counts of 3, 5 and 8.
        q.Add(QuestBuilder.Create("more_pests")
            .Title("More Pests")
            .Summary("Defeat 5 more wild pets.")
            .Chapter("combat")
            .Requires("pest_control")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(6)
            .Intro("Kiro", "Still noisy out there. Five more, please.", "Let's go!")
            .KillPets(5, "Defeat 5 wild pets")
            .Outro("Kiro", "Impressive aim!", "Claim reward")
            .Build());

        // Requires first_harvest, a side quest, so this chain sits outside the onboarding order.
        q.Add(QuestBuilder.Create("wood_runner")
            .Title("Wood Runner")
            .Summary("Collect 6 Wood.")
            .Chapter("gather")
            .Requires("first_harvest")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .Intro("Lumin", "I need wood for stakes. Bring 6 Wood.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.WOOD, 6, "Collect 6 Wood")
            .Deliver(EnumRessourcesSpriteId.WOOD, 6, "Lumin", "Deliver wood to Lumin")
            .Outro("Lumin", "Sturdy planks - reward unlocked.", "Claim reward")
            .Build());

        // Starts and ends with Pastel; no TurnInNpc is set, and the delivery target is also
        // Pastel.
        q.Add(QuestBuilder.Create("leaf_collector")
            .Title("Leaf Collector")
            .Summary("Collect 8 Monstago Leaves.")
            .Chapter("gather")
            .Requires("lumber_pickaxe")
            .StartNpc("Pastel")
            .Difficulty(1).Minutes(4)
            .Intro("Pastel", "Monstago leaves are soft and useful. Gather 8.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.MONSTAGO_LEAF, 8, "Collect 8 Monstago Leaves")
            .Deliver(EnumRessourcesSpriteId.MONSTAGO_LEAF, 8, "Pastel", "Deliver leaves to Pastel")
            .Outro("Pastel", "Soft stack - perfect.", "Claim reward")
            .Build());

        // Requires mushroom_hunt, making it the second step of a Lumin gathering chain rooted at
        // lumber_pickaxe.
        q.Add(QuestBuilder.Create("tomato_delivery")
            .Title("Tomato Run")
            .Summary("Collect and deliver 3 Tomatoes to Lumin.")
            .Chapter("gather")
            .Requires("mushroom_hunt")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .Intro("Lumin", "Fresh tomatoes, please - three of them.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.TOMATO, 3, "Collect 3 Tomatoes")
            .Deliver(EnumRessourcesSpriteId.TOMATO, 3, "Lumin", "Deliver tomatoes to Lumin")
            .Outro("Lumin", "Dinner is saved!", "Claim reward")
            .Build());

        // The only quest here that calls MinLevel, with a value of 1. The Craft overload without a
        // French string is used, as in the other quests from here on.
        q.Add(QuestBuilder.Create("craft_transparency")
            .Title("Alchemy Basics")
            .Summary("Craft 1 Transparency Potion.")
            .Chapter("craft")
            .Requires("lumber_pickaxe")
            .StartNpc("Lumin")
            .MinLevel(1)
            .Difficulty(3).Minutes(8)
            .Intro("Lumin", "Use an alchemy table to craft a Transparency Potion.", "Let's go!")
            .Craft(29, 1, "Craft 1 Transparency Potion")
            .Outro("Lumin", "You're a real alchemist now.", "Claim reward")
            .Build());

        // Chained after craft_transparency; both are single Craft steps in the craft chapter.
        q.Add(QuestBuilder.Create("craft_size_up")
            .Title("Size Matters")
            .Summary("Craft 1 Size Up Potion.")
            .Chapter("craft")
            .Requires("craft_transparency")
            .StartNpc("Lumin")
            .Difficulty(3).Minutes(8)
            .Intro("Lumin", "Next recipe: Size Up Potion. One will do.", "Let's go!")
            .Craft(31, 1, "Craft 1 Size Up Potion")
            .Outro("Lumin", "Careful - don't bump the ceiling!", "Claim reward")
            .Build());

        // One of two quests that require stone_gatherer; stone_delivery is the other.
        q.Add(QuestBuilder.Create("sand_for_kiro")
            .Title("Sand Delivery")
            .Summary("Bring sand to Kiro.")
            .Chapter("gather")
            .Requires("stone_gatherer")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(4)
            .Intro("Kiro", "I need sand for mortar. Collect 4 Sand piles.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.SAND, 4, "Collect 4 Sand")
            .Deliver(EnumRessourcesSpriteId.SAND, 4, "Kiro", "Deliver sand to Kiro")
            .Outro("Kiro", "Good grit. Thanks.", "Claim reward")
            .Build());

        // The key says twice but the step and summary ask for three harvests; the count passed to
        // Harvest is the value the step is built with.
        q.Add(QuestBuilder.Create("harvest_twice")
            .Title("Keep Harvesting")
            .Summary("Harvest resources 3 times.")
            .Chapter("gather")
            .Requires("first_harvest")
            .StartNpc("Pastel")
            .Difficulty(2).Minutes(5)
            .Intro("Pastel", "Harvest three more times out in the world.", "Let's go!")
            .Harvest(3, "Harvest 3 times")
            .Outro("Pastel", "Your hands know the work now.", "Claim reward")
            .Build());

        // The map name contains a negative coordinate, written with the underscore form used by
        // the other visit steps.
        q.Add(QuestBuilder.Create("visit_west")
            .Title("Westward Glance")
            .Summary("Visit Map_-1_0.")
            .Chapter("explore")
            .Requires("neighbor_map")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(4)
            .Intro("Kiro", "Try the map to the west this time.", "Let's go!")
            .VisitMap("Map_-1_0", "Visit Map_-1_0")
            .Outro("Kiro", "Good legs. The world is wide.", "Claim reward")
            .Build());

        // The KillPets filter is EnumPetRace.Ratonon.ToString(), the member name, so only that
        // race counts, unlike the unfiltered kill steps.
        q.Add(QuestBuilder.Create("ratonon_hunt")
            .Title("Ratonon Trouble")
            .Summary("Defeat 4 Ratonon.")
            .Chapter("combat")
            .Requires("pest_control")
            .StartNpc("Pastel")
            .Difficulty(3).Minutes(6)
            .Intro("Pastel", "Ratonon keep chewing plants. Defeat 4 of them.", "Let's go!")
            .KillPets(4, "Defeat 4 Ratonon", EnumPetRace.Ratonon.ToString())
            .Outro("Pastel", "My garden can breathe again.", "Claim reward")
            .Build());

        // Same shape as stone_gatherer with 8 in place of 5, and it needs that quest first.
        q.Add(QuestBuilder.Create("stone_delivery")
            .Title("Extra Stones")
            .Summary("Deliver more stone to Kiro.")
            .Chapter("gather")
            .Requires("stone_gatherer")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(4)
            .Intro("Kiro", "Another load of stone - 8 this time.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.STONE, 8, "Collect 8 Stone")
            .Deliver(EnumRessourcesSpriteId.STONE, 8, "Kiro", "Deliver 8 Stone to Kiro")
            .Outro("Kiro", "The wall grows stronger.", "Claim reward")
            .Build());

        // A Talk step comes before the gather pair, so the chat with Lumin is the first step of
        // the quest.
        q.Add(QuestBuilder.Create("lumin_seeds")
            .Title("Seed Stock")
            .Summary("Talk to Lumin about seeds, then gather leaves.")
            .Chapter("gather")
            .Requires("lumber_pickaxe")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(5)
            .Intro("Lumin", "Help me restock - gather leaves after we chat.", "Let's go!")
            .Talk("Lumin", "Talk to Lumin about seeds")
            .Collect(EnumRessourcesSpriteId.MONSTAGO_LEAF, 5, "Collect 5 Monstago Leaves")
            .Deliver(EnumRessourcesSpriteId.MONSTAGO_LEAF, 5, "Lumin", "Deliver leaves to Lumin")
            .Outro("Lumin", "Stock looks better already.", "Claim reward")
            .Build());

        // Collects two item kinds, two each, and has a single Deliver step for the flowers.
        q.Add(QuestBuilder.Create("pastel_bouquet")
            .Title("Pastel's Bouquet")
            .Summary("Collect flowers and mushrooms for Pastel.")
            .Chapter("gather")
            .Requires("flower_for_pastel")
            .StartNpc("Pastel")
            .Difficulty(3).Minutes(6)
            .Intro("Pastel", "A bigger bouquet: flowers and mushrooms.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 2, "Collect 2 Young Orange Flowers")
            .Collect(EnumRessourcesSpriteId.RED_MUSHROOM, 2, "Collect 2 Red Mushrooms")
            .Deliver(EnumRessourcesSpriteId.YOUNG_ORANGE_FLOWER, 2, "Pastel", "Deliver flowers to Pastel")
            .Outro("Pastel", "Beautiful mix!", "Claim reward")
            .Build());

        // One of several explore quests that require neighbor_map, each with a single VisitMap
        // step.
        q.Add(QuestBuilder.Create("explorer_east")
            .Title("Further East")
            .Summary("Visit Map_2_0.")
            .Chapter("explore")
            .Requires("neighbor_map")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(5)
            .Intro("Kiro", "Push further east if the path is clear.", "Let's go!")
            .VisitMap("Map_2_0", "Visit Map_2_0")
            .Outro("Kiro", "You're becoming a real explorer.", "Claim reward")
            .Build());

        q.Add(QuestBuilder.Create("big_pest_sweep")
            .Title("Big Pest Sweep")
            .Summary("Defeat 8 wild pets.")
            .Chapter("combat")
            .Requires("more_pests")
            .StartNpc("Kiro")
            .Difficulty(4).Minutes(10)
            .Intro("Kiro", "A big sweep - eight wild pets. Ready?", "Let's go!")
            .KillPets(8, "Defeat 8 wild pets")
            .Outro("Kiro", "Champion of the clearing!", "Claim reward")
            .Build());

        // Started by Lumin, turned in to Kiro; its only step is the talk with Kiro, who also
        // speaks the Outro.
        q.Add(QuestBuilder.Create("return_to_kiro")
            .Title("Report Back")
            .Summary("Return to Kiro after exploring.")
            .Chapter("tutorial")
            .Requires("neighbor_map")
            .StartNpc("Lumin")
            .TurnInNpc("Kiro")
            .Difficulty(1).Minutes(2)
            .Intro("Lumin", "Tell Kiro what you've seen out there.", "Let's go!")
            .Talk("Kiro", "Talk to Kiro")
            .Outro("Kiro", "Good report. Stay curious, %playername%.", "Claim reward")
            .Build());

        // Requires discover_marketplace, so it opens once the Marketplace lesson is done, during
        // onboarding.
        q.Add(QuestBuilder.Create("market_spender")
            .Title("Market Spender")
            .Summary("Spend 20 gold at an NPC shop.")
            .Chapter("economy")
            .Requires("discover_marketplace")
            .StartNpc("Pastel")
            .Difficulty(2).Minutes(4)
            .Intro("Pastel", "Support the market - spend 20 gold at any NPC.", "Let's go!")
            .SpendGold(20, "Spend 20 gold at NPC shops")
            .Outro("Pastel", "Trade keeps the village alive.", "Claim reward")
            .Build());

        // Starts a level chain: this quest needs level 2 and rising_star, which requires it, needs
        // level 3.
        q.Add(QuestBuilder.Create("level_up_apprentice")
            .Title("Level Up")
            .Summary("Reach player level 2.")
            .Chapter("progression")
            .Requires("discover_marketplace")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(8)
            .Intro("Kiro", "Gain experience until you hit level 2.", "Let's go!")
            .ReachLevel(2, "Reach level 2")
            .Outro("Kiro", "You're growing stronger already.", "Claim reward")
            .Build());

        // The Intro and Summary name the same map id passed to VisitMap.
        q.Add(QuestBuilder.Create("north_scout")
            .Title("North Scout")
            .Summary("Visit the map north of spawn (Map_0_1).")
            .Chapter("explore")
            .Requires("neighbor_map")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(4)
            .Intro("Kiro", "Scout north - Map_0_1 - then report back.", "Let's go!")
            .VisitMap("Map_0_1", "Visit Map_0_1")
            .Outro("Kiro", "Good scouting.", "Claim reward")
            .Build());

        // Collects iron rock in the wild, the same item the craft_padlocks step mines once.
        q.Add(QuestBuilder.Create("iron_curiosity")
            .Title("Iron Curiosity")
            .Summary("Collect 3 Iron Rock.")
            .Chapter("gather")
            .Requires("first_harvest")
            .StartNpc("Kiro")
            .Difficulty(3).Minutes(6)
            .Intro("Kiro", "Bring me 3 Iron Rock from the wild.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.IRON_ROCK, 3, "Collect 3 Iron Rock")
            .Deliver(EnumRessourcesSpriteId.IRON_ROCK, 3, "Kiro", "Deliver Iron Rock to Kiro")
            .Outro("Kiro", "Heavy and useful - take your reward.", "Claim reward")
            .Build());

        // The two Talk steps are in order, Lumin then Pastel; the turn-in and Outro belong to
        // Pastel, not the starting NPC Kiro.
        q.Add(QuestBuilder.Create("chain_messenger")
            .Title("Chain Messenger")
            .Summary("Carry a message: Kiro → Lumin → Pastel.")
            .Chapter("social")
            .Requires("lumber_pickaxe")
            .StartNpc("Kiro")
            .TurnInNpc("Pastel")
            .Difficulty(2).Minutes(5)
            .Intro("Kiro", "Tell Lumin hello, then finish with Pastel.", "Let's go!")
            .Talk("Lumin", "Talk to Lumin")
            .Talk("Pastel", "Talk to Pastel")
            .Outro("Pastel", "Message received loud and clear!", "Claim reward")
            .Build());

        // A plant step with no seed filter comes before a stone gather pair; it requires
        // first_planting.
        q.Add(QuestBuilder.Create("seed_and_stone")
            .Title("Seed and Stone")
            .Summary("Plant a seed and gather stone.")
            .Chapter("farm")
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(3).Minutes(6)
            .Intro("Lumin", "Plant once more, then grab 4 Stone for the beds.", "Let's go!")
            .PlantSeeds(1, "Plant 1 seed")
            .Collect(EnumRessourcesSpriteId.STONE, 4, "Collect 4 Stone")
            .Deliver(EnumRessourcesSpriteId.STONE, 4, "Lumin", "Deliver stone to Lumin")
            .Outro("Lumin", "Beds reinforced. Nice work.", "Claim reward")
            .Build());

        // PlantSeeds without a seed filter, needing three plantings of any seed.
        q.Add(QuestBuilder.Create("green_thumb")
            .Title("Green Thumb")
            .Summary("Plant 3 seeds.")
            .Chapter("farm")
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(3).Minutes(8)
            .Intro("Lumin", "Fill the plots - plant three seeds.", "Let's go!")
            .PlantSeeds(3, "Plant 3 seeds")
            .Outro("Lumin", "A true green thumb!", "Claim reward")
            .Build());

        // Requires market_spender; the gold step is built before the kill step, matching the
        // intro's order.
        q.Add(QuestBuilder.Create("shop_and_fight")
            .Title("Shop and Fight")
            .Summary("Spend gold, then defeat wild pets.")
            .Chapter("mixed")
            .Requires("market_spender")
            .StartNpc("Pastel")
            .Difficulty(3).Minutes(8)
            .Intro("Pastel", "Spend 10 gold, then clear 3 wild pets.", "Let's go!")
            .SpendGold(10, "Spend 10 gold")
            .KillPets(3, "Defeat 3 wild pets")
            .Outro("Pastel", "Wallet lighter, path safer.", "Claim reward")
            .Build());

        // Top of the level chain; ReachLevel receives 3.
        q.Add(QuestBuilder.Create("rising_star")
            .Title("Rising Star")
            .Summary("Reach player level 3.")
            .Chapter("progression")
            .Requires("level_up_apprentice")
            .StartNpc("Kiro")
            .Difficulty(4).Minutes(12)
            .Intro("Kiro", "Keep grinding - aim for level 3.", "Let's go!")
            .ReachLevel(3, "Reach level 3")
            .Outro("Kiro", "A rising star in Dranono!", "Claim reward")
            .Build());

        // Every daily uses the same Daily(QuestConstants.DAILY_COOLDOWN_SECONDS) argument and
        // requires first_planting. This keeps all repeatable jobs locked until onboarding is finished.
        q.Add(QuestBuilder.Create("daily_stone_run")
            .Title("Daily: Stone Run")
            .Summary("Bring Kiro 5 Stone.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Kiro")
            .Difficulty(1).Minutes(3)
            .Intro("Kiro", "Daily job: 5 Stone for the path crews.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.STONE, 5, "Collect 5 Stone")
            .Deliver(EnumRessourcesSpriteId.STONE, 5, "Kiro", "Deliver 5 Stone to Kiro")
            .Outro("Kiro", "Solid haul. Come back in a few hours!", "Claim reward")
            .Build());

        q.Add(QuestBuilder.Create("daily_pest_sweep")
            .Title("Daily: Pest Sweep")
            .Summary("Defeat 3 wild pets.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Kiro")
            .Difficulty(2).Minutes(4)
            .Intro("Kiro", "Clear 3 wild pests - daily bounty.", "Let's go!")
            .KillPets(3, "Defeat 3 wild pets")
            .Outro("Kiro", "Roads feel safer. See you later!", "Claim reward")
            .Build());

        // The intro text writes the map as a coordinate pair, while VisitMap is given the
        // underscore form used everywhere else.
        q.Add(QuestBuilder.Create("daily_scout_east")
            .Title("Daily: Scout East")
            .Summary("Visit Map_1_0 and report to Kiro.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Kiro")
            .Difficulty(1).Minutes(3)
            .Intro("Kiro", "Quick scout run - visit Map [1, 0], then report back.", "Let's go!")
            .VisitMap("Map_1_0", "Visit Map_1_0")
            .Outro("Kiro", "Good intel. Rest up and return later.", "Claim reward")
            .Build());

        q.Add(QuestBuilder.Create("daily_leaf_bundle")
            .Title("Daily: Leaf Bundle")
            .Summary("Collect 4 Monstago Leaves for Lumin.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(1).Minutes(3)
            .Intro("Lumin", "I need leaves for salves - bring 4.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.MONSTAGO_LEAF, 4, "Collect 4 Monstago Leaves")
            .Deliver(EnumRessourcesSpriteId.MONSTAGO_LEAF, 4, "Lumin", "Deliver leaves to Lumin")
            .Outro("Lumin", "Perfect. Fresh batch tomorrow-ish!", "Claim reward")
            .Build());

        // Same item and count as wood_runner's gather pair but one lower, 5 instead of 6, and it
        // can be repeated.
        q.Add(QuestBuilder.Create("daily_wood_cut")
            .Title("Daily: Wood Cut")
            .Summary("Collect 5 Wood for Lumin.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(2).Minutes(4)
            .Intro("Lumin", "Fence posts - 5 Wood, please.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.WOOD, 5, "Collect 5 Wood")
            .Deliver(EnumRessourcesSpriteId.WOOD, 5, "Lumin", "Deliver 5 Wood to Lumin")
            .Outro("Lumin", "Sturdy wood - claim your daily reward.", "Claim reward")
            .Build());

        // Plants any seed, like green_thumb but a single planting.
        q.Add(QuestBuilder.Create("daily_green_hour")
            .Title("Daily: Green Hour")
            .Summary("Plant 1 seed.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Lumin")
            .Difficulty(1).Minutes(2)
            .Intro("Lumin", "Daily green hour - plant one seed.", "Let's go!")
            .PlantSeeds(1, "Plant 1 seed")
            .Outro("Lumin", "Growth never sleeps. Come back later!", "Claim reward")
            .Build());

        // Harvest without a filter, counting any two harvests.
        q.Add(QuestBuilder.Create("daily_harvest_loop")
            .Title("Daily: Harvest Loop")
            .Summary("Harvest 2 times.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Pastel")
            .Difficulty(1).Minutes(3)
            .Intro("Pastel", "Two harvests today - keep the stocks moving.", "Let's go!")
            .Harvest(2, "Harvest 2 times")
            .Outro("Pastel", "Stocked. See you in a bit!", "Claim reward")
            .Build());

        q.Add(QuestBuilder.Create("daily_mushroom_pick")
            .Title("Daily: Mushroom Pick")
            .Summary("Collect 3 Mushrooms for Pastel.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Pastel")
            .Difficulty(2).Minutes(4)
            .Intro("Pastel", "Kitchen special - 3 Mushrooms.", "Let's go!")
            .Collect(EnumRessourcesSpriteId.RED_MUSHROOM, 3, "Collect 3 Red Mushrooms")
            .Deliver(EnumRessourcesSpriteId.RED_MUSHROOM, 3, "Pastel", "Deliver mushrooms to Pastel")
            .Outro("Pastel", "Delicious. Come back hungry later!", "Claim reward")
            .Build());

        // The smallest SpendGold amount in the catalog, 5 gold.
        q.Add(QuestBuilder.Create("daily_market_snack")
            .Title("Daily: Market Snack")
            .Summary("Spend 5 gold.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Pastel")
            .Difficulty(1).Minutes(2)
            .Intro("Pastel", "Support the market - spend 5 gold anywhere.", "Let's go!")
            .SpendGold(5, "Spend 5 gold")
            .Outro("Pastel", "Economy humming. Tip me again later!", "Claim reward")
            .Build());

        q.Add(QuestBuilder.Create("daily_hunt_west")
            .Title("Daily: Hunt West")
            .Summary("Defeat 2 wild pets near the west.")
            .Daily(QuestConstants.DAILY_COOLDOWN_SECONDS)
            .Requires("first_planting")
            .StartNpc("Pastel")
            .Difficulty(2).Minutes(4)
            .Intro("Pastel", "West road pests - drop 2 wild pets.", "Let's go!")
            .KillPets(2, "Defeat 2 wild pets")
            .Outro("Pastel", "Nice hunting. Rest, then return!", "Claim reward")
            .Build());

        // The array is returned with the Add order kept, welcome_kiro first and daily_hunt_west
        // last.
        return q.ToArray();
    }
}
