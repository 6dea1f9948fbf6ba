/*
 * Drives a whole game client against an in-process GameServerHost through GameRun's text commands
 * (click, type, key, wait, quit, call) and checks boot, login, stored tokens, guest walls, logout,
 * reconnects, kicks, settings, language and outside services. Each fact builds its own GameRun,
 * with the accounts and roles it needs declared in GameServerOptions. Results are read three ways:
 * screen text by object path, the run's log lines, and the packet types the server recorded,
 * optionally for one player. Facts that need stored PlayerPrefs (the login token, settings) to
 * outlive a run quit and then Restart, or start a new run on the old DataFolder. Other
 * connections, such as a second player or a moderator, are ServerWireClient objects talking raw
 * packets to the same server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Boot and account jobs (A1–A9) and settings and services (S1–S3) played against the server
/// stand-in, through the start's commands.
/// </summary>
public class AccountJobTests
{
    /// <summary>
    /// Path prefix of the login panel, with a trailing slash so a child name can be appended; where
    /// the whole panel is read, the slash is trimmed off.
    /// </summary>
    private const string Login = "CanvasInterface/goPanelLogin/";

    /// <summary>
    /// Chat lines are read from the scroll view's screen text, so a gate message posted to the chat
    /// shows up here.
    /// </summary>
    private static string ChatLog(GameRun game) => game.Screen("CanvasInterface/goScrollView");

    [Fact]
    public void A1_BootsToAGuestSessionWithTheLoginPanel()
    {
        // AsGuest returns the run once it has settled into a guest session, so everything below
        // reads a finished boot.
        using var game = GameRun.WithServer().AsGuest();
        Assert.Contains("CTSSendClientInfo", game.Server.ReceivedTypeNames());
        Assert.True(Engine.GetAccount().hasRole(EnumUserRole.GUEST));
        // Screen lines appear to be in the form "name: text"; taking the part after the last ": "
        // keeps only the shown player name.
        Assert.StartsWith("Tourist", game.Screen("CanvasInterface/goTextUsername").Split(": ").Last());
        Assert.Contains("Playername or Email", game.Screen(Login.TrimEnd('/')));
        Assert.Contains("Register", game.Screen("CanvasInterface/goPanelButtonsGuest"));
    }

    [Fact]
    public void A2_AnOutdatedClientLoadsOldVersionAndDoesNotRetry()
    {
        // A required version 0.1 above the client's own makes this client too old for the server.
        using var game = GameRun.WithServer(new GameServerOptions { MinimumClientVersion = CommonSettings.VERSION + 0.1f });
        Assert.True(game.WaitFor(() => SceneManager.GetActiveScene().name == "#OldVersion"));
        // Three extra seconds give the connection loop time to try again; a single "Try to
        // connect" line afterwards shows it stopped after the first attempt.
        game.Do("wait 3");
        Assert.Single(game.Log, l => l.Contains("Try to connect"));
        Assert.DoesNotContain("CTSSendClientInfo", game.Server.ReceivedTypeNames());
    }

    [Fact]
    public void A3_LogInWithNameAndPasswordShowsThePlayerAndJoinsTheRoom()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"));
        game.LoginAs("bob", "secret");
        Assert.Equal("bob", game.Screen("CanvasInterface/goTextUsername").Split(": ").Last());
        Assert.Contains("Level 1", game.Screen("CanvasInterface/goTextExperienceLevel"));
        Assert.Contains("CTSJoinRoom", game.Server.ReceivedTypeNames("bob"));
    }

    [Fact]
    public void A3_AWrongPasswordOrAnEmptyFieldShowsTheServersRefusal()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret")).AsGuest();
        // The expected refusal is looked up in the server's English texts rather than written out,
        // so the check follows whatever wording the server sends.
        string refusal = ServerLoc.T("en", "login.wrong");
        game.Do("type " + Login + "goInputUsername bob");
        game.Do("type " + Login + "goInputPassword nope");
        game.Do("click " + Login + "goButtonLogin");
        Assert.True(game.WaitFor(() => game.Screen(Login + "goLoginMessage").Contains(refusal)));

        // The panel itself checks nothing: an empty name goes to the server, which refuses it.
        game.Do("type " + Login + "goInputUsername ");
        game.Do("type " + Login + "goInputPassword ");
        game.Do("click " + Login + "goButtonLogin");
        // The empty name is proved to have reached the server by finding a credentials packet
        // whose Login is "", which shows the panel let it through.
        Assert.True(game.WaitFor(() => game.Server.ReceivedPackets.Any(p => p.Packet is CTSLoginCredentials c && c.Login == "")));
        // Half a second lets the refusal arrive; the session must still be a guest and the message
        // must be the same refusal as for a wrong password.
        game.Do("wait 0.5");
        Assert.True(Engine.GetAccount().hasRole(EnumUserRole.GUEST));
        Assert.Contains(refusal, game.Screen(Login + "goLoginMessage"));
    }

    [Fact]
    public void A4_ARestartLogsInWithTheStoredTokenAndARefusedTokenIsCleared()
    {
        var options = new GameServerOptions().WithAccount("bob", "secret");
        // Not under using, because Restart replaces the variable; the last run is disposed
        // explicitly further down.
        var game = GameRun.WithServer(options).LoginAs("bob", "secret");
        game.Do("quit");
        game = game.Restart();
        Assert.True(game.WaitFor(() => Engine.GetMyPlayername() == "bob" && CharacterContainer.Mine != null));
        Assert.Contains("CTSLoginFromJWT", game.Server.ReceivedTypeNames());
        // Exactly one credentials packet over both runs: the first login sent a name and password,
        // and the restart logged in with the token alone.
        Assert.Single(game.Server.ReceivedTypeNames(), t => t == "CTSLoginCredentials");
        game.Do("quit");
        // The data folder is kept so the next run, against a fresh server, reads the same stored
        // token.
        string folder = game.DataFolder;
        game.Dispose();

        // Another server (another signing key) refuses the token: the client forgets it and plays as a guest.
        using var again = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret"), folder).AsGuest();
        Assert.Contains("CTSLoginFromJWT", again.Server.ReceivedTypeNames());
        // Passing null as the default separates a key that is absent (null) from one that was
        // cleared to "", and "" is what a refused token must leave behind.
        Assert.Equal("", PlayerPrefs.GetString(Account.PLAYERPREFS_TOKEN_KEY, null));
        Assert.Contains(ServerLoc.T("en", "login.check_info"), again.Screen(Login + "goLoginMessage"));
    }

    [Fact]
    public void A5_IntroRegistersTheAccountAndRegisterButtonsOpenTheWebsite()
    {
        using var game = GameRun.WithServer().AsGuest();
        game.Do("click CanvasInterface/goPanelButtonsGuest/goButtonRegister");
        game.Do("click " + Login + "goButtonRegister");
        // The guest bar and the login panel each have a register button; each click logs one
        // OpenURL for the same address, hence a count of 2.
        Assert.Equal(2, game.Log.Count(l => l == "[OpenURL] " + CommonSettings.BuildWebsiteRegisterUrl("en")));

        game.Do("type CanvasInterface/PanelIntro/goInputUsername Zed");
        game.Do("click CanvasInterface/PanelIntro/goBtnAccept");
        // The intro builds the registered name from the typed name, an underscore and the socket's
        // UID, e.g. "Zed_" followed by that UID.
        string name = "Zed_" + Engine.Main.GetSocketUID();
        Assert.True(game.WaitFor(() => Engine.GetMyPlayername() == name && !Engine.GetAccount().hasRole(EnumUserRole.GUEST)));
        // Query runs on the server's own state, so this checks the account really exists there and
        // not only in the client.
        Assert.True(game.Server.Query(s => s.FindAccount(name) != null));
    }

    [Fact]
    public void A6_AGatedPanelRefusesAGuestAndOpensTheLoginPanelWithTheWallText()
    {
        using var game = GameRun.WithServer().AsGuest();
        // Closing the login panel with its guest button first, so the next check shows the gate
        // reopening it.
        game.Do("click " + Login + "goButtonGuest");
        Assert.True(CanvasInterface.Instance.panelLogin.IsHidden());

        // The first gated hit reopens the login panel, keeps the inventory closed and puts the
        // panel_inventory wall text in the login message.
        game.Do("click CanvasInterface/goButtonOpenInventory");
        Assert.False(CanvasInterface.Instance.panelLogin.IsHidden());
        Assert.True(PanelInventory.Instance.IsHidden());
        Assert.Contains(GuestGate.WallCopyForReason("panel_inventory"), game.Screen(Login + "goLoginMessage"));

        // Later hits post the wall text in the chat instead.
        game.Do("click " + Login + "goButtonGuest");
        game.Do("click CanvasInterface/goButtonOpenQuests");
        Assert.True(PanelQuests.Instance.IsHidden());
        Assert.Contains(GuestGate.GateMessage, ChatLog(game));

        // A wild pet's manage action (F), as its attack (E), is refused to a guest.
        game.Do("key Tab");
        Assert.NotEqual(0, CombatTargetManager.Instance.GetTargetPetDbId());
        game.Do("key F");
        Assert.True(PanelPetManager.Instance.IsHidden());
    }

    [Fact]
    public void A7_MenuLinksLogoutToAGuestSessionAndQuit()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret")).LoginAs("bob", "secret");
        game.Do("click CanvasInterface/goButtonMenu");
        game.Do("click CanvasInterface/PanelMenu/goButtonWebsite");
        Assert.Contains("[OpenURL] " + CommonSettings.BuildWebsiteHomeUrl("en"), game.Log);

        game.Do("click CanvasInterface/goButtonMenu");
        game.Do("click CanvasInterface/PanelMenu/goButtonLogout");
        // GetAccount is null-checked because the account can be gone for a moment between logout
        // and the new guest session; "== true" treats null as not yet done.
        Assert.True(game.WaitFor(() => Engine.GetAccount()?.hasRole(EnumUserRole.GUEST) == true && CharacterContainer.Mine != null));
        Assert.Contains("CTSEndSession", game.Server.ReceivedTypeNames("bob"));
        // Logging out clears the stored token to "", so the next start will not resume bob.
        Assert.Equal("", PlayerPrefs.GetString(Account.PLAYERPREFS_TOKEN_KEY, null));

        game.Do("click " + Login + "goButtonDiscord");
        Assert.Contains("[OpenURL] " + CommonSettings.DISCORD_URL, game.Log);

        // The guest name is saved before quitting so the server's record of that session can be
        // searched afterwards.
        string guest = Engine.GetMyPlayername();
        game.Do("click CanvasInterface/goButtonMenu");
        game.Do("click CanvasInterface/PanelMenu/goButtonQuit");
        Assert.True(UnityPlayer.QuitRequested);
        // Quit only sets a flag and the end-session packet reaches the server on its own timing,
        // so a spin of up to 5000 ms polls the server's record directly.
        Assert.True(SpinWait.SpinUntil(() => game.Server.ReceivedTypeNames(guest).Contains("CTSEndSession"), 5000));
    }

    [Fact]
    public void A8_ADroppedGuestReloadsAndADroppedPlayerResumesWithItsToken()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret")).AsGuest();
        string guest = Engine.GetMyPlayername();
        // Dropping the socket from the server side; a dropped guest comes back as a new guest, so
        // its name changes.
        Assert.True(game.Server.DropSocket(guest));
        Assert.True(game.WaitFor(() => Engine.GetMyPlayername() != guest && CharacterContainer.Mine != null));

        game.LoginAs("bob", "secret");
        CharacterContainer mine = CharacterContainer.Mine;
        Assert.True(game.Server.DropSocket("bob"));
        Assert.True(game.WaitForLog("Soft reconnect OK"));
        Assert.Contains(game.Log, l => l.Contains("RECV: STCSessionResumed"));
        // Assert.Same proves a soft reconnect kept the very same character object instead of
        // rebuilding the scene.
        Assert.Same(mine, CharacterContainer.Mine);
        Assert.Equal("bob", Engine.GetMyPlayername());
    }

    [Fact]
    public void A9_AStaffKickShowsTheReasonAndTheReloadButtonLogsBackIn()
    {
        var options = new GameServerOptions().WithAccount("admin", "pw").WithRole("admin", EnumUserRole.ADMIN)
            .WithAccount("bob", "secret").WithAccount("modo", "pw").WithRole("modo", EnumUserRole.MODO);
        using var game = GameRun.WithServer(options).LoginAs("admin", "pw");
        using var bob = ServerWireClient.ConnectAsGuest(game.Server);
        // Ask sends the packet and returns once the reply of the given type arrives, so bob is
        // logged in before the kick is typed.
        bob.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "bob", Password = "secret" });

        // The game's admin kicks from the chat.
        game.Do("type CanvasInterface/goInputMessage /kick bob Stop spamming");
        game.Do("key Return");
        Assert.Equal("Stop spamming", bob.WaitFor<STCKickCommand>().Message);

        // A moderator kicks the game's player: the kick scene shows the reason.
        using var modo = ServerWireClient.ConnectAsGuest(game.Server);
        modo.Ask<STCSendLoginInfo>(new CTSLoginCredentials { Login = "modo", Password = "pw" });
        // The moderator's kick is aimed at the game's own player, who is logged in as admin.
        modo.Send(new CTSKickCommand { To = "admin", Message = "Be nice" });
        Assert.True(game.WaitFor(() => SceneManager.GetActiveScene().name == "#KickScene"));
        // The kick scene needs a moment before its message text is filled in, hence the wait
        // before reading it.
        game.Do("wait 1.5");
        Assert.Contains("Be nice", game.Screen("CanvasKick/PanelKickMessage/goKickMessage"));

        game.Do("click CanvasKick/PanelKickMessage/goReloadGameButton");
        Assert.True(game.WaitFor(() => Engine.GetMyPlayername() == "admin" && CharacterContainer.Mine != null));
    }

    [Fact]
    public void S1_ASettingCycledPersistsAcrossARestartAndIsApplied()
    {
        // Not under using, because Restart replaces this run later.
        var game = GameRun.WithServer().AsGuest();
        game.Do("click " + Login + "goButtonGuest");
        game.Do("key O");
        Assert.Contains("Master Volume: 100%", game.Screen("CanvasInterface/PanelSettings"));
        // One click on master volume goes from 100% to OFF, applied at once as an AudioListener
        // volume of 0; the keyboard button turns off QWERTY, later shown as ZQSD.
        game.Do("click CanvasInterface/PanelSettings/goButtonMasterVolume");
        game.Do("click CanvasInterface/PanelSettings/goButtonKeyboard");
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(CanvasInterface.Instance.isKeyboardQwerty);
        // O toggles the settings panel, so the second press closes it and its text is gone.
        game.Do("key O");
        Assert.DoesNotContain("Master Volume", game.Screen("CanvasInterface/PanelSettings"));
        game.Do("quit");

        using var again = game.Restart().AsGuest();
        // Both settings are applied at start, before the settings panel is opened again.
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(CanvasInterface.Instance.isKeyboardQwerty);
        again.Do("click CanvasInterface/goButtonMenu");
        again.Do("click CanvasInterface/PanelMenu/goButtonSettings");
        string panel = again.Screen("CanvasInterface/PanelSettings");
        Assert.Contains("Master Volume: OFF", panel);
        Assert.Contains("Move keys: ZQSD", panel);
    }

    [Fact]
    public void S2_TextsComeFromTheLanguageFileAndMissingOnesFallBack()
    {
        SystemLanguage system = Application.systemLanguage;
        // The system language is a static value shared by all runs, so it is put back in the
        // finally block even when an assert fails.
        Application.systemLanguage = SystemLanguage.French;
        try
        {
            using var game = GameRun.WithServer(new GameServerOptions().WithAccount("bob", "secret")).AsGuest();
            // No French file ships: the English one is read instead.
            Assert.Contains(game.Log, l => l.Contains("localizedText_fr.json not found"));
            Assert.Contains(game.Log, l => l.StartsWith("Localization loaded") && l.EndsWith("localizedText_en.json"));
            Assert.Contains("Playername or Email", game.Screen(Login.TrimEnd('/')));
            Assert.Contains("goTextIntro: Choose a name to start playing.", game.Screen("CanvasInterface/PanelIntro"));
            // A text the file lacks (the boot screen's) shows as written, and is recorded.
            Assert.Throws<KeyNotFoundException>(() => LocalizationManager.instance.GetLocalizedValue("Connecting... (S)"));
            Assert.Contains("Connecting... (S)", Translate.GetMissingTranslations());

            // The server answers in the client's language.
            Assert.Contains(game.Server.ReceivedPackets, p => p.Packet is CTSSendClientInfo c && c.ClientLanguage == "fr");
            game.Do("type " + Login + "goInputUsername bob");
            game.Do("type " + Login + "goInputPassword nope");
            game.Do("click " + Login + "goButtonLogin");
            // The refusal must match the server's French text, because the client reported "fr" in
            // its client info.
            Assert.True(game.WaitFor(() => game.Screen(Login + "goLoginMessage").Contains(ServerLoc.T("fr", "login.wrong"))));
        }
        finally
        {
            Application.systemLanguage = system;
        }
    }

    [Fact]
    public void S3_NotificationReviewAndAnalyticsReachTheirStandIns()
    {
        using var game = GameRun.WithServer(new GameServerOptions().WithAccount("admin", "pw").WithRole("admin", EnumUserRole.ADMIN)).LoginAs("admin", "pw");
        Assert.Contains("[Analytics] login_success method=manual_jwt guest=false new_player=true", game.Log);
        game.Do("type CanvasInterface/goInputMessage /triggerandroidnotif");
        game.Do("key Return");
        // The logged line carries the plants notification channel and the fixed title "Test
        // Notification", and is waited for with a timeout of 2.
        Assert.True(game.WaitForLog("[Notifications] stand-in, nothing scheduled: " + AndroidCustomNotificationsManager.ANDROID_NOTIF_CHANNEL_PLANTS + " \"Test Notification\"", 2));
        game.Do("type CanvasInterface/goInputMessage /triggerplayreview");
        game.Do("key Return");
        Assert.True(game.WaitForLog("[Review] stand-in: in-app review requested", 2));
    }
}
