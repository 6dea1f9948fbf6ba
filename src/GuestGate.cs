/*
 * Decides whether the current account is a guest and, when a guest hits a blocked action, gives
 * feedback and records analytics. Callers use Block to guard an action, or Prompt to nudge without
 * blocking. On the first wall hit per session, Prompt opens the login panel. Later hits pulse the
 * guest buttons and post a chat message no more than once every 2.5 seconds. Three static fields
 * hold the timers and the once-per-session flag. ResetWallLoginPromptForGuestSession rearms all
 * three, and TryGetGateButtonRect finds a button rect to point at.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Central tourist/guest action wall: analytics + chat nudge + button pulse.
/// </summary>
public static class GuestGate
{
    /// <summary>
    /// Passed through Translate.Get before it is shown, so this English text also serves as the
    /// lookup key.
    /// </summary>
    public const string GateMessage = "Tourist mode: create an account to play - Login or Register above. Chat, look around, Magic Ball, Sit, Sleep & Next Target are free.";

    private const float PromptCooldownSeconds = 2.5f;
    private const float AnalyticsCooldownSeconds = 8f;

    /// <summary>
    /// Unscaled-time deadlines, starting at 0 so the first hit always passes. For example, a hit at
    /// t=11 sets the next allowed chat message to 13.5, so a hit at t=13 only pulses the buttons.
    /// </summary>
    private static float _nextPromptAt;
    private static float _nextAnalyticsAt;
    /// <summary>
    /// Stays set until ResetWallLoginPromptForGuestSession, so the login panel opens from the wall
    /// at most once per session.
    /// </summary>
    private static bool _openedLoginFromWallThisSession;

    public static bool IsGuest()
    {
        Account account = Engine.GetAccount();
        // A missing account counts as not a guest, so nothing is blocked before an account exists.
        return account != null && account.hasRole(EnumUserRole.GUEST);
    }

    /// <summary>Returns true when the caller should stop (guest blocked).</summary>
    public static bool Block(string reason = "action")
    {
        if (!IsGuest())
            return false;

        Prompt(reason);
        return true;
    }

    public static void Prompt(string reason = "action")
    {
        if (!IsGuest())
            return;

        // Re-shows the guest buttons first, so the pulse or the panel has visible buttons to point
        // users at.
        EnsureGuestChromeVisible();

        // Unscaled time keeps the cooldowns running while the game's time scale is paused or
        // slowed.
        float now = Time.unscaledTime;
        string safeReason = string.IsNullOrEmpty(reason) ? "action" : reason;

        if (TryOpenLoginFromWall(safeReason))
        {
            // Panel open is enough feedback; skip chat spam on first wall.
        }
        else
        {
            // The pulse is not throttled; only the chat line below waits for its cooldown.
            PanelButtonsGuest.PulseGateButtons();
            if (now >= _nextPromptAt)
            {
                _nextPromptAt = now + PromptCooldownSeconds;
                string msg = Translate.Get(GateMessage);
                CanvasInterface.Instance?.AddCanalMessage(msg, EnumCanalMessageType.ERROR);
            }
        }

        // The analytics throttle is separate from the chat cooldown and also runs on the first
        // hit. That hit may record both this event and the login_prompt_wall event.
        if (now >= _nextAnalyticsAt)
        {
            _nextAnalyticsAt = now + AnalyticsCooldownSeconds;
            GameAnalytics.Record("guest_hit_wall", "reason", safeReason);
        }
    }

    private static bool TryOpenLoginFromWall(string reason)
    {
        if (_openedLoginFromWallThisSession)
            return false;

        PanelLogin panelLogin = CanvasInterface.Instance != null ? CanvasInterface.Instance.panelLogin : null;
        if (panelLogin == null)
            return false;

        // The flag is set only once the panel is known to exist, so a hit before the canvas loads
        // does not use up the one-time prompt.
        _openedLoginFromWallThisSession = true;
        panelLogin.ShowFromGuestWall(reason);
        GameAnalytics.Record("login_prompt_wall", "reason", reason);
        return true;
    }

    /// <summary>Call when a new guest session / character select login completes.</summary>
    public static void ResetWallLoginPromptForGuestSession()
    {
        _openedLoginFromWallThisSession = false;
        _nextPromptAt = 0f;
        _nextAnalyticsAt = 0f;
    }

    /// <summary>Use after login/logout to show the guest buttons again.</summary>
    public static void EnsureGuestChromeVisible()
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        if (canvas == null)
            return;

        // Each element is checked on its own, so a missing guest panel does not stop the login
        // button from being reactivated.
        if (canvas.panelButtonsGuest != null && canvas.panelButtonsGuest.IsHidden())
            canvas.panelButtonsGuest.Show();

        if (canvas.goButtonOpenLogin != null && !canvas.goButtonOpenLogin.activeSelf)
            canvas.goButtonOpenLogin.SetActive(true);
    }

    /// <summary>Screen rect of the guest nudge button (Login, or Register on the top guest row). Null when signed in.</summary>
    public static bool TryGetGateButtonRect(out RectTransform rect)
    {
        rect = null;
        if (!IsGuest())
            return false;

        PanelButtonsGuest guestButtons = CanvasInterface.Instance != null
            ? CanvasInterface.Instance.panelButtonsGuest
            : null;

        if (guestButtons != null)
        {
            // The Register rect is tried before the Login rect; the standalone open-login object
            // is used only when neither is available.
            if (guestButtons.TryGetRegisterButtonRect(out rect))
                return true;
            if (guestButtons.TryGetLoginButtonRect(out rect))
                return true;
        }

        GameObject fallback = CanvasInterface.Instance != null ? CanvasInterface.Instance.goButtonOpenLogin : null;
        // activeInHierarchy is required, not just activeSelf, so a button under a hidden parent is
        // not returned.
        if (fallback != null && fallback.activeInHierarchy)
        {
            rect = fallback.GetComponent<RectTransform>();
            if (rect == null)
            {
                // The true argument makes the search include inactive children when the object
                // itself has no RectTransform.
                Button btn = fallback.GetComponentInChildren<Button>(true);
                if (btn != null)
                    rect = btn.GetComponent<RectTransform>();
            }
            return rect != null;
        }

        return false;
    }

    public static string WallCopyForReason(string reason)
    {
        // Matching is exact and case-sensitive. A null reason falls through to the default branch.
        switch (reason)
        {
            case "plant_seed":
                return "Create an account to plant.";
            case "craft":
            case "craft_pay":
                return "Create an account to craft.";
            case "marketplace_list":
            case "marketplace_buy":
            case "marketplace_reclaim":
                return "Create an account to use the marketplace.";
            case "quest_accept":
                return "Create an account to accept quests.";
            case "pet_capture":
                return "Create an account to capture pets.";
            case "pet_feed":
                return "Create an account to feed pets.";
            case "shop_sell":
            case "shop_buy":
                return "Create an account to trade with shops.";
            case "teleport":
                return "Create an account to teleport.";
            case "panel_inventory":
            case "inventory_use":
            case "inventory_shortcut":
                return "Create an account to use your inventory.";
            case "panel_skills":
            case "panel_spells":
            case "panel_quests":
            case "panel_guild":
            case "wardrobe":
            case "panel_achievements":
            case "panel_professions":
                return "Create an account to unlock this panel.";
            case "action_bar_utility":
                return "Create an account to use actions.";
            default:
                // Any unlisted key with the spell_ prefix, such as spell_fireball, gets the spell
                // text; anything else gets the generic prompt.
                if (!string.IsNullOrEmpty(reason) && reason.StartsWith("spell_"))
                    return "Create an account to cast spells.";
                return "Create an account to play - Login or Create account.";
        }
    }
}
