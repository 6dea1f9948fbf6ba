/*
 * Keeps at most one selected pet as the combat target, and toggles its highlight on every change.
 * Each frame, TAB first goes to the login panel, then to an editable UI field, and only then
 * cycles through non-team wilds sorted by distance. A target that dies or is deactivated is
 * cleared and may be replaced by auto-chain. Auto-chain picks the nearest wild targeting the
 * player, or else the nearest wild the player recently hit that is in combat. It runs only after
 * recent combat, and never within the block after a voluntary clear, while Manage wild shows a
 * wild, or near a catchable wild. Every set and clear refreshes the manage buttons and map action
 * chrome.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps one primary combat target selected; space aims toward it.
/// Target changes update world-pet highlight; Manage wild button updates instantly.
/// Default target uses TAB cycling / click.
/// </summary>
public class CombatTargetManager : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the most recently awakened component wins.
    /// </summary>
    public static CombatTargetManager Instance;

    /// <summary>
    /// Window in unscaled seconds during which a recent attack press or incoming hit still allows
    /// auto-chain.
    /// </summary>
    const float CombatIntentHotSeconds = 2f;
    /// <summary>Block auto-reacquire right after a voluntary clear (TAB / kill).</summary>
    const float VoluntaryClearBlockSeconds = 2.5f;
    /// <summary>Friendly% at which a catch is eligible — do not chain-hop toward it.</summary>
    const float CaptureFriendlyBlockPercent = 80f;
    /// <summary>
    /// Radius in world units; it is compared against squared distances.
    /// </summary>
    const float CaptureNearbyRange = 6f;

    public PetContainer CurrentTarget { get; private set; }

    /// <summary>
    /// Rebuilt on every TAB press, so the order always reflects current positions.
    /// </summary>
    readonly List<PetContainer> _cycleCache = new List<PetContainer>();
    int _cycleIndex = -1;

    /// <summary>
    /// -999 puts every window far in the past, so no timing window is open at start.
    /// </summary>
    float _lastCombatIntentAt = -999f;
    float _lastIncomingCombatAt = -999f;
    float _lastVoluntaryClearAt = -999f;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>Create the instance if none exists yet.</summary>
    public static void EnsureExists()
    {
        // A destroyed instance also compares equal to null here, so a new one is created.
        if (Instance != null)
            return;

        GameObject go = new GameObject("CombatTargetManager");
        Instance = go.AddComponent<CombatTargetManager>();
        // The object survives scene loads.
        Object.DontDestroyOnLoad(go);
    }

    /// <summary>Call when the player presses attack — bias toward that wild.</summary>
    public void NoteCombatIntent()
    {
        _lastCombatIntentAt = Time.unscaledTime;
    }

    /// <summary>Call when a wild damages the player.</summary>
    public void NoteIncomingCombat()
    {
        _lastIncomingCombatAt = Time.unscaledTime;
    }

    void Update()
    {
        // Nothing runs until the engine exists and a player name is known.
        if (Engine.Main == null || string.IsNullOrEmpty(Engine.GetMyPlayername()))
            return;

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (IsPanelLoginHandlingTab())
                return;

            // An editable UI field is selected: TAB moves UI focus instead of cycling targets.
            if (TryNavigateUiTab())
                return;

            CycleNextTarget();
        }

        if (CurrentTarget != null)
        {
            // This clear is not voluntary, so it does not block auto-chain from picking the next
            // attacker.
            if (CurrentTarget.IsDead() || !CurrentTarget.gameObject.activeInHierarchy)
                ClearTarget(tryAutoChainCombat: true);
        }
    }

    /// <summary>TAB: nearest first, then each wild in distance order; no chain after the last.</summary>
    public void CycleNextTarget()
    {
        CharacterContainer me = CharacterContainer.Mine;
        if (me == null)
            return;

        RebuildSortedWilds(me.transform.position);

        if (_cycleCache.Count == 0)
        {
            // A voluntary clear starts the 2.5 s block on auto-chain.
            ClearTarget(markVoluntary: true); // TAB user wants it gone — no auto chain
            return;
        }

        if (CurrentTarget == null)
        {
            _cycleIndex = 0;
            SetTarget(_cycleCache[0]);
            ReportSelectTargetIfWild();
            return;
        }

        // The position is looked up again because the list was re-sorted: with [A, B, C] and B
        // selected, idx is 1 and C becomes the target; with C selected, idx is 2, 3 >= 3, and the
        // target clears.
        int idx = _cycleCache.IndexOf(CurrentTarget);
        if (idx < 0)
        {
            // Current target is no longer in the cycle list — reacquire automatically
            if (TryAutoChainCombatTarget())
            {
                ReportSelectTargetIfWild();
                return;
            }

            // Auto-chain declined, so TAB falls back to the nearest wild.
            _cycleIndex = 0;
            SetTarget(_cycleCache[0]);
            ReportSelectTargetIfWild();
            return;
        }

        if (idx + 1 >= _cycleCache.Count)
        {
            ClearTarget(markVoluntary: true); // end of list — back to nothing
            return;
        }

        _cycleIndex = idx + 1;
        SetTarget(_cycleCache[_cycleIndex]);
        ReportSelectTargetIfWild();
    }

    static void ReportSelectTargetIfWild()
    {
        var target = Instance?.CurrentTarget;
        // Only wild targets report the HUD action.
        if (target != null && target.IsWild())
            QuestsManager.ReportCombatHudAction("select_target");
    }

    /// <summary>World pet click: select if free, deselect if already current.</summary>
    public void TryClickSelect(PetContainer pet)
    {
        // Clicks on team pets, non-wild pets or dead pets are ignored.
        if (pet == null || pet.IsOwnedTeamPet() || !pet.IsWild() || pet.IsDead())
            return;

        if (CurrentTarget == pet)
        {
            ClearTarget(markVoluntary: true);
            return;
        }

        SetTarget(pet);
    }

    /// <summary>Does not arm TAB cycle cache.</summary>
    public void SetTarget(PetContainer pet)
    {
        SetTarget(pet, fromAutoChain: false);
    }

    void SetTarget(PetContainer pet, bool fromAutoChain)
    {
        // Re-selecting the same pet skips highlight and button churn and leaves the
        // voluntary-clear block as it is.
        if (CurrentTarget == pet)
            return;

        // The old highlight is turned off before CurrentTarget changes, because ClearTargetVisual
        // acts on CurrentTarget.
        ClearTargetVisual();
        CurrentTarget = pet;
        // A manual pick lifts any block left by an earlier voluntary clear.
        if (!fromAutoChain)
            _lastVoluntaryClearAt = -999f;
        ApplyTargetVisual();
        PetContainer.RefreshAllManageActionButtons();
        UIMapElementActionButton.NotifyWorldActionChromeChanged();
    }

    public void ClearTarget(bool tryAutoChainCombat = false, bool markVoluntary = false)
    {
        ClearTargetVisual();
        CurrentTarget = null;
        _cycleIndex = -1;
        // The timestamp is set before the chain attempt, so passing both flags always yields no
        // chain (0 s < 2.5 s).
        if (markVoluntary)
            _lastVoluntaryClearAt = Time.unscaledTime;

        // A successful chain sets a new target, which does its own refresh; the refresh below
        // still runs.
        if (tryAutoChainCombat)
            TryAutoChainCombatTarget();

        PetContainer.RefreshAllManageActionButtons();
        UIMapElementActionButton.NotifyWorldActionChromeChanged();
    }

    /// <summary>Pick live adjacent combat only. Never arm TAB cache or chain past capture.</summary>
    public bool TryAutoChainCombatTarget()
    {
        string me = Engine.GetMyPlayername();
        if (string.IsNullOrEmpty(me))
            return false;

        if (!ShouldAttemptAutoChain(me))
            return false;

        CharacterContainer player = CharacterContainer.Mine;
        // With no local player, distances are measured from the world origin.
        Vector3 origin = player != null ? player.transform.position : Vector3.zero;

        // A catchable wild within 6 units stops chaining entirely, even if others are attacking.
        if (HasNearbyCaptureCandidate(origin))
            return false;

        // Prefer wilds that are actually hitting you right now.
        PetContainer bestIncoming = null;
        float bestIncomingSq = float.MaxValue;
        PetContainer bestRecentHit = null;
        float bestRecentHitSq = float.MaxValue;

        IReadOnlyList<PetContainer> all = PetContainer.GetAllActive();
        for (int i = 0; i < all.Count; i++)
        {
            PetContainer pet = all[i];
            if (pet == null || !pet.IsWild() || pet.IsOwnedTeamPet() || pet.IsDead()
                || pet.IsDisappearing)
                continue;

            // Squared distance keeps the same ordering without a square root.
            float d2 = (pet.transform.position - origin).sqrMagnitude;

            // A pet targeting the player counts only as incoming, never as a recent hit.
            if (pet.IsTargetingPlayer(me))
            {
                if (d2 < bestIncomingSq)
                {
                    bestIncomingSq = d2;
                    bestIncoming = pet;
                }
            }
            else if (pet.WasRecentlyAttackedByMe && pet.IsInWildCombat && d2 < bestRecentHitSq)
            {
                bestRecentHitSq = d2;
                bestRecentHit = pet;
            }
        }

        // Any incoming attacker wins over a recent-hit pet, however much closer the latter is.
        PetContainer chosen = bestIncoming != null ? bestIncoming : bestRecentHit;
        if (chosen == null)
            return false;

        SetTarget(chosen, fromAutoChain: true);
        return true;
    }

    bool ShouldAttemptAutoChain(string me)
    {
        // Example: cleared at t=10, a chain at 12 is blocked (2 < 2.5), and one at 12.5 is
        // allowed.
        if (Time.unscaledTime - _lastVoluntaryClearAt < VoluntaryClearBlockSeconds)
            return false;

        if (IsManageWildOpen())
            return false;

        // Both windows are inclusive, so exactly 2 s after still counts.
        if (Time.unscaledTime - _lastCombatIntentAt <= CombatIntentHotSeconds)
            return true;

        if (Time.unscaledTime - _lastIncomingCombatAt <= CombatIntentHotSeconds)
            return true;

        // With no recent intent or hit, chaining needs some wild to be targeting the player right
        // now.
        return PetContainer.IsAnyWildPetTargeting(me);
    }

    static bool IsManageWildOpen()
    {
        PanelPetManager panel = PanelPetManager.Instance;
        if (panel == null || panel.IsHidden())
            return false;

        PetContainer cur = panel.CurrentPet;
        // An open panel showing an owned pet does not block chaining.
        return cur != null && cur.IsWild();
    }

    /// <summary>Any nearby wild with friendly% high enough to catch — keep player here.</summary>
    static bool HasNearbyCaptureCandidate(Vector3 from)
    {
        // 6 * 6 = 36.
        float rangeSq = CaptureNearbyRange * CaptureNearbyRange;
        IReadOnlyList<PetContainer> all = PetContainer.GetAllActive();
        for (int i = 0; i < all.Count; i++)
        {
            PetContainer pet = all[i];
            if (pet == null || !pet.IsWild() || pet.IsOwnedTeamPet() || pet.IsDead()
                || pet.IsDisappearing)
                continue;

            // A pet without petData counts as 0% friendly and never blocks.
            float friendly = pet.petData != null ? pet.petData.FriendlyPercentage : 0f;
            if (friendly < CaptureFriendlyBlockPercent)
                continue;

            if ((pet.transform.position - from).sqrMagnitude <= rangeSq)
                return true;
        }

        return false;
    }

    void ClearTargetVisual()
    {
        if (CurrentTarget != null)
            CurrentTarget.SetCombatTargetHighlight(false);
    }

    void ApplyTargetVisual()
    {
        if (CurrentTarget != null)
            CurrentTarget.SetCombatTargetHighlight(true);
    }

    static bool IsPanelLoginHandlingTab()
    {
        PanelLogin panel = CanvasInterface.Instance != null
            ? CanvasInterface.Instance.panelLogin
            : null;
        if (panel == null || panel.IsHidden())
            return false;

        return panel.ShouldConsumeTab();
    }

    static bool TryNavigateUiTab()
    {
        if (EventSystem.current == null)
            return false;

        var go = EventSystem.current.currentSelectedGameObject;
        // For anything but an editable input, TAB falls through to target cycling.
        if (!CanvasInterface.IsSelectedEditableInput(go))
            return false;

        var current = go.GetComponent<Selectable>();
        if (current == null)
            current = go.GetComponentInParent<Selectable>();
        // TAB is still consumed here, so it does not cycle targets even with no Selectable to move
        // from.
        if (current == null)
            return true;

        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // Uses Unity's explicit or automatic navigation: Shift tries up then left, and plain TAB
        // tries down then right.
        Selectable next = shift
            ? (current.FindSelectableOnUp() ?? current.FindSelectableOnLeft())
            : (current.FindSelectableOnDown() ?? current.FindSelectableOnRight());

        if (next != null)
            next.Select();
        return true;
    }

    void RebuildSortedWilds(Vector3 from)
    {
        _cycleCache.Clear();
        IReadOnlyList<PetContainer> all = PetContainer.GetAllActive();
        for (int i = 0; i < all.Count; i++)
        {
            PetContainer pet = all[i];
            // Unlike the auto-chain scans, pets that are disappearing are still included.
            if (pet == null || pet.IsOwnedTeamPet() || !pet.IsWild() || pet.IsDead())
                continue;
            _cycleCache.Add(pet);
        }

        // Nearest first; List.Sort is unstable, so equal distances have no fixed order.
        _cycleCache.Sort((a, b) =>
        {
            float da = (a.transform.position - from).sqrMagnitude;
            float db = (b.transform.position - from).sqrMagnitude;
            return da.CompareTo(db);
        });
    }

    /// <summary>Wild pet db id for current target, or 0 when none.</summary>
    public int GetTargetPetDbId()
    {
        if (CurrentTarget == null)
            return 0;
        // Returns the target's DBId without checking that it is wild.
        return CurrentTarget.DBId;
    }

    /// <summary>Aim-facing direction toward current target, or stick aim fallback.</summary>
    public Vector2 GetAimDirectionFallback(Vector2 spaceAim)
    {
        if (CurrentTarget != null)
        {
            CharacterContainer me = CharacterContainer.Mine;
            if (me != null)
            {
                Vector2 toTarget = CurrentTarget.transform.position - me.transform.position;
                // Near-zero offsets return the stick aim instead of normalizing a degenerate
                // vector; the z difference is dropped.
                if (toTarget.sqrMagnitude > 0.001f)
                    return toTarget.normalized;
            }
        }

        return spaceAim;
    }
}
