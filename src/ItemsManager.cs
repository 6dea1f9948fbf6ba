/*
 * Settings of the loose items named by EnumItemId (the pokeball, the eucalyptus seed stack, ...):
 * each with its icon, loaded from Resources/Sprites/items/id/<id>. Built once, on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemsManager
{
    /// <summary>What is known of one loose item: its icon.</summary>
    public class ItemSetting
    {
        public Sprite Icon;
    }

    private const string ResourcesFolder = "Sprites/items/id";

    private static ItemsManager _main;

    /// <summary>The shared manager, built on first use.</summary>
    public static ItemsManager Main
    {
        get
        {
            if (_main == null)
                _main = new ItemsManager();
            return _main;
        }
    }

    private readonly Dictionary<EnumItemId, ItemSetting> _settings = new Dictionary<EnumItemId, ItemSetting>();

    private ItemsManager()
    {
        foreach (EnumItemId id in Enum.GetValues(typeof(EnumItemId)))
        {
            if (id == EnumItemId.NONE)
                continue;
            _settings[id] = new ItemSetting
            {
                Icon = Resources.Load<Sprite>(ResourcesFolder + "/" + (int)id),
            };
        }
    }

    /// <summary>
    /// Setting of <paramref name="itemId"/>. NONE, or an id with no setting, gets one without an
    /// icon, so callers reading .Icon get null rather than an exception.
    /// </summary>
    public ItemSetting GetSetting(EnumItemId itemId)
    {
        if (_settings.TryGetValue(itemId, out ItemSetting setting))
            return setting;
        return new ItemSetting { Icon = null };
    }
}
