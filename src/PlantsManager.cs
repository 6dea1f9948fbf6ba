/*
 * Holds the per-crop sprite settings, remembers for the session the last room where the local
 * player planted, and applies server-sent plot state to the plants in the scene.
 * SetInteractiveDecorsInRoom first registers every plot id with the server, then sets up each
 * PlayerPlant found through its decor id, and then resyncs push notifications. Main is whichever
 * instance ran Awake last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlantsManager : MonoBehaviour
{
    public static PlantsManager Main;
    public List<PlantSpritesSetting> plants;
    /// <summary>
    /// Static, so it outlives any single PlantsManager; it is null until a non-empty room is
    /// remembered and after ClearSessionLastLocalPlant.
    /// </summary>
    private static string _sessionLastLocalPlantRoom;

    void Awake()
    {
        Main = this;
    }

    /// <summary>
    /// Null or empty names are ignored and keep the previous room; every accepted name invalidates
    /// the quest GPS cache, even if it is the same room.
    /// </summary>
    public static void RememberLocalPlantThisSession(string roomName)
    {
        if (string.IsNullOrEmpty(roomName))
            return;
        _sessionLastLocalPlantRoom = roomName;
        QuestGpsTargetResolver.InvalidateCache();
    }

    public static bool TryGetSessionLastLocalPlantRoom(out string roomName)
    {
        roomName = _sessionLastLocalPlantRoom;
        return !string.IsNullOrEmpty(roomName);
    }

    public static void ClearSessionLastLocalPlant()
    {
        _sessionLastLocalPlantRoom = null;
    }

    void Start() { }

    void Update() { }

    /// <summary>
    /// Returns the first setting with that id, or null when none matches.
    /// </summary>
    public PlantSpritesSetting GetPlantSpritesSetting(EnumRessourcesSpriteId itemId)
    {
        return plants.Find(v => v.ResourcesSpriteId == itemId);
    }

    internal static void SetInteractiveDecorsInRoom(STCDecors_PlantSeedOnInteractiveDecor[] interactiveDecors)
    {
        // Registration runs even when the array is null; the found list is passed in so the method
        // does not search the scene a second time.
        RegisterPlantPlotsWithServer(FindObjectsByType<PlayerPlant>().ToList());
        if (interactiveDecors == null)
        {
            return;
        }
        foreach (STCDecors_PlantSeedOnInteractiveDecor decor in interactiveDecors)
        {
            GameObject iDSIDgameobject = InteractiveDecorSID.Find(decor.IDSID)?.gameObject;

            if (iDSIDgameobject == null)
                continue;
            PlayerPlant playerPlant = iDSIDgameobject.GetComponent<PlayerPlant>();
            if (playerPlant == null)
            {
                continue;
            }

            playerPlant.Setup(
                decor.RessourceSpriteId, decor.PlantedAt, decor.Username,
                decor.FertilizerAppliedSpriteId, decor.FertilizedAt,
                decor.PadlockSpriteId, decor.PadlockLockedAt);
        }
        // Only reached when the array was not null, so a null array skips the resync.
        PlayerPushNotifications.ResyncFromWorldPlants();
    }

    internal static void RegisterPlantPlotsWithServer(System.Collections.Generic.List<PlayerPlant> playerPlants = null)
    {
        if (Engine.Main == null)
            return;

        if (playerPlants == null)
            playerPlants = FindObjectsByType<PlayerPlant>().ToList();

        // Null plants, missing components and empty ids are dropped and repeats removed: ids A, A
        // and "" become ["A"].
        string[] ids = playerPlants
            .Select(p => p != null ? p.GetComponent<InteractiveDecorSID>()?.IDSID : null)
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct()
            .ToArray();

        // An empty list sends no message at all.
        if (ids.Length == 0)
            return;

        Engine.Main.SendClass(new CTSDecors_RegisterPlantPlots { IDSIDs = ids });
    }
}

[System.Serializable]
public class PlantSpritesSetting
{
    public EnumRessourcesSpriteId ResourcesSpriteId;
    public List<PlantStepSetting> Steps;

    /// <summary>
    /// Null for a missing or empty step list; otherwise the step at the end of the list.
    /// </summary>
    internal PlantStepSetting GetLastStep()
    {
        if (Steps == null || Steps.Count == 0)
            return null;
        return Steps[Steps.Count - 1];
    }
}

[System.Serializable]
public class PlantStepSetting
{
    public Sprite Sprite;
}
