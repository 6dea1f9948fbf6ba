/*
 * Help Book panel opened from the HUD book button. Its text is rebuilt on each Refresh from what the
 * game itself uses: the movement keys for the current keyboard layout, the world action shortcuts,
 * the panel shortcuts and the chat commands the local account's role may type.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelHelpBook : PanelBase
{
    /// <summary>
    /// Set in Awake. The HUD button and the movement hints reach the panel through this field.
    /// </summary>
    public static PanelHelpBook Instance;

    [Header("Required")]
    public TextMeshProUGUI textContent;

    [Header("Optional")]
    public Button closeButton;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        GameAnalytics.Record(AnalyticsEvents.HelpBookOpen);
    }

    /// <summary>
    /// Rewrites the help text. The keys follow the layout CanvasInterface detected, so a QWERTY
    /// player reads A/W where an AZERTY player reads Q/Z.
    /// </summary>
    public void Refresh()
    {
        if (textContent == null)
            return;

        textContent.richText = true;
        textContent.text = BuildHelpText();
    }

    private static string BuildHelpText()
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        // Without the HUD the AZERTY defaults are shown, the same defaults CanvasInterface uses.
        string left = canvas != null ? canvas.getCharKeyLeft().ToString() : KeyCode.Q.ToString();
        string right = canvas != null ? canvas.getCharKeyRight().ToString() : KeyCode.D.ToString();
        string up = canvas != null ? canvas.getCharKeyUp().ToString() : KeyCode.Z.ToString();
        string down = canvas != null ? canvas.getCharKeyDown().ToString() : KeyCode.S.ToString();

        StringBuilder sb = new StringBuilder();
        sb.Append("<b>Controls</b>\n");
        AppendLine(sb, left + " / Left arrow", "walk left");
        AppendLine(sb, right + " / Right arrow", "walk right");
        AppendLine(sb, up + " / Up arrow", "jump");
        AppendLine(sb, down + " / Down arrow", "drop through a platform");
        AppendLine(sb, "Left Shift", "crouch");
        AppendLine(sb, "Space", "hold to charge and throw a magic ball");
        AppendLine(sb, UIMapElementActionButton.PrimaryShortcutKey.ToString(), "use the action button of what is near you");
        AppendLine(sb, UIMapElementActionButton.SecondaryShortcutKey.ToString(), "second action, when there is one");
        AppendLine(sb, "Tab", "select the next wild pet");
        AppendLine(sb, "Mouse wheel", "zoom");
        AppendLine(sb, "Enter", "write in the chat; Up/Down arrows recall sent lines");
        AppendLine(sb, "R", "close a dialogue");

        sb.Append("\n<b>Panels (press again to close)</b>\n");
        AppendLine(sb, "J", "professions");
        AppendLine(sb, "G", "guild");
        AppendLine(sb, "O", "settings");

        sb.Append("\n<b>Chat commands</b>\n");
        AppendLine(sb, CanvasInterface.COMMAND_PRIVATE_MESSAGE + " <i>name message</i>", "private message (also " + CanvasInterface.COMMAND_PRIVATE_MESSAGE2 + ")");
        AppendLine(sb, CanvasInterface.COMMAND_EXCHANGE + " <i>name</i>", "offer an exchange");
        AppendLine(sb, CanvasInterface.COMMAND_SLEEP, "sleep (also " + CanvasInterface.COMMAND_DORMIR + ", zzz)");
        AppendLine(sb, "/sit", "sit down");
        AppendLine(sb, CanvasInterface.COMMAND_GLOBAL_MESSAGE + " <i>message</i>", "message to everyone while fewer than 10 players are online");
        AppendLine(sb, CanvasInterface.COMMAND_VERSION, "client version");
        AppendLine(sb, CanvasInterface.COMMAND_POSITION, "your position");
        AppendLine(sb, CanvasInterface.COMMAND_FPS, "average frames per second");

        Account account = Engine.GetAccount();
        EnumUserRole role = account != null ? account.role : EnumUserRole.GUEST;
        // The tiers follow CanvasInterface's command switch: animators and up, then moderators and
        // up.
        if (role == EnumUserRole.ANIMATOR || role == EnumUserRole.MODO || role == EnumUserRole.SUPERMODO || role == EnumUserRole.ADMIN)
        {
            sb.Append("\n<b>Staff commands</b>\n");
            AppendLine(sb, CanvasInterface.COMMAND_GLOBAL_MESSAGE + " <i>message</i>", "global message at any time");
            AppendLine(sb, CanvasInterface.COMMAND_KICK + " <i>name reason</i>", "kick a player");
            AppendLine(sb, CanvasInterface.COMMAND_SET_PLAYER_TEAM_COLOR + " <i>name color</i>", "set a player's team");
            AppendLine(sb, CanvasInterface.COMMAND_START_EVENT + " <i>name minutes</i> / " + CanvasInterface.COMMAND_END_EVENT, "start or end an event");
            AppendLine(sb, CanvasInterface.COMMAND_SHOW_EVENT_SCORE + " / " + CanvasInterface.COMMAND_ADD_POINTS_EVENT + " <i>team points</i>", "show or add event points");
        }
        if (role == EnumUserRole.MODO || role == EnumUserRole.SUPERMODO || role == EnumUserRole.ADMIN)
        {
            AppendLine(sb, CanvasInterface.COMMAND_TP_P2P + " <i>from to</i>", "teleport a player to another");
            AppendLine(sb, CanvasInterface.COMMAND_TP_MAP + " <i>name map</i>", "teleport a player to a map");
            AppendLine(sb, CanvasInterface.COMMAND_SET_BLUE2 + " " + CanvasInterface.COMMAND_SET_RED2 + " " + CanvasInterface.COMMAND_SET_GREEN2 + " " + CanvasInterface.COMMAND_SET_YELLOW2 + " <i>[name]</i>", "colour a player");
            AppendLine(sb, CanvasInterface.COMMAND_SET_SIZE_BIG + " " + CanvasInterface.COMMAND_SET_SIZE_SMALL + " " + CanvasInterface.COMMAND_SET_FLIP2 + " <i>[name]</i>", "size and flip");
        }

        return sb.ToString();
    }

    private static void AppendLine(StringBuilder sb, string keys, string what)
    {
        sb.Append("<b>").Append(keys).Append("</b>  ").Append(what).Append('\n');
    }
}
