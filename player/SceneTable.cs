/*
 * The scene table the Unity player would read from its build: for each scene name, the root
 * objects and their components (no layout, no art). A serialized field of a component is filled
 * with the descendant named after the field, else with a component of its type already in a scene,
 * else with a blank placeholder. The first entry is build index 0, the boot scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class SceneTable
    {
        private static SceneRoot Root(string name, params Type[] components) => new SceneRoot(name, components);
        private static SceneRoot Root(string name, Type[] components, params SceneRoot[] children) => new SceneRoot(name, components, children);
        private static SceneRoot Panel(string name, Type panel) => new SceneRoot(name, new[] { typeof(RectTransform), panel });
        private static SceneRoot OnlyListed(this SceneRoot root) { root.OnlyListed = true; return root; }
        private static SceneRoot At(this SceneRoot root, float x, float y, Action<GameObject> setup = null)
        {
            root.Setup = go => { go.transform.position = new Vector3(x, y, 0); setup?.Invoke(go); };
            return root;
        }
        /// <summary>What the scene (or prefab) file sets on the object's components.</summary>
        private static SceneRoot With(this SceneRoot root, Action<GameObject> setup)
        {
            root.Setup = setup;
            return root;
        }

        /// <summary>Where players and NPCs stand on a map (their position, the middle of their 1-tall body; the map's ground is under their feet).</summary>
        private const float Ground = -3f;
        /// <summary>The top of the map's ground: the characters' feet.</summary>
        private const float GroundTop = Ground - 0.5f;

        public static void Register()
        {
            // The world-action button asks any object whether it is a plot or a resource; a character never is.
            UnityPlayer.NeverTogether(typeof(CharacterContainer), typeof(PlayerPlant), typeof(InteractiveNaturalResource));

            UnityPlayer.RegisterScene("Boot",
                Root("Engine", typeof(Engine), typeof(AndroidCustomNotificationsManager), typeof(AudioSource)),
                Root("Main Camera", typeof(Camera), typeof(PixelPerfectCamera), typeof(Camera2DFollowCustom)),
                Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)),
                Root("CanvasLoading", typeof(Canvas), typeof(CanvasLoading)),
                Root("Managers", new[] { typeof(RessourcesManager), typeof(FeaturesManager), typeof(ClothesManager),
                    typeof(GameManager), typeof(PlantsManager), typeof(AudioManager), typeof(PlayInAppReview), typeof(CursorManager) },
                    // The character: its ground check, at its feet, touches what lies on the game's ground
                    // layers (the map's ground, Water, Jail, PaintBucket zones); it is steered in the air too;
                    // its Zzz icon shows only while it sleeps; its body is what wild pets' balls hit.
                    Root("CharacterContainerPrefab", typeof(CharacterContainer), typeof(PlatformerCharacter2DCustom), typeof(CapsuleCollider2D)).With(go =>
                    {
                        var character = go.GetComponent<PlatformerCharacter2DCustom>();
                        typeof(PlatformerCharacter2DCustom).GetField("m_WhatIsGround", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(character, (LayerMask)GroundLayers);
                        typeof(PlatformerCharacter2DCustom).GetField("m_AirControl", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(character, true);
                        go.GetComponent<CharacterContainer>().goZzzIcon.SetActive(false);
                        go.transform.Find("GroundCheck").localPosition = new Vector3(0, GroundTop - Ground, 0);
                        go.layer = 9; // the characters' own layer (PlatformerCharacter2DCustom's lower layer), not a ground layer
                    }),
                    Root("StickyDecorationPrefab", typeof(StickyDecorationPrefab), typeof(BoxCollider2D)),
                    // A thrown ball: a trigger moved by its body.
                    Root("MagicBallPrefab", typeof(MagicBall), typeof(CircleCollider2D), typeof(Rigidbody2D)).OnlyListed().With(go =>
                        { go.GetComponent<CircleCollider2D>().isTrigger = true; go.GetComponent<CircleCollider2D>().radius = 0.15f; }),
                    // A pet: its body, which balls hit and the pointer clicks, moved by its code (Kinematic, nothing
                    // lands on it); no owner until one is given.
                    Root("PetContainerPrefab", typeof(PetContainer), typeof(BoxCollider2D), typeof(Rigidbody2D)).OnlyListed().With(go =>
                        { var pet = go.GetComponent<PetContainer>(); UnityEngine.Object.DestroyImmediate(pet.owner.gameObject); pet.owner = null; go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic; }),
                    Root("GiftInteractiveMapItemPrefab", typeof(PrefabInteractiveGiftMap)))
                    .With(go =>
                    {
                        go.GetComponent<PlantsManager>().plants = CommonPlantsSeedsSettings.SeedsList.Select(seed => new PlantSpritesSetting
                        {
                            ResourcesSpriteId = seed,
                            Steps = Enumerable.Range(1, PlantGrowthSteps).Select(step => new PlantStepSetting { Sprite = Resources.Load<Sprite>("Plants/" + seed + "_" + step) }).ToList(),
                        }).ToList();
                        go.GetComponent<FeaturesManager>().MultipleMapEnabled = true;
                        // The emoji sheet: PanelSmileys' favourites reach index 128.
                        go.GetComponent<RessourcesManager>().spritesEmojis = Enumerable.Range(0, 129)
                            .Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))).ToList();
                        go.GetComponent<FeaturesManager>().ThrowBallEnabled = true;
                    }));

            // The interface: the canvas and the panels and HUD parts the code reaches through
            // Instance/Main, each named after the CanvasInterface field that refers to it.
            UnityPlayer.RegisterScene("#InterfaceComputer",
                Root("CanvasInterface", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(CanvasInterface) },
                    Panel("goPanelLogin", typeof(PanelLogin)),
                    Panel("goPanelButtonsGuest", typeof(PanelButtonsGuest)),
                    Panel("goPanelWardrobe", typeof(PanelWardrobe)),
                    Panel("goPanelTop", typeof(PanelTop)),
                    Panel("PanelRegister", typeof(PanelRegister)),
                    Root("PanelIntro", new[] { typeof(RectTransform), typeof(PanelIntro) }, Root("goInputUsername", typeof(RectTransform), typeof(InputField))),
                    // The menu's opener sits outside the panel (a hidden panel's buttons take no clicks).
                    Root("goButtonMenu", typeof(RectTransform), typeof(Button)),
                    Panel("PanelMenu", typeof(PanelMenu)).With(go => go.GetComponent<PanelMenu>().goExternalButtonOpener = go.transform.parent.Find("goButtonMenu").gameObject),
                    Panel("PanelSettings", typeof(PanelSettings)),
                    Panel("PanelAlert", typeof(PanelAlert)),
                    Panel("PanelGameSentenceAlert", typeof(PanelGameSentenceAlert)),
                    Panel("PanelProfilPlayerCharacter", typeof(PanelProfilPlayerCharacter)),
                    Panel("PanelSpecialMapInfo", typeof(PanelSpecialMapInfo)),
                    Panel("PanelInventory", typeof(PanelInventory)),
                    Panel("InventoryItemPreviewPanel", typeof(InventoryItemPreviewPanel)),
                    Panel("QuantityItemSelectionPanel", typeof(QuantityItemSelectionPanel)),
                    Panel("PanelSelectSeeds", typeof(PanelSelectSeeds)),
                    Panel("PanelSeedSelection", typeof(PanelSeedSelection)),
                    Panel("PanelQuests", typeof(PanelQuests)),
                    Panel("PanelQuestTracker", typeof(PanelQuestTracker)),
                    // The NPC dialogue's text takes clicks on its links.
                    Root("PanelRPCMessage", new[] { typeof(RectTransform), typeof(PanelRPCMessage) },
                        Root("goTextRPC", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UITextMeshLink))),
                    Panel("PanelMerchant", typeof(PanelMerchant)),
                    Panel("PanelMarketplace", typeof(PanelMarketplace)),
                    Panel("PanelCraftingTable", typeof(PanelCraftingTable)),
                    Panel("PanelRessourcesCraft", typeof(PanelRessourcesCraft)),
                    // My money offer is an input field inside its text box (Refresh looks for it in the children).
                    Root("PanelExchangePlayers", new[] { typeof(RectTransform), typeof(PanelExchangePlayers) },
                        Root("goPlayerMeMoneyText", new[] { typeof(RectTransform) }, Root("InputField", typeof(RectTransform), typeof(InputField)))),
                    Panel("PanelPetManager", typeof(PanelPetManager)),
                    Panel("PanelPetStorage", typeof(PanelPetStorage)),
                    Panel("PanelPlayersList", typeof(PanelPlayersList)),
                    Panel("PanelWorldMap", typeof(PanelWorldMap)),
                    Panel("PanelSmileys", typeof(PanelSmileys)),
                    Panel("PanelHelpBook", typeof(PanelHelpBook)),
                    Panel("PanelAchievements", typeof(PanelAchievements)),
                    Panel("PanelSkills", typeof(PanelSkills)),
                    Panel("PanelSpellBook", typeof(PanelSpellBook)),
                    Panel("PanelProfessions", typeof(PanelProfessions)),
                    Panel("PanelGuild", typeof(PanelGuild)),
                    Panel("PanelTooltip", typeof(PanelTooltip)),
                    Panel("PanelUIGame", typeof(PanelUIGame)),
                    Root("___MaxZIndexPanels", typeof(RectTransform))));

            UnityPlayer.RegisterScene("#AtmosphereMapLayer", Root("AtmosphereBox", typeof(AtmosphereBox)));
            UnityPlayer.RegisterScene("#Reload", Root("ReloadScene", typeof(ReloadScene)));
            UnityPlayer.RegisterScene("#OldVersion");
            UnityPlayer.RegisterScene("#KickScene",
                Root("CanvasKick", new[] { typeof(Canvas), typeof(KickScene) }, Panel("PanelKickMessage", typeof(PanelKickMessage))),
                Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)));

            foreach (var map in CommonSettings.ENABLED_MAP_TILES_NAMES_LIST.Concat(CommonSettings.ENABLED_NAMED_MAP_NAMES_LIST))
                UnityPlayer.RegisterScene(map, MapRoots(map).ToArray());
        }

        /// <summary>A map: its MapManager, and the objects the game's own catalogues place on its tile.</summary>
        private static IEnumerable<SceneRoot> MapRoots(string map)
        {
            yield return Root("MapManager", typeof(MapManager));
            // The ground the characters land on and walk along, as wide as the map.
            yield return Root("Ground", typeof(BoxCollider2D)).At(0, GroundTop - 0.5f, go => go.GetComponent<BoxCollider2D>().size = new Vector2(CommonSettings.MAP_X_SIZE_FLOAT, 1f));
            // A gift appears 2 above its spawn point; it has no body to drop it, so it is put where it would stand.
            yield return Root("ItemSpawnPoint", typeof(Transform)).At(0, Ground - 2, go => go.tag = "ItemSpawnPoint");
            if (!GameFormula.TryParseRoomTile(map, out int x, out int y)) yield break;
            float offset = -4f;
            foreach (CraftingTableType table in Enum.GetValues(typeof(CraftingTableType)))
            {
                var entry = MapSpecialObjectCatalog.Get(MapSpecialObjectCatalog.KeyFor(table));
                if (entry == null || !entry.locations.Any(l => l.tileX == x && l.tileY == y)) continue;
                var t = table;
                yield return Root(table.ToString(), typeof(InteractiveCraftTable)).At(offset += 1.5f, Ground, go => go.GetComponent<InteractiveCraftTable>().craftingTableType = t);
            }
            foreach (var (key, type) in new[] { (MapSpecialObjectCatalog.KeyMarketplace, typeof(InteractiveMarketplace)), (MapSpecialObjectCatalog.KeyPetStorage, typeof(InteractivePetStorage)), (MapSpecialObjectCatalog.KeyPublicChest, typeof(InteractivePublicChest)) })
            {
                var entry = MapSpecialObjectCatalog.Get(key);
                if (entry != null && entry.locations.Any(l => l.tileX == x && l.tileY == y))
                    yield return Root(key, type).At(offset += 1.5f, Ground);
            }

            // Plant plots on the tiles MapPlantingCatalog lists, right of the spawn point.
            if (MapPlantingCatalog.TryGetNearestPlantingTile(x, y, null, out _, out _, out int plantingDistance) && plantingDistance == 0)
                for (int i = 0; i < PlotsPerPlantingMap; i++)
                {
                    string idsid = map + "_Plot" + (i + 1);
                    yield return Root(idsid, typeof(InteractiveDecorSID), typeof(PlayerPlant)).At(2f + i, GroundY, go => go.GetComponent<InteractiveDecorSID>().IDSID = idsid);
                }

            // Ore nodes on the ore tiles the quest GPS sends players to (QuestGpsTargetResolver.OreMapTiles),
            // the catalogue's natural resources dealt out over them in turn, left of the spawn point.
            int oreTile = Array.IndexOf(OreMapTiles, (x, y));
            if (oreTile >= 0)
            {
                var ores = CommonSettings.GetServerInventoryItemSettings().Where(s => s.naturalResourceRewardSetting != null).ToList();
                for (int i = oreTile, n = 0; i < ores.Count; i += OreMapTiles.Length, n++)
                {
                    var ore = (EnumRessourcesSpriteId)ores[i].SpriteId;
                    yield return Root("Ore_" + ore, typeof(InteractiveNaturalResource)).At(-2f - n, GroundY, go => go.GetComponent<InteractiveNaturalResource>().resourceGainSpriteId = ore);
                }
            }

            // Where decorations stick: beside the decoration table (MapSpecialObjectCatalog).
            if (MapSpecialObjectCatalog.Get(MapSpecialObjectCatalog.KeyStickyDecorationTable).locations.Any(l => l.tileX == x && l.tileY == y))
                yield return Root("StickyDecorationZone", new[] { typeof(StickyDecorationCollider), typeof(BoxCollider2D) }, Root("Display", typeof(MeshRenderer)))
                    .At(6f, 0f, go => go.GetComponent<BoxCollider2D>().size = new Vector2(4f, 3f));

            // The spawn tile is the starter island (Sandjima, QuestGpsTargetResolver): the sea on its
            // left, and paint buckets of the catalogue's paint colours by the spawn point.
            if (x == 0 && y == 0)
            {
                yield return Zone("Water", "Water", -8f, new Vector2(3f, 2f));
                float bucketX = -1f;
                foreach (var bucket in CommonSettings.GetServerInventoryItemSettings().Where(s => s.itemType == InventoryItemTypeEnum.Buckets && s.usableFor == EnumInventoryItemUsableFor.SetPlayerEffectColor))
                {
                    ColorUtility.TryParseHtmlString(bucket.usableParam, out Color color);
                    yield return Zone(bucket.Name.Replace(" ", ""), "PaintBucket", bucketX -= 1f, new Vector2(0.4f, 0.4f), typeof(BucketPrefab), go => go.GetComponent<BucketPrefab>().color = color);
                }
            }

            // The jail is in the town of the release point (CanvasInterface.FreeSomeone sends a freed player to Map_-2_0).
            if (x == -2 && y == 0)
                yield return Zone("Jail", "Jail", -7f, new Vector2(3f, 2f));
        }

        /// <summary>A trigger zone standing on the ground that the character's ground check finds by its tag.</summary>
        private static SceneRoot Zone(string name, string tag, float x, Vector2 size, Type component = null, Action<GameObject> setup = null)
            => Root(name, component == null ? new[] { typeof(BoxCollider2D) } : new[] { component, typeof(BoxCollider2D) }).At(x, GroundTop + size.y / 2, go =>
            {
                go.tag = tag;
                var box = go.GetComponent<BoxCollider2D>();
                box.size = size;
                box.isTrigger = true;
                setup?.Invoke(go);
            });

        /// <summary>The height the characters stand at on a map (AccountHandlers.StartY on the spawn tile).</summary>
        private const float GroundY = -3f;
        private const int PlotsPerPlantingMap = 3;
        private const int PlantGrowthSteps = 4;
        /// <summary>The game's ground layers (PetContainer.PetGroundMask): Default, 8 and 17.</summary>
        private const int GroundLayers = 131329;
        private static readonly (int, int)[] OreMapTiles = { (-1, 0), (-1, 1), (1, 0) };
    }
}
