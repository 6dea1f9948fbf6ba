/*
 * A single persistent AudioManager plays music, ambience and pooled sound effects, and scales each
 * by its own 0–1 user volume. Awake keeps one instance per scene load and indexes the configured
 * SfxEntry list by key. PlaySfx and PlaySfxPitchStep share a round-robin pool of sfxSources.
 * Stoppable effects are tracked in activeSfxSources so StopSfx and the volume setters can reach
 * them later, and ReleaseFinishedSource drops tracking for sources that have finished. Update
 * watches the looping ambience clip and picks a new random base volume each time the loop wraps.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// User volumes in the 0–1 range, kept clamped by the Set*Volume methods.
    /// </summary>
    private float _masterVolume = 1f;
    private float _musicVolume = 1f;
    private float _ambienceVolume = 1f;
    private float _sfxVolume = 1f;
    private float _chatVolume = 1f;
    /// <summary>
    /// Base level for ambience, multiplied by _ambienceVolume; PlayAmbience resets it to 0.08 and
    /// loop restarts re-randomize it between 0.06 and 0.1.
    /// </summary>
    private float _ambienceBaseVolume = 0.08f;

    private const bool IS_MUSIC_NOTE_ENABLED = false;

    public static AudioManager Instance { get; private set; }

    [Header("Mixer")]
    public AudioMixer mixer;

    [Header("Music")]
    public AudioSource musicSource;

    [Header("Ambience")]
    public AudioSource ambienceSource;

    [Header("SFX")]
    public AudioSource[] sfxSources;
    public List<SfxEntry> sfxList;

    private Dictionary<EnumSfx, SfxEntry> sfxByKey;
    /// <summary>
    /// Last unscaled time each key played, used for the per-entry cooldown.
    /// </summary>
    private Dictionary<EnumSfx, float> lastPlayTime;
    /// <summary>
    /// Per-key position in pitchPercentageCycle, so repeated plays of one effect step through the
    /// pitches.
    /// </summary>
    private Dictionary<EnumSfx, int> pitchCycleIndex;
    /// <summary>
    /// Sources held by stoppable effects; the pool skips these while they are still playing.
    /// </summary>
    private Dictionary<EnumSfx, AudioSource> activeSfxSources;
    /// <summary>
    /// Pool index where the next source search starts.
    /// </summary>
    private int nextSfxIndex = 0;
    
    private float previousAmbienceTime = 0f;

    private readonly int[] pitchCycle = new int[]
    {
        0, 2, 4, 5, 7, 9, 11, 12
    };

    /// <summary>
    /// Pitch multipliers applied in order, wrapping after the fifth, when randomizePitch is set.
    /// </summary>
    private readonly float[] pitchPercentageCycle = new float[]
    {
        1.00f,
        1.04f,
        1.08f,
        1.13f,
        1.18f
    };

    private void Awake()
    {
        BootLog.Info("AudioManager.Awake begin");
        // A second instance destroys its own GameObject, so Instance always refers to the first
        // one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        sfxByKey = new Dictionary<EnumSfx, SfxEntry>();
        lastPlayTime = new Dictionary<EnumSfx, float>();
        pitchCycleIndex = new Dictionary<EnumSfx, int>();
        activeSfxSources = new Dictionary<EnumSfx, AudioSource>();

        // Entries with a null clip are not indexed, so HasSfx reports them missing; if a key is
        // listed twice, the later entry wins.
        foreach (SfxEntry entry in sfxList)
        {
            if (entry.clip != null)
            {
                sfxByKey[entry.enumSfx] = entry;
                pitchCycleIndex[entry.enumSfx] = 0;
            }
        }

        GameSettings.EnsureLoaded();
        GameSettings.ApplyAudio();
        BootLog.Info("AudioManager.Awake end");
    }

    private void Update()
    {
        // Check if the ambience loop has restarted and randomize volume at restart
        if(ambienceSource != null && ambienceSource.isPlaying && ambienceSource.loop && ambienceSource.clip != null)
        {
            float currentAmbienceTime = ambienceSource.time;
            
            // When the clip restarts (time goes back to ~0), adjust the base volume
            if(currentAmbienceTime < previousAmbienceTime && previousAmbienceTime > 0.1f)
            {
                SetRandomAmbienceVolume();
            }
            
            previousAmbienceTime = currentAmbienceTime;
        }
    }

    public void PlayMusic(AudioClip clip, bool loop = true)
    {
        // A null clip is ignored and the current music keeps playing.
        if (clip == null)
        {
            return;
        }

        musicSource.clip = clip;
        musicSource.loop = loop;
        ApplyMusicSourceVolume();
        musicSource.Play();
    }

    public void StopMusic()
    {
        musicSource.Stop();
        musicSource.clip = null;
    }

    public void PlayAmbience(AudioClip clip = null, bool loop = true)
    {
        // With a null clip, the clip already assigned is replayed.
        if (clip!=null)
			ambienceSource.clip=clip;
		
        ambienceSource.loop = loop;
        
        // Set default ambience volume at start
        _ambienceBaseVolume = 0.08f;
        ApplyAmbienceSourceVolume();
        
        // Resetting the tracked time stops the next Update from reading a fresh start as a loop
        // wrap.
        previousAmbienceTime = 0f;
        ambienceSource.Play();
    }
    
    private void SetRandomAmbienceVolume()
    {
        // Final volume is the base times the user setting; for example 0.08 × 0.5 gives 0.04.
        _ambienceBaseVolume = Random.Range(0.06f, 0.1f);
        ApplyAmbienceSourceVolume();
    }

    private void ApplyMusicSourceVolume()
    {
        if (musicSource != null)
        {
            musicSource.volume = Mathf.Clamp01(_musicVolume);
        }
    }

    private void ApplyAmbienceSourceVolume()
    {
        if (ambienceSource != null)
        {
            ambienceSource.volume = Mathf.Clamp01(_ambienceBaseVolume * _ambienceVolume);
        }
    }

    private float SfxPlayVolume(float entryVolume)
    {
        return Mathf.Clamp01(entryVolume * _sfxVolume);
    }

    private float ChatPlayVolume(float entryVolume)
    {
        return Mathf.Clamp01(entryVolume * _chatVolume);
    }

    private static bool IsChatSfx(EnumSfx key)
    {
        return key == EnumSfx.MESSAGE_BUBBLE_ROOM || key == EnumSfx.MESSAGE_GLOBAL_OR_DM;
    }

    /// <summary>World SFX slider (same scale as one-shot / channel playback).</summary>
    public float GetSfxUserVolume()
    {
        return _sfxVolume;
    }

    private float CategoryPlayVolume(EnumSfx key, float entryVolume)
    {
        // Message sounds follow the chat slider, and every other key follows the SFX slider.
        return IsChatSfx(key) ? ChatPlayVolume(entryVolume) : SfxPlayVolume(entryVolume);
    }


    public void StopAmbience()
    {
        ambienceSource.Stop();
        ambienceSource.clip = null;
        previousAmbienceTime = 0f;
    }
    
    
    public bool HasSfx(EnumSfx key)
    {
        return sfxByKey != null && sfxByKey.ContainsKey(key);
    }

    public void PlaySfxOrFallback(EnumSfx preferred, EnumSfx fallback, bool randomizePitch = true)
    {
        if (HasSfx(preferred))
        {
            // The preferred key is played only when its clip was indexed in Awake; otherwise the
            // fallback is tried, and PlaySfx ignores it if it is also missing.
            PlaySfx(preferred, randomizePitch, false, false);
        }
        else
        {
            PlaySfx(fallback, randomizePitch, false, false);
        }
    }

    public void PlaySfx(EnumSfx key, bool randomizePitch = false, bool isStoppable = false, bool isLoopable = false)
    {
        if (!sfxByKey.TryGetValue(key, out SfxEntry entry))
        {
            return;
        }

        // If playing HARVEST_ORE_FINISHED, stop any playing HARVEST_ORE
        if (key == EnumSfx.CHARACTER_HARVEST_ORE_FINISHED)
        {
            StopSfx(EnumSfx.CHARACTER_HARVEST_ORE);
        }

        // Unscaled time keeps cooldowns working while Time.timeScale is changed. With a cooldown
        // of 0.2, a previous play at 10.0 and now at 10.1, the call returns without playing.
        float now = Time.unscaledTime;

        if (lastPlayTime.TryGetValue(key, out float previous)
            && now - previous < entry.cooldown)
        {
            return;
        }

        AudioSource selectedSource = null;
        int startIndex = nextSfxIndex;

        // Find first source not held by a playing stoppable SFX
        for (int i = 0; i < sfxSources.Length; i++)
        {
            // The search walks the pool once, starting at nextSfxIndex and wrapping around. It
            // takes the first source that no playing stoppable effect holds.
            int index = (startIndex + i) % sfxSources.Length;
            AudioSource src = sfxSources[index];

            bool isSourceUsed = false;
            foreach (AudioSource activeSrc in activeSfxSources.Values)
            {
                if (activeSrc == src && activeSrc != null && activeSrc.isPlaying)
                {
                    isSourceUsed = true;
                    break;
                }
            }

            if (!isSourceUsed)
            {
                selectedSource = src;
                nextSfxIndex = (index + 1) % sfxSources.Length;
                break;
            }
        }

        // Always find a valid SFX source
        if (selectedSource == null)
        {
            // When every source is held, the next source in rotation is used anyway, whatever it
            // is playing.
            selectedSource = sfxSources[nextSfxIndex];
            nextSfxIndex = (nextSfxIndex + 1) % sfxSources.Length;
        }

        // Removes any tracking that still points at this source after it has finished, so it
        // cannot block later searches.
        ReleaseFinishedSource(selectedSource);

        selectedSource.volume = 1f;

        if (randomizePitch)
        {
            if (!pitchCycleIndex.TryGetValue(key, out int currentIndex))
            {
                currentIndex = 0;
                pitchCycleIndex[key] = 0;
            }

            // Each key advances its own cycle. For example, five plays give pitches 1.00, 1.04,
            // 1.08, 1.13 and 1.18, and the sixth returns to 1.00.
            selectedSource.pitch = pitchPercentageCycle[currentIndex];

            currentIndex = (currentIndex + 1) % pitchPercentageCycle.Length;
            pitchCycleIndex[key] = currentIndex;
        }
        else
        {
            selectedSource.pitch = 1f;
        }

        if (isStoppable)
        {
            // Only one tracked source per key: a still-playing earlier instance of the same effect
            // is stopped first.
            if (activeSfxSources.TryGetValue(key, out AudioSource existingSource))
            {
                if (existingSource != null && existingSource.isPlaying)
                {
                    existingSource.Stop();
                    existingSource.volume = 1f;
                }
            }

            selectedSource.clip = entry.clip;
            selectedSource.volume = CategoryPlayVolume(key, entry.volume);
            selectedSource.loop = isLoopable;
            selectedSource.Play();

            // The source is recorded so StopSfx and SetSfxVolume/SetChatVolume can act on it
            // later.
            activeSfxSources[key] = selectedSource;
        }
        else
        {
            // Ensure source has proper volume before PlayOneShot
            selectedSource.volume = 1f;
            selectedSource.PlayOneShot(entry.clip, CategoryPlayVolume(key, entry.volume));
        }

        // Recorded only after a successful play, so calls blocked by the cooldown do not extend
        // it.
        lastPlayTime[key] = now;
    }

    /// <summary>
    /// Plays a one-shot tuned in semitone steps. It does not check the cooldown, but it records the
    /// play time, so PlaySfx on the same key still waits out the cooldown afterwards.
    /// </summary>
    public void PlaySfxPitchStep(EnumSfx key, int stepIndex)
    {
        if (!sfxByKey.TryGetValue(key, out SfxEntry entry))
            return;

        AudioSource selectedSource = null;
        int startIndex = nextSfxIndex;

        for (int i = 0; i < sfxSources.Length; i++)
        {
            int index = (startIndex + i) % sfxSources.Length;
            AudioSource src = sfxSources[index];

            bool isSourceUsed = false;
            foreach (AudioSource activeSrc in activeSfxSources.Values)
            {
                if (activeSrc == src && activeSrc != null && activeSrc.isPlaying)
                {
                    isSourceUsed = true;
                    break;
                }
            }

            if (!isSourceUsed)
            {
                selectedSource = src;
                nextSfxIndex = (index + 1) % sfxSources.Length;
                break;
            }
        }

        if (selectedSource == null)
        {
            selectedSource = sfxSources[nextSfxIndex];
            nextSfxIndex = (nextSfxIndex + 1) % sfxSources.Length;
        }

        ReleaseFinishedSource(selectedSource);

        int safeIndex = Mathf.Clamp(stepIndex, 0, 16);
        // Equal-tempered pitch: step 7 gives 2^(7/12) ≈ 1.498 and step 12 gives 2.0. The clamp to
        // 0–16 caps the pitch near 2.52.
        selectedSource.pitch = Mathf.Pow(2f, safeIndex / 12f);
        selectedSource.volume = 1f;
        selectedSource.PlayOneShot(entry.clip, CategoryPlayVolume(key, entry.volume));

        lastPlayTime[key] = Time.unscaledTime;
    }

    /// <summary>
    /// Drops every tracked entry that still points at a finished source about to be reused.
    /// </summary>
    private void ReleaseFinishedSource(AudioSource src)
    {
        if (src == null || src.isPlaying)
            return;

        // Keys are gathered first because entries cannot be removed from a dictionary while it is
        // being enumerated.
        List<EnumSfx> staleKeys = new List<EnumSfx>();
        foreach (KeyValuePair<EnumSfx, AudioSource> kv in activeSfxSources)
        {
            if (kv.Value == src)
                staleKeys.Add(kv.Key);
        }

        foreach (EnumSfx staleKey in staleKeys)
            activeSfxSources.Remove(staleKey);
    }

    public void StopSfx(EnumSfx key)
    {
        if (activeSfxSources.TryGetValue(key, out AudioSource source))
        {
            // An entry whose source has already finished stays in the dictionary until the pool
            // hands that source to another play, which removes the entry.
            if (source != null && source.isPlaying)
            {
                source.Stop();
                source.clip = null;
                // The volume is reset so a later PlayOneShot on this pooled source is not scaled
                // down.
                source.volume = 1f;
                activeSfxSources.Remove(key);
            }
        }
    }

    /// <summary>
    /// Plays the looping harvest channel SFX. Stops any previous plant/tree channel layer.
    /// Uses CHARACTER_HARVEST_TREE when <paramref name="isWood"/> else CHARACTER_HARVEST_PLANT, falling back to the other one.
    /// </summary>
    public void PlayPlantHarvestChannelSfx(bool isWood)
    {
        EnumSfx preferred = isWood ? EnumSfx.CHARACTER_HARVEST_TREE : EnumSfx.CHARACTER_HARVEST_PLANT;
        EnumSfx fallback = isWood ? EnumSfx.CHARACTER_HARVEST_PLANT : EnumSfx.CHARACTER_HARVEST_TREE;
        EnumSfx use = HasSfx(preferred) ? preferred : fallback;
        if (!HasSfx(use))
            return;

        StopPlantHarvestChannelSfx();
        PlaySfx(use, randomizePitch: false, isStoppable: true, isLoopable: true);
    }

    /// <summary>
    /// Clearing both play times lets the next harvest channel start at once instead of waiting for
    /// its cooldown.
    /// </summary>
    public void StopPlantHarvestChannelSfx()
    {
        StopSfx(EnumSfx.CHARACTER_HARVEST_TREE);
        StopSfx(EnumSfx.CHARACTER_HARVEST_PLANT);
        lastPlayTime.Remove(EnumSfx.CHARACTER_HARVEST_TREE);
        lastPlayTime.Remove(EnumSfx.CHARACTER_HARVEST_PLANT);
    }

    private float SliderToDb(float value01)
    {
        // The lower bound keeps Log10 finite: 0 maps to −80 dB, 0.5 to about −6.02 dB, and 1 to 0
        // dB.
        value01 = Mathf.Clamp(value01, 0.0001f, 1f);
        return Mathf.Log10(value01) * 20f;
    }

    public void SetMasterVolume(float value01)
    {
        _masterVolume = Mathf.Clamp01(value01);
        // AudioListener.volume scales every sound in the scene, so the master slider affects all
        // categories together.
        AudioListener.volume = _masterVolume;
        TrySetMixerFloat("MasterVolume", _masterVolume);
    }

    public void SetMusicVolume(float value01)
    {
        _musicVolume = Mathf.Clamp01(value01);
        ApplyMusicSourceVolume();
        TrySetMixerFloat("MusicVolume", _musicVolume);
    }

    public void SetAmbienceVolume(float value01)
    {
        _ambienceVolume = Mathf.Clamp01(value01);
        ApplyAmbienceSourceVolume();
        TrySetMixerFloat("AmbienceVolume", _ambienceVolume);
    }

    public void SetSfxVolume(float value01)
    {
        _sfxVolume = Mathf.Clamp01(value01);
        // The null check allows this method to be called before Awake has created the
        // dictionaries.
        if (activeSfxSources != null)
        {
            foreach (KeyValuePair<EnumSfx, AudioSource> kv in activeSfxSources)
            {
                // Only playing, non-chat tracked sources are updated; chat sources follow
                // SetChatVolume instead.
                if (IsChatSfx(kv.Key) || kv.Value == null || !kv.Value.isPlaying)
                    continue;
                if (sfxByKey.TryGetValue(kv.Key, out SfxEntry entry))
                    kv.Value.volume = SfxPlayVolume(entry.volume);
            }
        }

        TrySetMixerFloat("SFXVolume", _sfxVolume);
    }

    public void SetChatVolume(float value01)
    {
        _chatVolume = Mathf.Clamp01(value01);
        if (activeSfxSources != null)
        {
            foreach (KeyValuePair<EnumSfx, AudioSource> kv in activeSfxSources)
            {
                if (!IsChatSfx(kv.Key) || kv.Value == null || !kv.Value.isPlaying)
                    continue;
                if (sfxByKey.TryGetValue(kv.Key, out SfxEntry entry))
                    kv.Value.volume = ChatPlayVolume(entry.volume);
            }
        }

        TrySetMixerFloat("ChatVolume", _chatVolume);
    }

    private void TrySetMixerFloat(string param, float value01)
    {
        if (mixer == null) return;
    }
    
}
