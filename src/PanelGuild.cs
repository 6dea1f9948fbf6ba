/*
 * Mirrors the guild state held by GuildsManager in this panel and turns button clicks into guild
 * requests sent through Engine.Main. Refresh rebuilds the whole view from that state in one pass:
 * section visibility, title and MOTD, member and invite rows, then which buttons can be clicked.
 * Two selection fields, the chosen member name and the chosen invite's guild uuid, link the rows
 * to the actions. Clicking a row stores its key and calls Refresh again, and the action methods
 * read that key and sometimes clear it. Opening the panel asks GuildsManager for a sync and then
 * refreshes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Guild panel (toggle with G). Two states:
///   - not in a guild: create form + pending invites.
///   - in a guild: roster + invite/kick/rank/MOTD/leave/transfer/disband, all gated
///     by the player's own role (server still authorizes; buttons are cosmetic).
/// </summary>
public class PanelGuild : PanelBase
{
    /// <summary>
    /// Set in Awake, or by EnsureExists when the object has not woken yet.
    /// </summary>
    public static PanelGuild Instance = null;

    [Header("Header")]
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI motdLabel;
    public TextMeshProUGUI statusLabel;

    [Header("Create (no guild)")]
    public GameObject createSection;
    public TMP_InputField createNameInput;
    public TMP_InputField createTagInput;
    public Button createButton;

    [Header("Guild (in guild)")]
    public GameObject guildSection;
    public Transform membersContent;
    public UIGuildMemberRow memberRowPrefab;
    public TMP_InputField inviteInput;
    public TMP_InputField motdInput;
    public Button inviteButton;
    public Button setMotdButton;
    public Button kickButton;
    public Button promoteButton;
    public Button demoteButton;
    public Button leaveButton;
    public Button transferLeaderButton;
    public Button disbandButton;

    [Header("Invites (pending for me)")]
    public GameObject invitesSection;
    public Transform invitesContent;
    /// <summary>Same row component as members; falls back to memberRowPrefab if unset.</summary>
    public UIGuildMemberRow inviteRowPrefab;
    public Button acceptInviteButton;
    public Button declineInviteButton;

    [Header("Optional")]
    public Button closeButton;
    public Button refreshButton;

    /// <summary>
    /// Playername from the member row last clicked. While it is null or empty, the kick, role and
    /// transfer buttons stay disabled. Kick, leave and disband clear it, but a role change or a
    /// transfer keeps it.
    /// </summary>
    private string _selectedMember;
    /// <summary>
    /// guild_uuid from the invite row last clicked. Accept and decline can only be clicked while it
    /// is set, and answering an invite clears it.
    /// </summary>
    private string _selectedInviteGuildUuid;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        // Listeners are wired once here, and Wire removes any earlier listeners first, so wiring
        // again would not stack handlers.
        WireButtons();
    }

    /// <summary>
    /// Looks the instance up INCLUDING inactive objects, since this panel starts
    /// hidden (the G key Show()s it) and Awake may not have run yet.
    /// </summary>
    public static void EnsureExists()
    {
        if (Instance != null) return;
        Instance = FindFirstObjectByType<PanelGuild>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelGuild missing in scene — add under CanvasInterface.");
    }

    void WireButtons()
    {
        Wire(createButton, OnClickCreate);
        Wire(inviteButton, OnClickInvite);
        Wire(setMotdButton, OnClickSetMotd);
        Wire(kickButton, OnClickKick);
        // Promote and demote both send a SetRole request with a fixed target role, officer or
        // member, instead of stepping up or down from the member's current role.
        Wire(promoteButton, () => OnClickSetRole(GuildCatalog.RoleOfficer));
        Wire(demoteButton, () => OnClickSetRole(GuildCatalog.RoleMember));
        Wire(leaveButton, OnClickLeave);
        Wire(transferLeaderButton, OnClickTransfer);
        Wire(disbandButton, OnClickDisband);
        Wire(acceptInviteButton, () => OnClickRespondInvite(true));
        Wire(declineInviteButton, () => OnClickRespondInvite(false));
        Wire(refreshButton, () => GuildsManager.RequestSync());
        Wire(closeButton, Hide);
        // G is the toggle (handled in Update).
        if (closeButton != null)
            TooltipSourceHandler.Bind(closeButton, "Close guild", KeyCode.None, TooltipPlacement.AboveCursor);
    }

    /// <summary>
    /// A null button is skipped, so an unassigned field such as refreshButton or closeButton is
    /// simply left unwired.
    /// </summary>
    static void Wire(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button == null) return;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(action);
    }

    public override void OnShow()
    {
        // A blocked guest never reaches base.OnShow: the panel is hidden again, and no sync or
        // refresh is requested.
        if (GuestGate.Block("panel_guild")) { Hide(); return; }
        base.OnShow();
        GuildsManager.RequestSync();
        Refresh();
    }

    void Update()
    {
        // The G key is read every frame, and the guest gate is checked here before Toggle as well
        // as in OnShow.
        if (Input.GetKeyDown(KeyCode.G) && !IsTypingInInput())
        {
            if (GuestGate.Block("panel_guild")) return;
            Toggle();
        }
    }

    /// <summary>True while a text input has focus, so typing in chat/fields doesn't toggle.</summary>
    static bool IsTypingInInput()
    {
        var es = EventSystem.current;
        if (es == null) return false;
        var go = es.currentSelectedGameObject;
        if (go == null) return false;
        // Both TextMeshPro and legacy uGUI input fields count, since either kind can hold the
        // focus.
        return go.GetComponent<TMP_InputField>() != null || go.GetComponent<InputField>() != null;
    }

    public void SetStatus(string msg) { if (statusLabel != null) statusLabel.text = msg ?? ""; }

    public void Refresh()
    {
        bool inGuild = GuildsManager.InGuild;

        if (createSection != null) createSection.SetActive(!inGuild);
        if (guildSection != null) guildSection.SetActive(inGuild);
        var invites = GuildsManager.PendingInvites;
        // The invites section only appears when the player is not in a guild and at least one
        // invite is pending; a null list counts as none.
        bool hasInvites = !inGuild && invites != null && invites.Count > 0;
        if (invitesSection != null) invitesSection.SetActive(hasInvites);

        if (titleLabel != null)
        {
            if (inGuild)
            {
                var g = GuildsManager.Guild;
                // For example, tag "ABC" and name "Knights" give "[ABC] Knights  (" followed by
                // the label of the player's own role and ")".
                titleLabel.text = "[" + g.tag + "] " + g.name + "  (" + GuildCatalog.RoleLabel(GuildsManager.MyRole) + ")";
            }
            else titleLabel.text = "Guild";
        }
        if (motdLabel != null) motdLabel.text = inGuild ? (GuildsManager.Guild.motd ?? "") : "";

        RefreshMembers();
        RefreshInvites();
        UpdateActionButtons();
    }

    void RefreshMembers()
    {
        if (membersContent == null || memberRowPrefab == null) return;
        // Rows are cleared before the guild check, so after leaving a guild the roster is emptied
        // on the next Refresh.
        UiListUtil.Clear(membersContent, memberRowPrefab);
        if (!GuildsManager.InGuild) return;
        var members = GuildsManager.Members;
        for (int i = 0; i < members.Count; i++)
        {
            var m = members[i];
            string name = m.playername;
            // A filled circle marks an online member and a hollow one an offline member; each row
            // reads the presence mark, then the name, " - " and the role label.
            string presence = m.is_online ? "●" : "○";
            string label = presence + " " + name + " - " + GuildCatalog.RoleLabel(m.role);
            var row = UiListUtil.Spawn<UIGuildMemberRow>(membersContent, memberRowPrefab);
            // Each iteration has its own copy of name, so every row selects its own member.
            // Selecting re-runs the full Refresh, which redraws the highlight and the button
            // states.
            row?.BindMember(label, name == _selectedMember, () => { _selectedMember = name; Refresh(); });
        }
    }

    void RefreshInvites()
    {
        var container = invitesContent != null ? invitesContent : null;
        // Invite rows reuse the member row prefab when no invite prefab is assigned.
        var rowPrefab = inviteRowPrefab != null ? inviteRowPrefab : memberRowPrefab;
        if (container == null || rowPrefab == null) return;
        UiListUtil.Clear(container, rowPrefab);
        if (GuildsManager.InGuild) return; // Pending rows only shown while not in a guild
        var invites = GuildsManager.PendingInvites;
        for (int i = 0; i < invites.Count; i++)
        {
            var inv = invites[i];
            string uuid = inv.guild_uuid;
            string label = "[" + inv.guild_tag + "] " + inv.guild_name + " - from " + inv.invited_by;
            var row = UiListUtil.Spawn<UIGuildMemberRow>(container, rowPrefab);
            row?.BindInvite(label, uuid == _selectedInviteGuildUuid, () => { _selectedInviteGuildUuid = uuid; Refresh(); });
        }
    }

    void UpdateActionButtons()
    {
        bool inGuild = GuildsManager.InGuild;
        bool canInvite = inGuild && GuildsManager.Can(GuildCatalog.PermInvite);
        bool canKick = inGuild && GuildsManager.Can(GuildCatalog.PermKick);
        bool canMotd = inGuild && GuildsManager.Can(GuildCatalog.PermSetMotd);
        bool canRole = inGuild && GuildsManager.Can(GuildCatalog.PermSetRole);
        bool canDisband = inGuild && GuildsManager.Can(GuildCatalog.PermDisband);
        bool canTransfer = inGuild && GuildsManager.Can(GuildCatalog.PermTransferLeader);
        // The leader check compares role rank, not a permission: any role value at or above
        // RoleLeader counts as leader, and this disables Leave below.
        bool isLeader = GuildsManager.MyRole >= GuildCatalog.RoleLeader;

        SetInteractable(inviteButton, canInvite);
        SetInteractable(setMotdButton, canMotd);
        // Actions aimed at a member need both the permission and a selected member. The selection
        // is not checked against the current roster.
        SetInteractable(kickButton, canKick && !string.IsNullOrEmpty(_selectedMember));
        SetInteractable(promoteButton, canRole && !string.IsNullOrEmpty(_selectedMember));
        SetInteractable(demoteButton, canRole && !string.IsNullOrEmpty(_selectedMember));
        SetInteractable(leaveButton, inGuild && !isLeader); // Leader can't leave; must transfer or disband
        SetInteractable(transferLeaderButton, canTransfer && !string.IsNullOrEmpty(_selectedMember));
        SetInteractable(disbandButton, canDisband);
        // The invite buttons depend only on a selection, not on being outside a guild; their
        // section is hidden while the player is in one.
        SetInteractable(acceptInviteButton, !string.IsNullOrEmpty(_selectedInviteGuildUuid));
        SetInteractable(declineInviteButton, !string.IsNullOrEmpty(_selectedInviteGuildUuid));
    }

    static void SetInteractable(Button button, bool on) { if (button != null) button.interactable = on; }

    // --- Actions --------------------------------------------------------------------

    void OnClickCreate()
    {
        // When an input is unassigned, an empty string is sent. No name or tag checks happen on
        // this side.
        Engine.Main?.SendClass(new CTSGuild_Create
        {
            name = createNameInput != null ? createNameInput.text : "",
            tag = createTagInput != null ? createTagInput.text : ""
        });
        SetStatus("Creating...");
    }

    void OnClickInvite()
    {
        Engine.Main?.SendClass(new CTSGuild_Invite
        {
            targetPlayername = inviteInput != null ? inviteInput.text : ""
        });
        SetStatus("Invite sent...");
    }

    void OnClickSetMotd()
    {
        // No status text is set here. The shown MOTD changes only when GuildsManager's guild data
        // holds a new motd and Refresh runs.
        Engine.Main?.SendClass(new CTSGuild_SetMotd { motd = motdInput != null ? motdInput.text : "" });
    }

    void OnClickKick()
    {
        if (string.IsNullOrEmpty(_selectedMember)) return;
        Engine.Main?.SendClass(new CTSGuild_Kick { targetPlayername = _selectedMember });
        // The selection is dropped after the request. The buttons keep their state until the next
        // Refresh, so a second click stops at the guard above.
        _selectedMember = null;
    }

    void OnClickSetRole(int role)
    {
        if (string.IsNullOrEmpty(_selectedMember)) return;
        // The selection is kept after a role change, so the same member can be promoted or demoted
        // again without clicking the row.
        Engine.Main?.SendClass(new CTSGuild_SetRole { targetPlayername = _selectedMember, role = role });
    }

    void OnClickLeave()
    {
        Engine.Main?.SendClass(new CTSGuild_Leave());
        // Clearing the selection means no member action stays aimed at a roster the player may no
        // longer see.
        _selectedMember = null;
    }

    void OnClickTransfer()
    {
        if (string.IsNullOrEmpty(_selectedMember)) return;
        Engine.Main?.SendClass(new CTSGuild_TransferLeader { targetPlayername = _selectedMember });
    }

    void OnClickDisband()
    {
        Engine.Main?.SendClass(new CTSGuild_Disband());
        _selectedMember = null;
    }

    void OnClickRespondInvite(bool accept)
    {
        if (string.IsNullOrEmpty(_selectedInviteGuildUuid)) return;
        Engine.Main?.SendClass(new CTSGuild_RespondInvite { guildUuid = _selectedInviteGuildUuid, accept = accept });
        // Cleared after either answer, so accept and decline turn off at the next Refresh until
        // another invite row is clicked.
        _selectedInviteGuildUuid = null;
    }
}
