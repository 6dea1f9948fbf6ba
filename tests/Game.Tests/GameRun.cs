using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GameServer;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game in-process the way the start does, and drives it with the start's commands.</summary>
public sealed class GameRun : IDisposable
{
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    public readonly string DataFolder;
    private readonly StringWriter m_Out = new StringWriter();
    private readonly Commands m_Commands;

    /// <summary>The server stand-in this run plays against (null when started on a bare port).</summary>
    public GameServerHost Server { get; private set; }

    /// <summary>Starts the server stand-in in-process on a free port, then boots the game against it.</summary>
    public static GameRun WithServer(GameServerOptions options = null, string dataFolder = null)
    {
        options = options ?? new GameServerOptions();
        options.Log = null;
        var server = GameServerHost.Start(0, options);
        var run = new GameRun(server.Port, dataFolder) { Server = server };
        return run;
    }

    /// <summary>Waits for the guest session: login info read, room joined, login panel up.</summary>
    public GameRun AsGuest()
    {
        Assert.True(WaitFor(() => Engine.GetAccount()?.roomName != null && CharacterContainer.Mine != null), "no guest session");
        return this;
    }

    /// <summary>Logs in through the login panel as a player would.</summary>
    public GameRun LoginAs(string name, string password)
    {
        AsGuest();
        Do("type CanvasInterface/goPanelLogin/goInputUsername " + name);
        Do("type CanvasInterface/goPanelLogin/goInputPassword " + password);
        Do("click CanvasInterface/goPanelLogin/goButtonLogin");
        Assert.True(WaitFor(() => Engine.GetMyPlayername() == name && CharacterContainer.Mine != null && CharacterContainer.Mine.GetUsername() == name), "login as " + name + " failed");
        return this;
    }

    /// <summary>Takes the player to that spot of the room and waits for the action button of the object there.</summary>
    public void GoNear(string room, string x)
    {
        Do("call Engine.GoToRoom " + room + " " + x + " -3");
        Do("wait 0.5");
        Assert.True(WaitFor(() => Engine.GetAccount().roomName == room && UnityEngine.Object.FindObjectsByType<UIMapElementActionButton>().Length > 0));
    }

    /// <summary>Walks to the anvil of Map_-2_0, opens it and pays for the craft of that recipe row.</summary>
    public void CraftAtAnvilByPaying(int recipe)
    {
        GoNear("Map_-2_0", "-1");
        Do("key E");
        Do("wait 0.2");
        Do("click CanvasInterface/PanelCraftingTable/goRecipesContainer/UICraftingRecipeItem(Clone)[" + recipe + "]/goButtonCraft");
        Do("click CanvasInterface/PanelCraftingTable/goButtonPayForCraft");
    }

    /// <summary>
    /// The player starts the game again: a new run on the same data folder and server (quit first,
    /// as a player would, so PlayerPrefs are saved).
    /// </summary>
    public GameRun Restart()
    {
        var server = Server;
        Server = null;
        Dispose();
        return new GameRun(server.Port, DataFolder) { Server = server };
    }

    public GameRun(int port, string dataFolder = null)
    {
        UnityPlayer.Reset();
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Debug.logged += OnLog;
        m_Commands = new Commands(m_Out);
        Player.Program.Start("127.0.0.1", port, DataFolder);
    }

    private void OnLog(string line, LogType type) => Log.Enqueue(line);

    /// <summary>Runs paced frames until a log line contains the text; false after the time limit.</summary>
    public bool WaitForLog(string text, float seconds = 20f) => UnityPlayer.RunUntil(() => Log.Any(l => l.Contains(text)), seconds);
    public bool WaitFor(Func<bool> condition, float seconds = 20f) => UnityPlayer.RunUntil(condition, seconds);
    public string Screen(string path = "") => Commands.Show(path);
    public string Do(string command)
    {
        m_Out.GetStringBuilder().Clear();
        m_Commands.Run(command);
        return m_Out.ToString();
    }

    public void Dispose()
    {
        Debug.logged -= OnLog;
        UnityPlayer.Reset();
        Server?.Dispose();
    }
}
