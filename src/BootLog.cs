using UnityEngine;

/// <summary>
/// Mobile/device diagnostics for crashes / freezes.
/// </summary>
public static class BootLog
{
    /// <summary>
    /// Diagnostics toggle. Disabled by default while stabilizing startup/perf.
    /// </summary>
    private const bool Enabled = false;
    private static int _seq;

    /// <summary>Call before each major init step (synchronous, main thread).</summary>
    public static void SetPhase(string phase)
    {
    }

    public static void Info(string message)
    {
    }

    /// <summary>
    /// Single-line milestones: filter logs by <c>CHECKPOINT</c> to see how far the app got.
    /// </summary>
    public static void Checkpoint(string message)
    {
        // The CHECKPOINT prefix is the filter token the summary refers to.
        Info("CHECKPOINT " + message);
    }

    public static void Warn(string message)
    {
    }

    private static string _phase = "boot";

    public static void Parallel(string message)
    {
    }

    private static int _lastHeartbeatFrame = -1;
}
