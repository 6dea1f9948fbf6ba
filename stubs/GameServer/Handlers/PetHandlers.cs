// Stand-in for the game's server: feeding, capturing and keeping pets (jobs P4, P5, P6).
// CTSFeedPet: one unit of food leaves the feeder's bag. A wild pet gains Friendly by the food's
// rank, as the pet manager tells the player (favourite +25%, usual +5%, other food nothing) and
// FeedFullPerMeal Full (a full pet eats no more); an owned pet gains PetProgressionCatalog's food XP
// (favourite 2x, usual 1x, other edible 0.35x, with the pet_feed_bonus skill). The room gets
// STCFeedPet (and the owner STCOwnedPetXp). CTSCapturePet at 100% Friendly makes the wild pet the
// player's: into the first free team slot, else storage (CommonSettings' limits by level); the
// player gets STCCapturePetResult and STCSyncOwnedPets, the others STCWildPetForceDisappears and
// STCPlayerTeamPets. CTSAllocatePetSkillPoint by PetSkillCatalog / PetProgressionCatalog's points.
// CTSSwapPetWithStorage (swap, deposit, withdraw) and CTSReleaseOwnedPet answer with the full list.
// Team pets: a joiner gets every occupant's STCPlayerTeamPets and the room gets his; team pets out
// of combat heal back (STCOwnedPetHP), fainted ones too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>Friendly a wild pet gains from its favourite food and from a usual food (the pet manager's "+25%" and "+5%").</summary>
        public const float FeedFriendlyFavorite = 25f;
        public const float FeedFriendlyUsual = 5f;
        /// <summary>Full a wild pet gains per meal; at 100 it eats no more.</summary>
        public const float FeedFullPerMeal = 10f;
        /// <summary>Team pets heal this share of their max HP each TeamPetRegenSeconds out of combat.</summary>
        public const float TeamPetRegenShare = 0.05f;
        public const double TeamPetRegenSeconds = 2;

        private DateTime m_LastTeamRegenAt;

        private static void PetsSystemMessage(ServerSession s, string text) => s.Send(new STCSendSystemMessage { Message = text });

        /// <summary>The account's pets in the order the client lists them.</summary>
        public static GdbCharacterPet[] OwnedPetsArray(ServerAccount a) => a.OwnedPets.Where(p => p != null).ToArray();

        public static GdbCharacterPet[] TeamPetsOf(ServerAccount a) => a.OwnedPets.Where(p => p != null && p.IsOnTeam()).OrderBy(p => p.team_slot).ToArray();

        private void SendTeamPetsToRoom(ServerSession s)
        {
            if (s.Room == null) return;
            SendToRoom(s.Room, new STCPlayerTeamPets { Username = s.Username, RoomName = s.Room, TeamPets = TeamPetsOf(s.Account) }, s);
        }

        // ---------------- feeding (P4) ----------------

        void On(ServerSession s, CTSFeedPet p)
        {
            ServerAccount a = s.Account;
            if (a == null || s.Room == null || p.foodGiven == null) return;
            if (a.IsGuest) { PetsSystemMessage(s, Loc(s, "spell.guest")); return; }
            string type = string.IsNullOrEmpty(p.foodGiven.type) ? "resource" : p.foodGiven.type;
            int spriteId = p.foodGiven.sprite_id;
            if (CommonUtilityInventory.GetTotalItemQuantity(a.ItemsInventory, type, spriteId) < 1)
            {
                PetsSystemMessage(s, Loc(s, "craft.missing_ingredients"));
                return;
            }
            InventoryItemSetting food = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(type, spriteId);
            bool edible = food != null && (food.itemType == InventoryItemTypeEnum.Vegetable || food.itemType == InventoryItemTypeEnum.Fruit);
            var packet = new STCFeedPet
            {
                username = a.Username,
                roomName = s.Room,
                foodGiven = new GdbCharacterInventoryItem { type = type, sprite_id = spriteId, quantity = 1, metadata = p.foodGiven.metadata ?? "" },
            };

            if (!string.IsNullOrEmpty(p.ownedPetUuid))
            {
                GdbCharacterPet pet = a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.ownedPetUuid);
                if (pet == null) { PetsSystemMessage(s, Loc(s, "pet.not_found")); return; }
                bool fav = pet.GetFavFoodItems().Any(f => f != null && f.sprite_id == spriteId);
                bool usual = !fav && pet.GetUsualFoodItems().Any(f => f != null && f.sprite_id == spriteId);
                float mult = PetProgressionCatalog.FoodPreferenceMultiplier(fav, usual, edible);
                if (mult <= 0f) { PetsSystemMessage(s, Loc(s, "pet.invalid")); return; }
                float bonus = PetSkillCatalog.GetBonusPercent(PetSkillCatalog.ParseSkillsJson(pet.skills_json), PetSkillCatalog.FeedBonus);
                int xp = Math.Max(1, (int)Math.Round(PetProgressionCatalog.ComputeFoodBaseXp(food) * mult * SkillCatalog.MultFromPercentBonus(bonus)));
                TakeItems(s, spriteId, 1);
                packet.petId = "";
                packet.ownedPetUuid = pet.uuid;
                packet.xp = xp;
                SendToRoom(s.Room, packet);
                GrantPetXp(s, pet, xp, "feed");
                Log(a.Username + " fed " + (food?.Name ?? spriteId.ToString()) + " to his " + pet.race + " (+" + xp + " XP)");
                return;
            }

            ServerWildPet w = int.TryParse(p.petId, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? FindWildPet(s.Room, id) : null;
            if (w == null) { PetsSystemMessage(s, Loc(s, "pet.not_found")); return; }
            if (w.Full >= 100f) { PetsSystemMessage(s, Loc(s, "pet.invalid")); return; }
            bool isFav = w.FavFood.Any(f => f != null && f.sprite_id == spriteId);
            bool isUsual = !isFav && w.UsualFood.Any(f => f != null && f.sprite_id == spriteId);
            w.Friendly = Math.Min(100f, w.Friendly + (isFav ? FeedFriendlyFavorite : isUsual ? FeedFriendlyUsual : 0f));
            w.Full = Math.Min(100f, w.Full + FeedFullPerMeal);
            TakeItems(s, spriteId, 1);
            packet.petId = w.DbId.ToString(CultureInfo.InvariantCulture);
            packet.friendlyPercentage = w.Friendly;
            packet.fullPercentage = w.Full;
            packet.favFoodItems = w.FavFood;
            SendToRoom(s.Room, packet);
            Log(a.Username + " fed " + (food?.Name ?? spriteId.ToString()) + " to wild " + w.Race + " #" + w.DbId + " (friendly " + w.Friendly + "%, full " + w.Full + "%)");
        }

        // ---------------- capture (P4) ----------------

        void On(ServerSession s, CTSCapturePet p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            ServerWildPet w = int.TryParse(p.petId, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? FindWildPet(s.Room, id) : null;
            string error = null;
            int teamSlot = -2;
            if (a.IsGuest) error = Loc(s, "spell.guest");
            else if (s.Room == null) error = Loc(s, "pet.not_in_room");
            else if (w == null) error = Loc(s, "pet.not_found");
            else if (w.Friendly < 100f) error = Loc(s, "pet.not_friendly");
            else
            {
                teamSlot = FreeTeamSlot(a);
                if (teamSlot < 0 && a.OwnedPets.Count(x => x != null && x.IsInStorage()) >= CommonSettings.GetMaxOwnedStoragePets(a.Level))
                    error = Loc(s, "pet.team_storage_full");
            }
            if (error != null)
            {
                s.Send(new STCCapturePetResult { Success = false, Error = error, RemovedWildPetDbId = -1 });
                Log(a.Username + " capture refused: " + error);
                return;
            }

            var pet = new GdbCharacterPet
            {
                uuid = Guid.NewGuid().ToString(),
                playername = a.Username,
                race = w.Race,
                skin_config = w.SkinSettings,
                eye_style = w.EyeStyle,
                eye_hue = w.EyeHue,
                xp = w.XP,
                current_hp = GameFormula.GetPetLifeFromXP(w.XP),
                gender = w.Seed % 2,
                team_slot = teamSlot >= 0 ? teamSlot : CommonSettings.OWNED_PET_SLOT_STORAGE,
                storage_order = teamSlot >= 0 ? 0 : NextStorageOrder(a),
                seed = w.Seed,
                fav_food_json = JsonConvert.SerializeObject(w.FavFood),
                usual_food_json = JsonConvert.SerializeObject(w.UsualFood),
                skills_json = "{}",
                spells_json = "",
                created_at = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            };
            a.OwnedPets.Add(pet);
            RemoveWildPet(w);
            DropWildAggroFromTarget(w);

            s.Send(new STCCapturePetResult { Success = true, Error = "", RemovedWildPetDbId = w.DbId, CapturedPet = pet, WentToStorage = teamSlot < 0 });
            s.Send(new STCSyncOwnedPets { Pets = OwnedPetsArray(a) });
            SendToRoom(s.Room, new STCWildPetForceDisappears { ServerDBPetId = w.DbId }, s);
            SendTeamPetsToRoom(s);
            Log(a.Username + " captured wild " + w.Race + " #" + w.DbId + (teamSlot >= 0 ? " into team slot " + teamSlot : " into storage"));
        }

        private static void DropWildAggroFromTarget(ServerWildPet w) => w.Aggro.Clear();

        /// <summary>The lowest team slot free under the player's level limit, or -1.</summary>
        public static int FreeTeamSlot(ServerAccount a)
        {
            int max = CommonSettings.GetMaxOwnedTeamPets(a.Level);
            for (int slot = 0; slot < max; slot++)
                if (!a.OwnedPets.Any(x => x != null && x.team_slot == slot)) return slot;
            return -1;
        }

        private static int NextStorageOrder(ServerAccount a)
        {
            var stored = a.OwnedPets.Where(x => x != null && x.IsInStorage()).ToList();
            return stored.Count == 0 ? 0 : stored.Max(x => x.storage_order) + 1;
        }

        // ---------------- skill points (P4) ----------------

        void On(ServerSession s, CTSAllocatePetSkillPoint p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            GdbCharacterPet pet = a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.OwnedPetUuid);
            PetSkillCatalog.SkillDef def = PetSkillCatalog.Get(p.SkillId);
            Dictionary<string, int> skills = PetSkillCatalog.ParseSkillsJson(pet?.skills_json);
            int add = Math.Max(1, p.PointsToAdd);
            int total = pet != null ? PetProgressionCatalog.TotalSkillPointsForLevel(pet.GetLevel()) : 0;
            int current = def != null && skills.TryGetValue(def.id, out int pts) ? pts : 0;
            string error = null;
            if (pet == null) error = Loc(s, "pet.not_found");
            else if (def == null) error = Loc(s, "skill.unknown");
            else if (total - PetSkillCatalog.GetSpent(skills) < add) error = Loc(s, "skill.no_points");
            else if (current + add > def.maxPoints) error = Loc(s, "skill.maxed");
            if (error == null)
            {
                skills[def.id] = current += add;
                pet.skills_json = PetSkillCatalog.ToSkillsJson(skills);
            }
            s.Send(new STCAllocatePetSkillPoint
            {
                OwnedPetUuid = p.OwnedPetUuid,
                SkillId = def?.id ?? p.SkillId,
                PointsOnSkill = current,
                TotalSkillPoints = total,
                SpentSkillPoints = PetSkillCatalog.GetSpent(skills),
                Success = error == null,
                Error = error ?? "",
            });
            Log(a.Username + (error == null ? " put a point in " + def.id + " of his " + pet.race + " (" + current + ")" : " pet skill point refused: " + error));
        }

        // ---------------- storage (P5) ----------------

        void On(ServerSession s, CTSSwapPetWithStorage p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            GdbCharacterPet team = string.IsNullOrEmpty(p.TeamPetUuid) ? null : a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.TeamPetUuid);
            GdbCharacterPet stored = string.IsNullOrEmpty(p.StoragePetUuid) ? null : a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.StoragePetUuid);
            string error = null;
            if (team == null && stored == null) error = Loc(s, "pet.select_swap");
            else if (!string.IsNullOrEmpty(p.TeamPetUuid) && (team == null || !team.IsOnTeam())) error = Loc(s, "pet.first_team");
            else if (!string.IsNullOrEmpty(p.StoragePetUuid) && (stored == null || !stored.IsInStorage())) error = Loc(s, "pet.second_storage");
            else if (team != null && stored == null && a.OwnedPets.Count(x => x != null && x.IsInStorage()) >= CommonSettings.GetMaxOwnedStoragePets(a.Level)) error = Loc(s, "pet.storage_full");
            else if (team == null && FreeTeamSlot(a) < 0) error = Loc(s, "pet.no_team_slot");
            if (error != null)
            {
                s.Send(new STCSwapPetWithStorageResult { Success = false, Error = error, Pets = OwnedPetsArray(a) });
                Log(a.Username + " pet storage refused: " + error);
                return;
            }

            string what;
            if (team != null && stored != null)
            {
                // The stored pet takes the team pet's own slot, whichever the client names.
                int slot = team.team_slot;
                team.team_slot = CommonSettings.OWNED_PET_SLOT_STORAGE;
                team.storage_order = stored.storage_order;
                stored.team_slot = slot;
                what = "swapped " + team.race + " for " + stored.race;
            }
            else if (team != null)
            {
                team.storage_order = NextStorageOrder(a);
                team.team_slot = CommonSettings.OWNED_PET_SLOT_STORAGE;
                what = "deposited " + team.race;
            }
            else
            {
                stored.team_slot = FreeTeamSlot(a);
                what = "withdrew " + stored.race;
            }
            s.Send(new STCSwapPetWithStorageResult { Success = true, Error = "", Pets = OwnedPetsArray(a) });
            SendTeamPetsToRoom(s);
            Log(a.Username + " " + what);
        }

        void On(ServerSession s, CTSReleaseOwnedPet p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            GdbCharacterPet pet = a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.PetUuid);
            if (pet == null)
            {
                s.Send(new STCReleaseOwnedPetResult { Success = false, Error = Loc(s, "pet.not_found"), ReleasedPetUuid = p.PetUuid, Pets = OwnedPetsArray(a) });
                return;
            }
            a.OwnedPets.Remove(pet);
            s.Send(new STCReleaseOwnedPetResult { Success = true, Error = "", ReleasedPetUuid = pet.uuid, Pets = OwnedPetsArray(a) });
            if (pet.IsOnTeam()) SendTeamPetsToRoom(s);
            Log(a.Username + " released his " + pet.race);
        }

        // ---------------- team pets in rooms (P6) ----------------

        /// <summary>The joiner sees the occupants' team pets and they see his.</summary>
        [ServerHook(ServerHook.AfterJoinRoom)]
        void ShowTeamPetsOnJoin(ServerSession s, string previousRoom)
        {
            if (s.Account == null || s.Room == null) return;
            foreach (ServerSession o in SessionsInRoom(s.Room).Where(o => o != s && o.Account != null))
            {
                GdbCharacterPet[] team = TeamPetsOf(o.Account);
                if (team.Length > 0) s.Send(new STCPlayerTeamPets { Username = o.Username, RoomName = o.Room, TeamPets = team });
            }
            if (TeamPetsOf(s.Account).Length > 0) SendTeamPetsToRoom(s);
        }

        /// <summary>Team pets not hit for the combat lockout heal back, fainted ones included.</summary>
        private void TeamPetsRegenTick(DateTime now)
        {
            if ((now - m_LastTeamRegenAt).TotalSeconds < TeamPetRegenSeconds) return;
            m_LastTeamRegenAt = now;
            foreach (ServerSession s in OnlineSessions.Where(x => x.Account != null && x.Room != null))
            {
                foreach (GdbCharacterPet pet in TeamPetsOf(s.Account))
                {
                    float max = pet.GetMaxHP();
                    if (pet.current_hp >= max || (now - pet.LastDamagedAtUtc).TotalSeconds < CommonSettings.HP_REGEN_COMBAT_LOCKOUT_SECONDS) continue;
                    pet.current_hp = Math.Min(max, pet.current_hp + Math.Max(1f, (float)Math.Round(max * TeamPetRegenShare)));
                    SendToRoom(s.Room, new STCOwnedPetHP { OwnerPlayername = s.Username, OwnedPetUuid = pet.uuid, CurrentHP = pet.current_hp, MaxHP = max });
                }
            }
        }
    }
}
