using System;
using System.Collections.Generic;

/// <summary>
/// Template de spawn d'un fusion sauvage sur une case de la map.
/// </summary>
public class WildPetSpawnSetting
{
    private EnumPetRace _race;
    private int _tileX;
    private int _tileY;
    private string _skinSettings;
    /// <summary>
    /// Tile defaults to 0,0 on "Map" when neither Create nor SetMap sets a tile.
    /// </summary>
    private string _worldName = "Map";
    private float _ratePercentage = 100f;
    private int _minLevel = 1;
    private int _maxLevel = 5;
    private readonly List<RewardSetting> _additionalRewards = new List<RewardSetting>();

    private WildPetSpawnSetting()
    {
    }

    /// <summary>Crée un spawn pour une race, placé sur la case courante si elle est définie.</summary>
    public static WildPetSpawnSetting Create(EnumPetRace race)
    {
        // Create reads the catalogue's current tile, so a spawn set up after SetCurrentMap lands
        // on that tile unless SetMap is called later in the chain.
        var setting = new WildPetSpawnSetting().SetRace(race);
        if (WildPetSpawnCatalog.TryGetCurrentMap(out var world, out var tileX, out var tileY))
            setting.SetMap(world, tileX, tileY);
        return setting;
    }

    public WildPetSpawnSetting SetRace(EnumPetRace race)
    {
        _race = race;
        return this;
    }

    /// <summary>Case sur la grille (monde « Map »).</summary>
    public WildPetSpawnSetting SetMap(int tileX, int tileY)
    {
        _worldName = "Map";
        _tileX = tileX;
        _tileY = tileY;
        return this;
    }

    /// <summary>Case avec world_name explicite (ex. "WorldLaburgium").</summary>
    public WildPetSpawnSetting SetMap(string worldName, int tileX, int tileY)
    {
        _worldName = string.IsNullOrEmpty(worldName) ? "Map" : worldName;
        _tileX = tileX;
        _tileY = tileY;
        return this;
    }

    /// <summary>
    /// Couleurs du skin. Une couleur ou plusieurs séparées par virgules.
    /// </summary>
    public WildPetSpawnSetting SetColors(params string[] hexColors)
    {
        if (hexColors == null || hexColors.Length == 0)
        {
            _skinSettings = null;
            return this;
        }

        if (hexColors.Length == 1)
        {
            _skinSettings = hexColors[0];
            return this;
        }

        // Several colours are joined with commas and no spaces; FindByColors looks them up using
        // this exact string.
        _skinSettings = string.Join(",", hexColors);
        return this;
    }

    /// <summary>Poids de spawn (%, redistribué entre les lignes de la même case).</summary>
    public WildPetSpawnSetting SetRate(float ratePercentage)
    {
        // The value is not checked here. When a tile's spawns are picked, it is rounded and
        // anything below 1 is treated as a weight of 1.
        _ratePercentage = ratePercentage;
        return this;
    }

    public WildPetSpawnSetting SetLevels(int minLevel, int maxLevel)
    {
        // Arguments given in reverse order are swapped, so SetLevels(8, 3) stores 3 to 8.
        _minLevel = Math.Min(minLevel, maxLevel);
        _maxLevel = Math.Max(minLevel, maxLevel);
        return this;
    }

    public WildPetSpawnSetting SetAdditionalRewards(params RewardSetting[] rewards)
    {
        // Replaces, rather than appends to, rewards added earlier by AddReward; null items are
        // skipped.
        _additionalRewards.Clear();
        if (rewards != null)
        {
            for (var i = 0; i < rewards.Length; i++)
            {
                if (rewards[i] != null)
                    _additionalRewards.Add(rewards[i]);
            }
        }

        return this;
    }

    public WildPetSpawnSetting AddReward(EnumRessourcesSpriteId spriteId, int maxQuantity = 1, double overrideRatioRarity = 0d)
    {
        _additionalRewards.Add(WildPetLootCatalog.Item(spriteId, maxQuantity, overrideRatioRarity));
        return this;
    }

    /// <summary>Conversion vers le modèle serveur (appelé par WildPetSpawnCatalog.Build).</summary>
    internal RaMonsterSpawnSettings ToRa()
    {
        // Each call creates a new uuid, so converting the same setting twice gives two entries
        // with different uuids but equal content keys.
        return new RaMonsterSpawnSettings
        {
            uuid = Guid.NewGuid().ToString(),
            race = _race.ToString(),
            rate_percentage = _ratePercentage,
            skin_settings = _skinSettings,
            min_level = _minLevel,
            max_level = _maxLevel,
            world_name = _worldName,
            tile_x = _tileX,
            tile_y = _tileY,
            rewards_items = WildPetLootCatalog.SerializeRewards(_additionalRewards)
        };
    }
}
