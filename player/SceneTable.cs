/*
 * The scene table the Unity player would read from its build: for each scene name, the root
 * objects and their components (no layout, no art). A serialized field of a component is filled
 * with the descendant named after the field, else with a component of its type already in a scene,
 * else with a blank placeholder. The first entry is build index 0, the boot scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

        private static SceneRoot With(this SceneRoot root, Action<GameObject> setup)
        {
            root.Setup = setup;
            return root;
        }

        public static void Register()
        {
            UnityPlayer.RegisterScene("Boot",
                Root("Engine", typeof(Engine), typeof(AndroidCustomNotificationsManager), typeof(AudioSource)),
                Root("Main Camera", typeof(Camera), typeof(PixelPerfectCamera), typeof(Camera2DFollowCustom)),
                Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)),
                Root("CanvasLoading", typeof(Canvas), typeof(CanvasLoading)),
                Root("Managers", new[] { typeof(RessourcesManager), typeof(FeaturesManager), typeof(ClothesManager),
                    typeof(GameManager), typeof(PlantsManager), typeof(AudioManager), typeof(PlayInAppReview), typeof(CursorManager) },
                    // The character's body, which wild pets' balls hit.
                    Root("CharacterContainerPrefab", typeof(CharacterContainer), typeof(CapsuleCollider2D)),
                    // A thrown ball: a trigger moved by its body.
                    Root("MagicBallPrefab", typeof(MagicBall), typeof(CircleCollider2D), typeof(Rigidbody2D)).OnlyListed().With(go =>
                        { go.GetComponent<CircleCollider2D>().isTrigger = true; go.GetComponent<CircleCollider2D>().radius = 0.15f; }),
                    // A pet: its body, which balls hit and the pointer clicks; no owner until one is given.
                    Root("PetContainerPrefab", typeof(PetContainer), typeof(BoxCollider2D)).OnlyListed().With(go =>
                        { var pet = go.GetComponent<PetContainer>(); UnityEngine.Object.DestroyImmediate(pet.owner.gameObject); pet.owner = null; })
                ).With(go => go.GetComponent<FeaturesManager>().ThrowBallEnabled = true));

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
                    Panel("PanelRPCMessage", typeof(PanelRPCMessage)),
                    Panel("PanelMerchant", typeof(PanelMerchant)),
                    Panel("PanelCraftingTable", typeof(PanelCraftingTable)),
                    Panel("PanelRessourcesCraft", typeof(PanelRessourcesCraft)),
                    Panel("PanelExchangePlayers", typeof(PanelExchangePlayers)),
                    Panel("PanelPetManager", typeof(PanelPetManager)),
                    Panel("PanelPetStorage", typeof(PanelPetStorage)),
                    Panel("PanelPlayersList", typeof(PanelPlayersList)),
                    Panel("PanelWorldMap", typeof(PanelWorldMap)),
                    Panel("PanelSmileys", typeof(PanelSmileys)),
                    Panel("PanelHelpBook", typeof(PanelHelpBook)),
                    Panel("PanelAchievements", typeof(PanelAchievements)),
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
            yield return Root("ItemSpawnPoint", typeof(Transform)).At(0, 2, go => go.tag = "ItemSpawnPoint");
            if (!GameFormula.TryParseRoomTile(map, out int x, out int y)) yield break;
            float offset = -4f;
            foreach (CraftingTableType table in Enum.GetValues(typeof(CraftingTableType)))
            {
                var entry = MapSpecialObjectCatalog.Get(MapSpecialObjectCatalog.KeyFor(table));
                if (entry == null || !entry.locations.Any(l => l.tileX == x && l.tileY == y)) continue;
                var t = table;
                yield return Root(table.ToString(), typeof(InteractiveCraftTable)).At(offset += 1.5f, 0, go => go.GetComponent<InteractiveCraftTable>().craftingTableType = t);
            }
            foreach (var (key, type) in new[] { (MapSpecialObjectCatalog.KeyMarketplace, typeof(InteractiveMarketplace)), (MapSpecialObjectCatalog.KeyPetStorage, typeof(InteractivePetStorage)), (MapSpecialObjectCatalog.KeyPublicChest, typeof(InteractivePublicChest)) })
            {
                var entry = MapSpecialObjectCatalog.Get(key);
                if (entry != null && entry.locations.Any(l => l.tileX == x && l.tileY == y))
                    yield return Root(key, type).At(offset += 1.5f, 0);
            }
        }
    }
}
