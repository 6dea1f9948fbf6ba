// Stand-in for the game's server: the shared catalogues sent in STCSendSecurityKey, taken from the
// game's own files (QuestCatalog, RecipeCatalog, CommonSettings) plus the stand-in's two data sets:
// where the NPCs stand (Data/npcs.json) and the achievements (AchievementCatalog).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameServer
{
    public sealed class ServerCatalogues
    {
        [Serializable]
        private class NpcFile
        {
            public RaNPCS[] npcs = new RaNPCS[0];
        }

        private RaQuests[] m_Quests;
        private RaNPCS[] m_Npcs;
        private List<CraftingRecipe> m_Recipes;
        private List<InventoryItemSetting> m_ItemSettings;
        private List<GdbAchievement> m_Achievements;

        public RaQuests[] Quests => m_Quests ??= QuestCatalog.BuildAll();
        public RaNPCS[] Npcs => m_Npcs ??= LoadNpcs();
        public List<CraftingRecipe> Recipes => m_Recipes ??= RecipeCatalog.BuildAll();
        public List<InventoryItemSetting> InventoryItemSettings => m_ItemSettings ??= CommonSettings.GetServerInventoryItemSettings();
        public List<GdbAchievement> Achievements => m_Achievements ??= AchievementCatalog.BuildAll();

        /// <summary>Builds every catalogue now (and the game's static caches behind them).</summary>
        public void Warm()
        {
            _ = InventoryItemSettings;
            _ = Quests;
            _ = Npcs;
            _ = Recipes;
            _ = Achievements;
        }

        public static string ReadData(string fileName)
        {
            Assembly asm = typeof(ServerCatalogues).Assembly;
            using (Stream stream = asm.GetManifestResourceStream("GameServer.Data." + fileName))
            {
                if (stream == null) throw new FileNotFoundException("GameServer data file missing: " + fileName);
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }

        private static RaNPCS[] LoadNpcs()
        {
            NpcFile file = JsonUtility.FromJson<NpcFile>(ReadData("npcs.json"));
            return file?.npcs?.Where(n => n != null && !string.IsNullOrEmpty(n.name)).ToArray() ?? new RaNPCS[0];
        }
    }
}
