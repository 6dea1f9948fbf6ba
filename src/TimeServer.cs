/*
 * The server's clock as seen from this client. STCSendSecurityKey carries the server time in unix
 * seconds; the difference to the local clock is kept, and "now" on the server is the local UTC time
 * plus that difference. Every client then reads the same time, which the deterministic pet AI ticks
 * and the respawn and harvest timers rely on.
 */
using System;

public static class TimeServer
{
    /// <summary>Server clock minus local clock, in seconds; 0 until the server has sent its time.</summary>
    private static double _offsetSeconds;

    /// <summary>
    /// Stores the offset between the server clock (<paramref name="unixSecondsServerClock"/>, unix
    /// seconds at the moment the packet was read) and the local UTC clock.
    /// </summary>
    public static void SetTimeServer(double unixSecondsServerClock)
    {
        double localNow = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        _offsetSeconds = unixSecondsServerClock - localNow;
    }

    /// <summary>Current UTC time on the server clock (the local clock before SetTimeServer).</summary>
    public static DateTime GetTimeServerNow()
    {
        return DateTime.UtcNow.AddSeconds(_offsetSeconds);
    }

    /// <summary>UTC DateTime of a unix timestamp in seconds; fractions of a second are kept.</summary>
    public static DateTime FromUnixTimeSeconds(double unixSeconds)
    {
        return DateTime.UnixEpoch.AddSeconds(unixSeconds);
    }
}
