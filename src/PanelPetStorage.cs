/*
 * Shows the player's owned pets in two lists, team and storage, and lets them select at most one
 * pet from each list to swap, deposit, withdraw or release. Selections are held as uuid strings.
 * Each row click toggles a selection and calls Refresh, which rebuilds both lists from
 * OwnedPetsManager, updates the slot counters and status line, and sets which action buttons are
 * visible. An action sends a CTSSwapPetWithStorage or CTSReleaseOwnedPet message through
 * Engine.Main, then clears all selections and refreshes. Release takes two clicks on the same pet,
 * tracked by a confirm uuid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelPetStorage : PanelBase
{
    /// <summary>
    /// Set in Awake, or looked up by EnsureExists when no Awake has run yet.
    /// </summary>
    public static PanelPetStorage Instance;

    [Header("Lists")]
    public Transform teamContent;
    public Transform storageContent;
    public UIPetStorageRow rowPrefab;

    [Header("Slot counters")]
    [Tooltip("TMP label showing team used/max (e.g. 1/1). Hover = unlock hint.")]
    public GameObject goTeamSlotsCounter;
    [Tooltip("TMP label showing storage used/max (e.g. 3/5). Hover = unlock hint.")]
    public GameObject goStorageSlotsCounter;

    [Header("UI")]
    public TextMeshProUGUI statusLabel;
    public Button swapButton;
    public Button depositButton;
    public Button withdrawButton;
    public Button releaseButton;
    public Button closeButton;

    /// <summary>
    /// Uuid of the selected team pet, or null. Refresh compares each row's uuid to it to mark that
    /// row as selected.
    /// </summary>
    private string _selectedTeamUuid;
    private string _selectedStorageUuid;
    /// <summary>
    /// Uuid armed by the first Release click. A second click on the same uuid sends the release.
    /// Showing the panel, any selection toggle and any completed action reset it.
    /// </summary>
    private string _releaseConfirmUuid;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        // Wiring comes before UpdateActionButtons. With no selections, every action button is set
        // inactive, so the panel opens with only Close usable.
        WireButtons();
        UpdateActionButtons();
    }

    private void WireButtons()
    {
        if (swapButton != null)
        {
            // Clearing first means repeated wiring never stacks handlers. It also drops any
            // listeners assigned in the Inspector.
            swapButton.onClick.RemoveAllListeners();
            swapButton.onClick.AddListener(OnClickSwap);
        }
        if (depositButton != null)
        {
            depositButton.onClick.RemoveAllListeners();
            depositButton.onClick.AddListener(OnClickDeposit);
        }
        if (withdrawButton != null)
        {
            withdrawButton.onClick.RemoveAllListeners();
            withdrawButton.onClick.AddListener(OnClickWithdraw);
        }
        if (releaseButton != null)
        {
            releaseButton.onClick.RemoveAllListeners();
            releaseButton.onClick.AddListener(OnClickRelease);
        }
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
        }
    }

    public static void EnsureExists()
    {
        // Inactive objects are included in the search, so a disabled panel whose Awake has not run
        // can still be found. If none exists, only a warning is logged.
        if (Instance != null) return;
        Instance = GameObject.FindFirstObjectByType<PanelPetStorage>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelPetStorage missing in scene — add under CanvasInterface.");
    }

    public override void OnShow()
    {
        base.OnShow();
        // A Release armed during an earlier opening must not fire on the first click after
        // reopening. Selections themselves are kept.
        _releaseConfirmUuid = null;
        Refresh();
    }

    public void Refresh()
    {
        if (teamContent == null || storageContent == null || rowPrefab == null)
            return;

        OwnedPetsManager mgr = OwnedPetsManager.Instance;
        // Both lists are cleared before the manager check, so a missing manager leaves them empty
        // rather than stale.
        UiListUtil.Clear(teamContent, rowPrefab);
        UiListUtil.Clear(storageContent, rowPrefab);

        if (mgr == null)
        {
            SetStatus("No pets loaded");
            RefreshSlotCounters(0, 0);
            UpdateActionButtons();
            return;
        }

        List<GdbCharacterPet> team = mgr.GetTeamPets();
        List<GdbCharacterPet> storage = mgr.GetStoragePets();

        for (int i = 0; i < team.Count; i++)
        {
            GdbCharacterPet p = team[i];
            // The lambda captures this iteration's p, so each row toggles its own pet.
            string uuid = p.uuid;
            UIPetStorageRow row = UiListUtil.Spawn(teamContent, rowPrefab);
            row?.Bind(p, FormatPet(p), uuid == _selectedTeamUuid, () => ToggleTeamSelection(p));
        }

        for (int i = 0; i < storage.Count; i++)
        {
            GdbCharacterPet p = storage[i];
            string uuid = p.uuid;
            UIPetStorageRow row = UiListUtil.Spawn(storageContent, rowPrefab);
            row?.Bind(p, FormatPet(p), uuid == _selectedStorageUuid, () => ToggleStorageSelection(p));
        }

        RefreshSlotCounters(team.Count, storage.Count);
        // UpdateSelectionStatus ends by calling UpdateActionButtons, so this one call also
        // refreshes button visibility.
        UpdateSelectionStatus();
    }

    private void RefreshSlotCounters(int teamCount, int storageCount)
    {
        // Level falls back to 1 when there is no account, so the max values are still taken from
        // CommonSettings.
        int level = Engine.GetAccount()?.Level ?? 1;
        int teamMax = CommonSettings.GetMaxOwnedTeamPets(level);
        int storageMax = CommonSettings.GetMaxOwnedStoragePets(level);

        SetCounterLabel(
            goTeamSlotsCounter,
            $"{teamCount}/{teamMax}",
            CommonSettings.GetOwnedTeamSlotsUnlockHint(level));

        SetCounterLabel(
            goStorageSlotsCounter,
            $"{storageCount}/{storageMax}",
            CommonSettings.GetOwnedStorageSlotsUnlockHint(level));
    }

    private static void SetCounterLabel(GameObject go, string text, string tooltip)
    {
        if (go == null)
            return;

        // The label is searched for on the object first, then in its children, including inactive
        // ones. raycastTarget is set so hovering the text reaches the tooltip.
        TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
        if (tmp == null)
            tmp = go.GetComponentInChildren<TextMeshProUGUI>(true);

        if (tmp != null)
        {
            tmp.text = text;
            tmp.raycastTarget = true;
        }

        // The hint tooltip is bound even when no text label was found.
        TooltipSourceHandler.Bind(go, TooltipStyle.Hint(tooltip));
    }

    private void ToggleTeamSelection(GdbCharacterPet pet)
    {
        if (pet == null) return;
        _releaseConfirmUuid = null;
        // Clicking the selected pet again deselects it. Clicking another pet replaces the
        // selection. Team and storage selections are independent, so one of each can be held at
        // once.
        _selectedTeamUuid = _selectedTeamUuid == pet.uuid ? null : pet.uuid;
        Refresh();
    }

    private void ToggleStorageSelection(GdbCharacterPet pet)
    {
        if (pet == null) return;
        _releaseConfirmUuid = null;
        _selectedStorageUuid = _selectedStorageUuid == pet.uuid ? null : pet.uuid;
        Refresh();
    }

    /// <summary>
    /// Status priority: with both selections it shows a swap preview, with one it shows that pet,
    /// and with none it shows slot counts. An armed release then overwrites whichever of these was
    /// set.
    /// </summary>
    private void UpdateSelectionStatus()
    {
        OwnedPetsManager mgr = OwnedPetsManager.Instance;
        GdbCharacterPet team = mgr?.Find(_selectedTeamUuid);
        GdbCharacterPet storage = mgr?.Find(_selectedStorageUuid);

        if (team != null && storage != null)
            SetStatus($"Swap: {FormatPet(team)} ↔ {FormatPet(storage)}");
        else if (team != null)
            SetStatus($"Team: {FormatPet(team)}");
        else if (storage != null)
            SetStatus($"Storage: {FormatPet(storage)}");
        else
        {
            int level = Engine.GetAccount()?.Level ?? 1;
            int teamCount = mgr != null ? mgr.GetTeamPets().Count : 0;
            int storageCount = mgr != null ? mgr.GetStoragePets().Count : 0;

            SetStatus(
                $"Team {teamCount}/{CommonSettings.GetMaxOwnedTeamPets(level)} · " +
                $"Storage {storageCount}/{CommonSettings.GetMaxOwnedStoragePets(level)}");
        }

        if (!string.IsNullOrEmpty(_releaseConfirmUuid))
        {
            // If the armed pet is no longer found, the prompt says "this pet".
            GdbCharacterPet r = mgr?.Find(_releaseConfirmUuid);
            string race = r != null ? r.race : "this pet";
            SetStatus($"Release {race}? Click Release again (permanent)");
        }

        UpdateActionButtons();
    }

    private void UpdateActionButtons()
    {
        bool hasTeam = !string.IsNullOrEmpty(_selectedTeamUuid);
        bool hasStorage = !string.IsNullOrEmpty(_selectedStorageUuid);
        OwnedPetsManager mgr = OwnedPetsManager.Instance;
        int level = Engine.GetAccount()?.Level ?? 1;
        int teamMax = CommonSettings.GetMaxOwnedTeamPets(level);
        // With no manager, teamCount equals teamMax, so teamHasRoom is false and Withdraw stays
        // hidden.
        int teamCount = mgr != null ? mgr.GetTeamPets().Count : teamMax;
        bool teamHasRoom = teamCount < teamMax;

        // Team only shows Deposit and Release. Storage only shows Withdraw (if the team has room)
        // and Release. Both selected shows Swap only, because the XOR makes Release false.
        SetButtonVisible(swapButton, hasTeam && hasStorage);
        SetButtonVisible(depositButton, hasTeam && !hasStorage);
        SetButtonVisible(withdrawButton, hasStorage && !hasTeam && teamHasRoom);
        SetButtonVisible(releaseButton, hasTeam ^ hasStorage);
    }

    private static void SetButtonVisible(Button button, bool visible)
    {
        if (button != null)
            button.gameObject.SetActive(visible);
    }

    private static string FormatPet(GdbCharacterPet p)
    {
        string race = string.IsNullOrEmpty(p.race) ? "?" : p.race;
        // Race falls back to "?". The HP values are truncated by the int casts: a current_hp of
        // 12.7 with a max of 20 prints "HP12/20".
        return race + " Lv" + p.GetLevel() + " HP" + (int)p.current_hp + "/" + (int)p.GetMaxHP();
    }

    private void SetStatus(string msg)
    {
        if (statusLabel != null)
            statusLabel.text = msg;
    }

    private void ClearSelections()
    {
        _selectedTeamUuid = null;
        _selectedStorageUuid = null;
        _releaseConfirmUuid = null;
        Refresh();
    }

    private void OnClickSwap()
    {
        if (string.IsNullOrEmpty(_selectedTeamUuid) || string.IsNullOrEmpty(_selectedStorageUuid))
        {
            SetStatus("Select one team pet and one storage pet");
            return;
        }

        // Swap sends both uuids with TargetTeamSlot 0. Deposit sends a null storage uuid, and
        // Withdraw sends a null team uuid with TargetTeamSlot -1.
        Engine.Main?.SendClass(new CTSSwapPetWithStorage
        {
            TeamPetUuid = _selectedTeamUuid,
            StoragePetUuid = _selectedStorageUuid,
            TargetTeamSlot = 0
        });
        // Selections are cleared even when Engine.Main is null and nothing was sent.
        ClearSelections();
    }

    private void OnClickDeposit()
    {
        if (string.IsNullOrEmpty(_selectedTeamUuid))
        {
            SetStatus("Select a team pet to deposit");
            return;
        }

        Engine.Main?.SendClass(new CTSSwapPetWithStorage
        {
            TeamPetUuid = _selectedTeamUuid,
            StoragePetUuid = null,
            TargetTeamSlot = 0
        });
        ClearSelections();
    }

    private void OnClickWithdraw()
    {
        if (string.IsNullOrEmpty(_selectedStorageUuid))
        {
            SetStatus("Select a storage pet to withdraw");
            return;
        }

        Engine.Main?.SendClass(new CTSSwapPetWithStorage
        {
            TeamPetUuid = null,
            StoragePetUuid = _selectedStorageUuid,
            TargetTeamSlot = -1
        });
        ClearSelections();
    }

    private void OnClickRelease()
    {
        // When both pets are selected, the storage pet is the one released.
        string uuid = !string.IsNullOrEmpty(_selectedStorageUuid) ? _selectedStorageUuid : _selectedTeamUuid;
        if (string.IsNullOrEmpty(uuid))
        {
            SetStatus("Select a pet to release");
            return;
        }

        GdbCharacterPet p = OwnedPetsManager.Instance?.Find(uuid);
        string race = p != null ? p.race : "this pet";

        // The first click on a uuid, or a click after the target changed, only arms the release
        // and updates the status.
        if (_releaseConfirmUuid != uuid)
        {
            _releaseConfirmUuid = uuid;
            SetStatus($"Release {race}? Click Release again (permanent)");
            return;
        }

        Engine.Main?.SendClass(new CTSReleaseOwnedPet { PetUuid = uuid });
        ClearSelections();
    }
}
