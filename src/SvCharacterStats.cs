using System.Collections.Generic;

/// <summary>
/// Persistent character statistics container.
/// Stores all character stats using a flexible key-value system.
/// All players have empty stats on creation, ready for any stat to be tracked.
/// </summary>
public class SvCharacterStats
{
    // Key-value stats storage
    // All characters automatically get this empty dictionary on creation
    private Dictionary<string, ulong> _stats = new Dictionary<string, ulong>();

    /// <summary>
    /// Track which stats have been modified since last load/save for optimized persistence
    /// </summary>
    private bool _isDirty = false;

    /// <summary>
    /// Increment a stat by 1. Adds the stat if it doesn't exist.
    /// </summary>
    /// <param name="statKey">The stat key to increment</param>
    public void IncrementStat(string statKey)
    {
        if (string.IsNullOrEmpty(statKey))
            return;

        if (_stats.ContainsKey(statKey))
        {
            // ulong increment wraps to 0 past ulong.MaxValue in unchecked context.
            _stats[statKey]++;
        }
        else
        {
            _stats[statKey] = 1;
        }
        
        _isDirty = true;
    }

    /// <summary>
    /// Increment a stat by a specific value. Adds the stat if it doesn't exist.
    /// </summary>
    /// <param name="statKey">The stat key to increment</param>
    /// <param name="value">The amount to increment by</param>
    public void IncrementStat(string statKey, ulong value)
    {
        // Zero is ignored so a no-op increment does not mark the container dirty, unlike SetStat
        // which always does.
        if (string.IsNullOrEmpty(statKey) || value == 0)
            return;

        if (_stats.ContainsKey(statKey))
        {
            _stats[statKey] += value;
        }
        else
        {
            _stats[statKey] = value;
        }
        
        _isDirty = true;
    }

    /// <summary>
    /// Get the value of a stat. Returns 0 if stat doesn't exist.
    /// </summary>
    /// <param name="statKey">The stat key to retrieve</param>
    public ulong GetStat(string statKey)
    {
        if (string.IsNullOrEmpty(statKey))
            return 0;

        if (!_stats.ContainsKey(statKey))
            return 0;

        return _stats[statKey];
    }

    /// <summary>
    /// Set a stat to a specific value. Adds the stat if it doesn't exist.
    /// Useful for initializing stats or backend sync.
    /// </summary>
    /// <param name="statKey">The stat key to set</param>
    /// <param name="value">The value to set</param>
    public void SetStat(string statKey, ulong value)
    {
        if (string.IsNullOrEmpty(statKey))
            return;

        _stats[statKey] = value;
        _isDirty = true;
    }

    /// <summary>
    /// Get all stats as a dictionary (for backend sync or debugging)
    /// </summary>
    public Dictionary<string, ulong> GetAllStats()
    {
        // Returns a copy, so callers editing the result do not change stored stats or the dirty
        // flag.
        return new Dictionary<string, ulong>(_stats);
    }

    /// <summary>
    /// Load stats from a dictionary (e.g., loaded from database)
    /// </summary>
    public void LoadStats(Dictionary<string, ulong> stats)
    {
        if (stats != null)
        {
            // Copies the input so later changes to the caller's dictionary do not leak in; a null
            // input clears all stats.
            _stats = new Dictionary<string, ulong>(stats);
        }
        else
        {
            _stats = new Dictionary<string, ulong>();
        }
        // Load counts as a clean state even though values changed, so the loaded data is not saved
        // back.
        _isDirty = false; // Mark as clean after load
    }

    /// <summary>
    /// Check if stats have been modified since last load/save.
    /// Used to optimize file I/O by only saving when necessary.
    /// </summary>
    public bool IsDirty()
    {
        return _isDirty;
    }

    /// <summary>
    /// Mark stats as clean (e.g., after saving to file).
    /// </summary>
    public void MarkClean()
    {
        _isDirty = false;
    }

    /// <summary>
    /// Get count of total stats tracked
    /// </summary>
    public int Count => _stats.Count;
}
