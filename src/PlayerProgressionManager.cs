/*
 * Caches server-sent skill points, profession XP and action bar slots, plus local spell cooldowns,
 * and raises one event per category when it changes. Full sync messages replace whole
 * dictionaries, while incremental messages update single entries. Action bar edits change the
 * local array first, raise OnActionBarChanged, then send the whole bar to the server. Skill and
 * cloth bonuses scale cooldowns and energy costs, and each reduction is capped so at least 25% of
 * the base remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client cache for professions, skills, action bar, and cooldowns.
/// </summary>
public class PlayerProgressionManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake without any check, so the most recently awakened instance wins.
    /// </summary>
    public static PlayerProgressionManager Instance;

    /// <summary>
    /// Both dictionaries use case-insensitive keys.
    /// </summary>
    public Dictionary<string, int> SkillPoints = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> ProfessionXp = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    public int TotalSkillPoints;
    public int SpentSkillPoints;
    public float DashBonusUntil;
    public float PetFuryUntil;
    public float ProtectedUntil;
    /// <summary>
    /// Holds the catalog default until a valid ApplyActionBar arrives.
    /// </summary>
    public SpellCatalog.ActionBarSlotDto[] ActionBarSlots = SpellCatalog.DefaultActionBar();

    public event Action OnProfessionsChanged;
    public event Action OnSkillsChanged;
    public event Action OnActionBarChanged;
    public event Action OnCooldownsChanged;
    public event Action OnClothBonusesChanged;

    public void NotifyClothBonusesChanged() => OnClothBonusesChanged?.Invoke();

    public float GetClothAffixBonusPercent(string affixId)
    {
        var acc = Engine.GetAccount();
        return acc == null ? 0f : acc.GetClothAffixBonusPercent(affixId);
    }
    private void Awake() { Instance = this; }

    public static void EnsureExists()
    {
        // AddComponent runs Awake, which already sets Instance; DontDestroyOnLoad keeps the object
        // across scene loads.
        if (Instance != null) return;
        var go = new GameObject("PlayerProgressionManager");
        Instance = go.AddComponent<PlayerProgressionManager>();
        UnityEngine.Object.DontDestroyOnLoad(go);
    }

    public float GetSkillBonusPercent(string skillId) => SkillCatalog.GetBonusPercent(SkillPoints, skillId);

    public int GetInventoryCapacityBonus()
    {
        // The bonus percent is used as a count and rounded: 2.6 gives 3.
        return Mathf.RoundToInt(GetSkillBonusPercent("inventory_capacity"));
    }

    public int GetMarketplaceSlotsBonus()
    {
        return Mathf.RoundToInt(GetSkillBonusPercent("marketplace_slots"));
    }

    /// <summary>
    /// Clamped at zero if spent points exceed the total.
    /// </summary>
    public int AvailablePoints => Math.Max(0, TotalSkillPoints - SpentSkillPoints);

    public void ApplySyncSkills(STCSyncSkills data)
    {
        if (data == null) return;
        SkillPoints.Clear();
        if (data.skillIds != null && data.points != null)
        {
            // The arrays are paired by index and extra items in the longer one are ignored: 3 ids
            // and 2 point values keep only the first two. Empty ids and non-positive points are
            // dropped.
            var n = Math.Min(data.skillIds.Length, data.points.Length);
            for (int i = 0; i < n; i++)
                if (!string.IsNullOrEmpty(data.skillIds[i]) && data.points[i] > 0)
                    SkillPoints[data.skillIds[i]] = data.points[i];
        }
        TotalSkillPoints = data.totalPoints;
        SpentSkillPoints = data.spentPoints;
        OnSkillsChanged?.Invoke();
    }

    public void ApplySyncProfessions(STCSyncProfessions data)
    {
        if (data == null) return;
        ProfessionXp.Clear();
        if (data.professionIds != null && data.xp != null)
        {
            var n = Mathf.Min(data.professionIds.Length, data.xp.Length);
            for (int i = 0; i < n; i++)
                if (!string.IsNullOrEmpty(data.professionIds[i]))
                    ProfessionXp[data.professionIds[i]] = Mathf.Max(0, data.xp[i]);
        }
        var acc = Engine.GetAccount();
        // The account gets the same dictionary instance, so later single-entry updates are visible
        // there too.
        if (acc != null) acc.ProfessionXp = ProfessionXp;
        OnProfessionsChanged?.Invoke();
    }

    public void ApplyProfessionXp(STCProfessionXp data)
    {
        if (data == null || string.IsNullOrEmpty(data.professionId)) return;
        ProfessionXp[data.professionId] = Mathf.Max(0, data.xp);
        var acc = Engine.GetAccount();
        if (acc != null) acc.ProfessionXp = ProfessionXp;
        // The chat message appears only when the level actually rises.
        if (data.level > data.previousLevel)
        {
            var def = ProfessionCatalog.Get(data.professionId);
            string name = def != null ? def.displayName : data.professionId;
            CanvasInterface.Instance?.AddCanalMessage($"<color=#FFD700>★ {name} level {data.level}!</color>",
                EnumCanalMessageType.INFO_GAME);
        }
        OnProfessionsChanged?.Invoke();
    }

    public int GetProfessionLevel(string professionId)
    {
        // An unknown profession counts as 0 XP.
        int xp = ProfessionXp.TryGetValue(professionId, out var x) ? x : 0;
        return ProfessionCatalog.GetLevelFromXp(xp);
    }

    public void ApplyAllocate(STCAllocateSkillPoint data)
    {
        // Failed allocations change nothing and raise no event.
        if (data == null || !data.success) return;
        SkillPoints[data.skillId] = data.pointsOnSkill;
        TotalSkillPoints = data.totalPoints;
        SpentSkillPoints = data.spentPoints;
        OnSkillsChanged?.Invoke();
    }

    public void ApplyActionBar(STCSyncActionBar data)
    {
        // An array of the wrong length is ignored, but the event still fires; a valid array is
        // adopted by reference.
        if (data?.slots != null && data.slots.Length == SpellCatalog.ActionBarSlots) ActionBarSlots = data.slots;
        OnActionBarChanged?.Invoke();
    }
    public void SetLocalActionBarSlot(int index, SpellCatalog.ActionBarSlotDto slot)
    {
        if (ActionBarSlots == null || index < 0 || index >= ActionBarSlots.Length) return;
        // The passed slot is modified so its slotIndex matches where it is stored.
        slot.slotIndex = index;
        ActionBarSlots[index] = slot;
        OnActionBarChanged?.Invoke();
        // The whole bar is sent, not only the changed slot.
        Engine.Main?.SendClass(new CTSSyncActionBar { slots = ActionBarSlots });
    }

    /// <summary>Empty action bar slot.</summary>
    public static SpellCatalog.ActionBarSlotDto EmptyActionBarSlot(int index) => new SpellCatalog.ActionBarSlotDto
    {
        slotIndex = index,
        kind = 0,
        spellId = null
    };

    public static bool IsActionBarSlotEmpty(SpellCatalog.ActionBarSlotDto dto)
    {
        if (dto == null) return true;
        // A kind 1 slot counts as filled whatever its spellId; any other kind is empty when
        // spellId is empty.
        if (dto.kind == 1) return false;
        return string.IsNullOrEmpty(dto.spellId);
    }

    /// <summary>Frees a slot and sends the bar to the server.</summary>
    public void ClearActionBarSlot(int index)
    {
        SetLocalActionBarSlot(index, EmptyActionBarSlot(index));
    }

    /// <summary>Spells entering their unlock window (level-up) claim the first free bar socket automatically.</summary>
    public void AutoPlaceNewlyUnlockedSpells(int previousLevel, int newLevel)
    {
        if (ActionBarSlots == null || newLevel <= previousLevel) return;
        bool changed = false;
        var unlocked = SpellCatalog.GetUnlocked(newLevel);
        for (int i = 0; i < unlocked.Count; i++)
        {
            var spell = unlocked[i];
            if (spell == null || spell.isUtility || string.IsNullOrEmpty(spell.id)) continue;
            // Only spells with unlockLevel in (previousLevel, newLevel] are placed: going from 4
            // to 6 places level 5 and 6 spells, not level 4.
            if (spell.unlockLevel <= previousLevel || spell.unlockLevel > newLevel) continue;
            if (ActionBarContainsSpell(spell.id)) continue;

            int freeIndex = FindFirstEmptyActionBarSlot();
            // Stops at the first spell that finds the bar full; the remaining spells are not
            // placed.
            if (freeIndex < 0) break;
            ActionBarSlots[freeIndex] = new SpellCatalog.ActionBarSlotDto
            {
                slotIndex = freeIndex,
                kind = 0,
                spellId = spell.id
            };
            changed = true;
        }
        // Nothing is sent or refreshed when no slot changed.
        if (!changed) return;
        OnActionBarChanged?.Invoke();
        Engine.Main?.SendClass(new CTSSyncActionBar { slots = ActionBarSlots });
        PanelActionBar.Instance?.RefreshVisuals();
    }

    private bool ActionBarContainsSpell(string spellId)
    {
        if (ActionBarSlots == null || string.IsNullOrEmpty(spellId)) return false;
        for (int i = 0; i < ActionBarSlots.Length; i++)
        {
            var dto = ActionBarSlots[i];
            // Only kind 0 slots are checked, so a spell id in a slot of another kind does not
            // count.
            if (dto != null && dto.kind == 0 &&
                string.Equals(dto.spellId, spellId, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    private int FindFirstEmptyActionBarSlot()
    {
        if (ActionBarSlots == null) return -1;
        for (int i = 0; i < ActionBarSlots.Length; i++)
            if (IsActionBarSlotEmpty(ActionBarSlots[i])) return i;
        return -1;
    }

    /// <summary>Drag: to empty socket = move, to filled socket = swap. Changes send to server immediately.</summary>
    public void MoveOrSwapActionBarSlots(int fromIndex, int toIndex)
    {
        if (ActionBarSlots == null ||
            fromIndex < 0 || fromIndex >= ActionBarSlots.Length ||
            toIndex < 0 || toIndex >= ActionBarSlots.Length ||
            fromIndex == toIndex)
            return;

        var from = ActionBarSlots[fromIndex];
        // Dragging from an empty slot does nothing.
        if (IsActionBarSlotEmpty(from)) return;

        var to = ActionBarSlots[toIndex];
        if (IsActionBarSlotEmpty(to))
        {
            // Slots are cloned so each one's slotIndex matches its new position.
            ActionBarSlots[toIndex] = CloneActionBarSlot(from, toIndex);
            ActionBarSlots[fromIndex] = EmptyActionBarSlot(fromIndex);
        }
        else
        {
            ActionBarSlots[toIndex] = CloneActionBarSlot(from, toIndex);
            ActionBarSlots[fromIndex] = CloneActionBarSlot(to, fromIndex);
        }

        OnActionBarChanged?.Invoke();
        Engine.Main?.SendClass(new CTSSyncActionBar { slots = ActionBarSlots });
    }

    private static SpellCatalog.ActionBarSlotDto CloneActionBarSlot(SpellCatalog.ActionBarSlotDto src, int index)
    {
        if (src == null) return EmptyActionBarSlot(index);
        return new SpellCatalog.ActionBarSlotDto
        {
            slotIndex = index,
            kind = src.kind,
            spellId = src.spellId,
            itemType = src.itemType,
            itemSpriteId = src.itemSpriteId
        };
    }

    public void StartCooldown(string spellId, float seconds)
    {
        if (string.IsNullOrEmpty(spellId)) return;
        float cdrPct = GetSkillBonusPercent("spell_cooldown_reduce");
        // A 20% reduction gives seconds times 0.8; 90% would give 0.1, so it is raised to 0.25.
        seconds *= Mathf.Max(0.25f, 1f - cdrPct / 100f);
        // Uses unscaled time so the time scale does not slow cooldowns; each cooldown lasts at
        // least 0.05 seconds.
        _cooldownReadyAt[spellId] = Time.unscaledTime + Mathf.Max(0.05f, seconds);
        OnCooldownsChanged?.Invoke();
    }

    public float GetCooldownRemaining(string spellId)
    {
        if (string.IsNullOrEmpty(spellId) || !_cooldownReadyAt.TryGetValue(spellId, out var end)) return 0f;
        return Mathf.Max(0f, end - Time.unscaledTime);
    }

    /// <summary>0 = ready, 1 = full cooldown (for radial UI).</summary>
    public float GetCooldownFill01(string spellId, float fullSeconds)
    {
        float remaining = GetCooldownRemaining(spellId);
        // A near-zero full duration avoids the division and returns 1 while any time remains, else
        // 0.
        if (fullSeconds <= 0.01f) return remaining > 0f ? 1f : 0f;
        return Mathf.Clamp01(remaining / fullSeconds);
    }

    public bool CanAffordEnergy(float cost)
    {
        cost = AdjustedEnergyCost(cost);
        var acc = Engine.GetAccount();
        return acc != null && acc.Energy >= cost;
    }

    public float AdjustedEnergyCost(float baseCost)
    {
        float reducePct = GetSkillBonusPercent("spell_energy_cost_reduce");
        // Skill and cloth percentages add before the cap: 30 plus 10 gives a factor of 0.6.
        reducePct += GetClothAffixBonusPercent("throw_energy_cost");
        return baseCost * Mathf.Max(0.25f, 1f - reducePct / 100f);
    }

    public float AdjustedJumpEnergyCost(float baseCost)
    {
        float reducePct = GetClothAffixBonusPercent("jump_energy_cost");
        return baseCost * Mathf.Max(0.25f, 1f - reducePct / 100f);
    }

    /// <summary>
    /// Maps spell id to its unscaled ready time; entries are never removed, and expired ones just
    /// read 0 remaining.
    /// </summary>
    private readonly Dictionary<string, float> _cooldownReadyAt = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
}
