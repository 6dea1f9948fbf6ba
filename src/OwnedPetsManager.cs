/*
 * Keeps the local player's owned pet list and one PetContainer visual per team pet uuid, covering
 * the local player and other players alike. ApplySync replaces the list from a server array,
 * copies it to the account, rebuilds the local team visuals, then refreshes the storage and
 * manager panels if they are visible. ApplyPlayerTeamPets and RefreshLocalTeamVisuals both go
 * through EnsureTeamVisualsForPlayer, which creates, updates, re-parents or destroys visuals so
 * each player's set matches the given team. HP, hit and attack packets are routed by pet uuid to
 * the stored pet data and to its visual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owned pets and their team visuals (HP labels, hits, attacks).
/// </summary>
public class OwnedPetsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second copy destroys its own GameObject, so the first instance stays.
    /// </summary>
    public static OwnedPetsManager Instance { get; private set; }

    private readonly List<GdbCharacterPet> _ownedPets = new List<GdbCharacterPet>();
    /// <summary>
    /// Keyed by owned pet uuid and shared by every player's team; an entry can hold a destroyed
    /// Unity object, which compares equal to null and is pruned by the sweeps below.
    /// </summary>
    private readonly Dictionary<string, PetContainer> _teamVisuals = new Dictionary<string, PetContainer>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Returns the live list, not a copy, so a later ApplySync changes what callers holding it see.
    /// </summary>
    public IReadOnlyList<GdbCharacterPet> GetAll()
    {
        return _ownedPets;
    }

    /// <summary>
    /// Builds a new list on each call, skipping null entries and ordering by team_slot ascending.
    /// </summary>
    public List<GdbCharacterPet> GetTeamPets()
    {
        return _ownedPets
            .Where(p => p != null && p.IsOnTeam())
            .OrderBy(p => p.team_slot)
            .ToList();
    }

    public List<GdbCharacterPet> GetStoragePets()
    {
        return _ownedPets
            .Where(p => p != null && p.IsInStorage())
            .OrderBy(p => p.storage_order)
            .ToList();
    }

    public GdbCharacterPet Find(string uuid)
    {
        if (string.IsNullOrEmpty(uuid)) return null;
        return _ownedPets.FirstOrDefault(p => p != null && p.uuid == uuid);
    }

    public void ApplySync(GdbCharacterPet[] pets)
    {
        // The list is cleared and refilled in place, dropping null entries, so references from
        // GetAll stay valid.
        _ownedPets.Clear();
        if (pets != null)
        {
            foreach (var pet in pets)
                if (pet != null) _ownedPets.Add(pet);
        }

        var acc = Engine.GetAccount();
        // The account gets its own copy through ToList, so later changes to the internal list do
        // not reach it.
        if (acc != null) acc.OwnedPets = _ownedPets.ToList();

        RefreshLocalTeamVisuals();
        if (PanelPetStorage.Instance != null && !PanelPetStorage.Instance.IsHidden())
            PanelPetStorage.Instance.Refresh();
        if (PanelPetManager.Instance != null && !PanelPetManager.Instance.IsHidden())
            PanelPetManager.Instance.Refresh();
    }

    public void ApplyPlayerTeamPets(STCPlayerTeamPets packet)
    {
        if (packet == null || string.IsNullOrEmpty(packet.Username)) return;

        EnsureTeamVisualsForPlayer(packet.Username, packet.TeamPets);
    }

    public void RefreshLocalTeamVisuals()
    {
        var me = Engine.GetMyPlayername();
        if (string.IsNullOrEmpty(me)) return;
        // The local team comes from the owned list, ordered by team slot.
        EnsureTeamVisualsForPlayer(me, GetTeamPets().ToArray());
    }

    private void EnsureTeamVisualsForPlayer(string username, GdbCharacterPet[] teamPets)
    {
        // If the player's character is not in the scene, nothing changes, including no removal of
        // stale visuals.
        var cont = CharacterContainer.Find(username);
        if (cont == null) return;

        var desired = new HashSet<string>();
        if (teamPets != null)
        {
            foreach (var pet in teamPets)
            {
                if (pet == null) continue;
                var ownedUuid = pet.uuid;
                if (string.IsNullOrEmpty(ownedUuid)) continue;
                desired.Add(ownedUuid);

                // A missing or destroyed entry gets a new visual; if InstantiateOwned returns
                // null, no entry is written and creation is tried again on the next call.
                if (!_teamVisuals.TryGetValue(ownedUuid, out var existing) || existing == null)
                {
                    var created = PetContainer.InstantiateOwned(pet, cont);
                    if (created != null) _teamVisuals[ownedUuid] = created;
                }
                else
                {
                    existing.ApplyOwnedPetData(pet);
                    // A visual whose owner changed is re-pointed to this player's character.
                    if (existing.owner != cont)
                        existing.SetOwner(cont);
                }
            }
        }

        // Remove clones for pets no longer on this player's team
        var stale = new List<string>();
        // Only visuals owned by this username are destroyed, plus dead entries of anyone; other
        // players' visuals stay. With a null or empty team, desired is empty and all of this
        // player's visuals go.
        foreach (var kv in _teamVisuals)
        {
            var vis = kv.Value;
            if (vis == null)
            {
                stale.Add(kv.Key);
                continue;
            }
            var visOwner = vis.owner;
            if (visOwner == null || visOwner.ownerUsername != username)
                continue;
            if (!desired.Contains(kv.Key))
            {
                Destroy(vis.gameObject);
                stale.Add(kv.Key);
            }
        }

        // Keys are removed after the loop because changing a Dictionary while enumerating it
        // throws.
        foreach (var key in stale)
            _teamVisuals.Remove(key);
    }

    /// <summary>
    /// Destroys every visual owned by the username and also drops entries whose object is already
    /// gone.
    /// </summary>
    public void ClearPlayerTeamVisuals(string username)
    {
        var keysToRemove = new List<string>();
        foreach (var kv in _teamVisuals)
        {
            var vis = kv.Value;
            if (vis == null || (vis.owner != null && vis.owner.ownerUsername == username))
            {
                if (vis != null) Destroy(vis.gameObject);
                keysToRemove.Add(kv.Key);
            }
        }
        foreach (var key in keysToRemove)
            _teamVisuals.Remove(key);
    }

    public PetContainer FindVisual(string ownedPetUuid)
    {
        if (string.IsNullOrEmpty(ownedPetUuid)) return null;
        _teamVisuals.TryGetValue(ownedPetUuid, out var vis);
        return vis;
    }

    public void ApplyOwnedPetHP(STCOwnedPetHP data)
    {
        if (data == null) return;
        var pet = Find(data.OwnedPetUuid);
        // Stored HP is written only for the local player's pets; the visual is updated for any
        // owner.
        if (pet != null && data.OwnerPlayername == Engine.GetMyPlayername())
            pet.current_hp = data.CurrentHP;
        FindVisual(data.OwnedPetUuid)?.ApplyOwnedHP(data.CurrentHP, data.MaxHP);
    }

    public void ApplyOwnedPetGotHit(STCOwnedPetGotHit data)
    {
        if (data == null) return;
        var pre = Find(data.OwnedPetUuid);
        // Sampled before current_hp is overwritten, so the faint check below compares against the
        // state before this hit; a pet not in the owned list counts as alive.
        bool wasAlive = pre == null || pre.IsAlive();
        bool isMine = data.OwnerPlayername == Engine.GetMyPlayername();
        var pet = pre;
        if (pet != null && isMine)
            pet.current_hp = data.HPLeft;
        var vis = FindVisual(data.OwnedPetUuid);
        if (vis != null)
        {
            vis.ApplyOwnedHP(data.HPLeft, data.HPTotal);
            // Damage is cast to int, dropping any fraction: 12.7 shows as 12.
            vis.DisplayDamage((int)data.HPDamage, data.CritTier, 1f);
            vis.PlayHitFlash();
        }
        if (isMine)
        {
            // The target manager is created if needed before incoming combat is noted.
            CombatTargetManager.EnsureExists();
            CombatTargetManager.Instance?.NoteIncomingCombat();
        }
        // Quest "faint N pets" — only this client's faints.
        if (isMine && wasAlive && data.HPLeft <= 0f)
            CombatFavorClient.OnPetFaint();
    }

    public void OnOwnedPetAttackAction(STCOwnedPetAttackAction data)
    {
        if (data == null) return;
        // The attacking pet's visual throws at the wild target; nothing happens if it has no
        // visual.
        FindVisual(data.OwnedPetUuid)?.ThrowOwnedBallAtWild(
            data.TargetWildPetDbId,
            data.OwnedPetUuid,
            data.OwnerPlayername);
    }
}
