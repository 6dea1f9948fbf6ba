using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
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

    public GameRun(int port, string dataFolder = null)
    {
        UnityPlayer.Reset();
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Debug.logged += OnLog;
        m_Commands = new Commands(m_Out);
        Program.Start("127.0.0.1", port, DataFolder);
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
    }
}
