using System;
using UnityEngine;

/// <summary>One sound effect of AudioManager.sfxList, filled in the scene.</summary>
[Serializable]
public class SfxEntry
{
    public EnumSfx enumSfx;
    public AudioClip clip;
    public float volume;
    /// <summary>Minimum seconds between two plays of this sound.</summary>
    public float cooldown;
}
