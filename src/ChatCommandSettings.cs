/*
 * The chat commands each role may run, as templates such as "/setsize <playername> 0.5": the first
 * word is the command, <playername> stands for the target and the words after it are default
 * values. The profile panel lists a role's commands as buttons that put the filled template into
 * the chat field. Commands with an action run here when CanvasInterface.onClickSendMessage passes
 * their first word (the colour, size and opacity effects, mute, jail, gift rain and the admin
 * tests); the others are run by CanvasInterface itself and are listed here only so a profile can
 * prefill them. A role may run a command when it is at least the command's minimum role, since
 * EnumUserRole rises from GUEST to ADMIN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ChatCommandSettings
{
    /// <summary>Stands for the target player in a template.</summary>
    public const string PLAYERNAME = "<playername>";
    /// <summary>Stands for the local player in a template.</summary>
    public const string MY_PLAYERNAME = "<myplayername>";

    public const string COMMAND_MUTE = "/mute";

    readonly string template;
    readonly string[] otherCommandBases;
    readonly EnumUserRole minimumRole;
    readonly bool usableOnSelf;
    /// <summary>
    /// Runs the command with the words after the command word; false means the arguments do not
    /// fit, and the usage is shown. Null for commands CanvasInterface runs.
    /// </summary>
    readonly Func<string[], bool> run;
    readonly string usage;

    /// <summary>The whole chat text of the command being sent, set before the match.</summary>
    static string currentUserCommand = "";

    static readonly List<ChatCommandSettings> commands = new List<ChatCommandSettings>
    {
        // Run by CanvasInterface; listed for the profile buttons.
        new ChatCommandSettings(CanvasInterface.COMMAND_PRIVATE_MESSAGE + " " + PLAYERNAME + " ", EnumUserRole.GUEST, false, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_EXCHANGE + " " + PLAYERNAME, EnumUserRole.USER, false, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_KICK + " " + PLAYERNAME + " ", EnumUserRole.ANIMATOR, false, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_PLAYER_TEAM_COLOR + " " + PLAYERNAME + " ", EnumUserRole.ANIMATOR, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_TP_P2P + " " + MY_PLAYERNAME + " " + PLAYERNAME, EnumUserRole.MODO, false, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_TP_MAP + " " + PLAYERNAME + " ", EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_BLUE + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_RED + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_GREEN + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_YELLOW + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_MAGIC_INSECT + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_SIZE_BIG + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_SIZE_SMALL + " " + PLAYERNAME, EnumUserRole.MODO, true, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_FLIP + " " + PLAYERNAME, EnumUserRole.MODO, true, null),

        // Run here.
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_COLOR, EnumUserRole.MODO, true, RunSetColor, null,
            CanvasInterface.COMMAND_SET_COLOR2),
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_SIZE, EnumUserRole.MODO, true, RunSetSize, null,
            CanvasInterface.COMMAND_SET_SIZE2),
        // CanvasInterface's own opacity case compares the first word with the whole template, so
        // it never matches; the command runs here.
        new ChatCommandSettings(CanvasInterface.COMMAND_SET_OPACITY, EnumUserRole.MODO, true, RunSetOpacity, null,
            CanvasInterface.COMMAND_SET_OPACITY2),
        new ChatCommandSettings(COMMAND_MUTE + " " + PLAYERNAME + " 60", EnumUserRole.MODO, false, RunMute, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_JAIL + " " + PLAYERNAME, EnumUserRole.MODO, false, RunJail, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_RAIN_GIFT, EnumUserRole.ANIMATOR, false, RunRainGift, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_TESTING_METEO + " " + EnumAtmosphereMode.LIGHTING, EnumUserRole.ADMIN, false, RunTestMeteo,
            CanvasInterface.COMMAND_TESTING_METEO + " [" + string.Join("|", AtmosphereModeNames()) + "]"),
        new ChatCommandSettings(CanvasInterface.COMMAND_TESTING_XP + " 100", EnumUserRole.ADMIN, false, RunTestXp, null),
        new ChatCommandSettings(CanvasInterface.COMMAND_TESTING_DISCUSSION + " Hello!", EnumUserRole.ADMIN, false, RunTestText,
            CanvasInterface.COMMAND_TESTING_DISCUSSION + " text"),
    };

    ChatCommandSettings(string template, EnumUserRole minimumRole, bool usableOnSelf, Func<string[], bool> run,
        string usage = null, params string[] aliasTemplates)
    {
        this.template = template;
        this.minimumRole = minimumRole;
        this.usableOnSelf = usableOnSelf;
        this.run = run;
        this.usage = usage ?? template.Replace(PLAYERNAME, "[playername]");
        otherCommandBases = new string[aliasTemplates.Length];
        for (int i = 0; i < aliasTemplates.Length; i++)
        {
            otherCommandBases[i] = FirstWord(aliasTemplates[i]);
        }
    }

    /// <summary>
    /// Keeps the whole chat text so the matched command can read its arguments from it.
    /// </summary>
    public static void SetCurrentUserCommand(string command)
    {
        currentUserCommand = command ?? "";
    }

    /// <summary>
    /// Runs the command whose word is firstWord when role may run it, and returns it; returns null
    /// when no command here has that word or the role is below it, so the text goes on as chat.
    /// Arguments that do not fit show the command's usage and still count as handled.
    /// </summary>
    public static ChatCommandSettings TryExecuteAnyMatchingCommand(string firstWord, EnumUserRole role)
    {
        if (string.IsNullOrEmpty(firstWord))
            return null;

        foreach (ChatCommandSettings command in commands)
        {
            if (command.run == null || !command.Matches(firstWord))
                continue;
            if (role < command.minimumRole)
                return null;

            if (!command.run(GetArguments()))
            {
                CanvasInterface.Instance.AddCanalMessage(string.Format(Translate.Get("Usage: {0}"), command.usage), EnumCanalMessageType.ERROR);
            }
            return command;
        }
        return null;
    }

    /// <summary>
    /// The commands role may run. With onlyOnPlayer, only those aimed at a player (the template
    /// names one), as a profile lists them; self leaves out those that make no sense on oneself
    /// (private message, exchange, kick, mute, jail, teleport to).
    /// </summary>
    public static List<ChatCommandSettings> GetCommandsListFor(EnumUserRole role, bool onlyOnPlayer, bool self)
    {
        List<ChatCommandSettings> list = new List<ChatCommandSettings>();
        foreach (ChatCommandSettings command in commands)
        {
            if (role < command.minimumRole)
                continue;
            if (!command.template.Contains(PLAYERNAME))
            {
                if (!onlyOnPlayer)
                    list.Add(command);
                continue;
            }
            if (self && !command.usableOnSelf)
                continue;
            list.Add(command);
        }
        return list;
    }

    /// <summary>The command word, e.g. "/setsize".</summary>
    public string GetCommandBase()
    {
        return FirstWord(template);
    }

    /// <summary>
    /// The template with the target player's name and the local player's name filled in, e.g.
    /// "/setsize Bob 0.5".
    /// </summary>
    public string GetDefaultTemplateWithValues(string username)
    {
        string filled = template.Replace(PLAYERNAME, username);
        if (filled.Contains(MY_PLAYERNAME))
        {
            filled = filled.Replace(MY_PLAYERNAME, Engine.GetAccount().playername);
        }
        return filled;
    }

    bool Matches(string word)
    {
        if (word == GetCommandBase())
            return true;
        return Array.IndexOf(otherCommandBases, word) >= 0;
    }

    static string FirstWord(string text)
    {
        int space = text.IndexOf(' ');
        return space < 0 ? text : text.Substring(0, space);
    }

    /// <summary>The words of the current command after the command word.</summary>
    static string[] GetArguments()
    {
        string[] words = currentUserCommand.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length <= 1)
            return new string[0];
        string[] args = new string[words.Length - 1];
        Array.Copy(words, 1, args, 0, args.Length);
        return args;
    }

    /// <summary>
    /// "name value" aims at name; a lone value aims at the sender, as the colour commands of
    /// CanvasInterface do.
    /// </summary>
    static bool TryGetTargetAndValue(string[] args, out string target, out string value)
    {
        target = null;
        value = null;
        if (args.Length >= 2)
        {
            target = args[0];
            value = args[1];
            return true;
        }
        if (args.Length == 1)
        {
            target = Engine.GetAccount().playername;
            value = args[0];
            return true;
        }
        return false;
    }

    /// <summary>Reads "0.5" and "0,5" alike, whatever the machine's culture.</summary>
    static bool TryParseFloat(string text, out float value)
    {
        return float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static void SendEffect(string username, CharacterEffect effect)
    {
        Engine.Main.SendClass(new CTSApplyEffect()
        {
            Username = username,
            characterEffect = effect
        });
    }

    /// <summary>/setcolor name red, or #RRGGBB; sent as an HTML colour code.</summary>
    static bool RunSetColor(string[] args)
    {
        if (!TryGetTargetAndValue(args, out string target, out string value))
            return false;
        if (!ColorUtility.TryParseHtmlString(value, out Color color))
            return false;
        SendEffect(target, new CharacterEffect()
        {
            EffectType = ApplyEffectType.SET_COLOR,
            stringValue = "#" + ColorUtility.ToHtmlStringRGB(color)
        });
        return true;
    }

    /// <summary>/setsize name 0.5; every client clamps the size to 0.5–5.</summary>
    static bool RunSetSize(string[] args)
    {
        if (!TryGetTargetAndValue(args, out string target, out string value) || !TryParseFloat(value, out float size))
            return false;
        SendEffect(target, new CharacterEffect()
        {
            EffectType = ApplyEffectType.SET_SIZE,
            floatValue = size
        });
        return true;
    }

    /// <summary>/setopacity name 0.5; every client clamps the opacity to 0.1–1.</summary>
    static bool RunSetOpacity(string[] args)
    {
        if (!TryGetTargetAndValue(args, out string target, out string value) || !TryParseFloat(value, out float opacity))
            return false;
        SendEffect(target, new CharacterEffect()
        {
            EffectType = ApplyEffectType.SET_OPACITY,
            floatValue = opacity
        });
        return true;
    }

    /// <summary>/mute name seconds.</summary>
    static bool RunMute(string[] args)
    {
        if (args.Length < 2 || !TryParseFloat(args[1], out float seconds) || seconds < 0)
            return false;
        Engine.Main.SendClass(new CTSMuteCommand()
        {
            Username = args[0],
            TimeSeconds = seconds
        });
        return true;
    }

    /// <summary>
    /// /jail name: teleports the player to where the sender stands, which must be inside a jail
    /// zone, so the target's jail countdown starts on arrival.
    /// </summary>
    static bool RunJail(string[] args)
    {
        if (args.Length < 1)
            return false;

        CharacterContainer mine = CharacterContainer.Mine;
        PlatformerCharacter2DCustom body = mine != null ? mine.GetComponentInChildren<PlatformerCharacter2DCustom>() : null;
        if (body == null || !body.IsInJail)
        {
            CanvasInterface.Instance.AddCanalMessage(Translate.Get("Stand inside a jail first: /jail sends the player to where you stand."), EnumCanalMessageType.ERROR);
            return true;
        }

        Engine.Main.SendClass(new CTSTeleportMapCommand()
        {
            Username = args[0],
            Map = Engine.GetAccount().roomName,
            X = mine.transform.position.x,
            Y = mine.transform.position.y
        });
        return true;
    }

    /// <summary>/raingift: the server drops gifts from the sky.</summary>
    static bool RunRainGift(string[] args)
    {
        Engine.Main.SendClass(new CTSSpecialCommand()
        {
            SpecialCommandEnum = SkSpecialCommand.GIFT_RAIN
        });
        return true;
    }

    /// <summary>/testmeteo [mode name or number]; without one, a random weather.</summary>
    static bool RunTestMeteo(string[] args)
    {
        EnumAtmosphereMode mode;
        if (args.Length == 0)
        {
            mode = (EnumAtmosphereMode)UnityEngine.Random.Range(0, (int)EnumAtmosphereMode._MAX);
        }
        else if (!Enum.TryParse(args[0], true, out mode) || mode < 0 || mode >= EnumAtmosphereMode._MAX
            || !Enum.IsDefined(typeof(EnumAtmosphereMode), mode))
        {
            return false;
        }

        Engine.Main.SendClass(new CTSChangeAtmosphere()
        {
            AtmosphereMode = mode
        });
        return true;
    }

    /// <summary>/testxp amount: shows an XP gain locally, as if the server had granted it.</summary>
    static bool RunTestXp(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount) || amount == 0)
            return false;
        CanvasInterface.Instance.AddXPAndRefreshLabels(Engine.GetAccount().XP + amount, amount);
        return true;
    }

    /// <summary>/testtext text: shows the text in the local player's bubble and the chat, sending nothing.</summary>
    static bool RunTestText(string[] args)
    {
        if (args.Length < 1)
            return false;
        string text = string.Join(" ", args);
        if (CharacterContainer.Mine != null)
        {
            CharacterContainer.Mine.Say(text);
        }
        CanvasInterface.Instance.AddCanalMessage(text, EnumCanalMessageType.DEBUG);
        return true;
    }

    static List<string> AtmosphereModeNames()
    {
        List<string> names = new List<string>();
        for (int i = 0; i < (int)EnumAtmosphereMode._MAX; i++)
        {
            names.Add(((EnumAtmosphereMode)i).ToString());
        }
        return names;
    }
}
