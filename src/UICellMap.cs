/*
 * Displays one cell of the world map grid and lets the player teleport to it. Setup stores the
 * world name and tile coordinates, fills the coordinate label with an optional official room name,
 * the player count and the tile image, then refreshes the teleport button. Clicking the button
 * checks the account inventory for a Teleport Potion and consumes one locally. It then sends a
 * teleport command for the room scene derived from the stored coordinates and closes the world
 * map.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UICellMap : MonoBehaviour
{
    private int coordMapTileX;
    private int coordMapTileY;
    private string worldName;

    public GameObject goTextCoordinates;

    public GameObject goTextPlayersCounter;    // eg. : 25
    public GameObject goFullContainer;

    public GameObject goImageMyPosition;
    public GameObject goPlayerCounterContainer;
    public GameObject goImageMapTile;
    public GameObject goTeleportButton;
    private const float TeleportButtonLockedAlpha = 0.4f;

    /// <summary>
    /// Keyed by "x_y" tile coordinates; the names are translated once, when the cell is
    /// constructed.
    /// </summary>
    public Dictionary<string, string> roomOfficialNames = new Dictionary<string, string>{
        {"0_3", Translate.Get("Heaven")},
        {"0_0", Translate.Get("Home")},
        {"-1_0", Translate.Get("Bridge")},
        {"2_0", Translate.Get("Clearing")},
        {"-2_0", Translate.Get("Castle")},
        {"-2_1", Translate.Get("Castle Tower")},
    };

    private void Start()
    {
        if (goTeleportButton == null)
            return;

        Button btn = goTeleportButton.GetComponentInChildren<Button>();
        if (btn != null)
            btn.onClick.AddListener(OnTeleportButtonClick);

        // The tooltip is built by callback each time it is needed, so its text follows the
        // inventory at hover time.
        TooltipSourceHandler.BindDynamic(goTeleportButton, BuildTeleportTooltip);
    }

    public int TileX => coordMapTileX;
    public int TileY => coordMapTileY;

    public bool IsTile(int tileX, int tileY)
    {
        return coordMapTileX == tileX && coordMapTileY == tileY;
    }

    public void Setup(string worldName, int coordMapTileX, int coordMapTileY, bool isVisible, int totalPlayersCounter, bool isMyPosition = false, Sprite mapTileImage = null)
    {
        goFullContainer.SetActive(isVisible);
        goImageMyPosition.SetActive(isMyPosition);

        this.worldName = worldName;
        this.coordMapTileX = coordMapTileX;
        this.coordMapTileY = coordMapTileY;


        // Coordinates render as "[x, y]". For example, tile (-2, 1) matches key "-2_1" and appends
        // "Castle Tower" on a second line.
        goTextCoordinates.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("[{0}, {1}]", coordMapTileX, coordMapTileY);
        string positionName;
        roomOfficialNames.TryGetValue(string.Format("{0}_{1}", coordMapTileX, coordMapTileY), out positionName);
        if (positionName != null) goTextCoordinates.GetComponentInChildren<TextMeshProUGUI>().text += "\n" + positionName;


        goTextPlayersCounter.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0}", totalPlayersCounter);
        // The count text is still written, but the badge is hidden for zero or negative counts.
        if (totalPlayersCounter <= 0)
        {
            goPlayerCounterContainer.SetActive(false);
        }
        else
        {
            goPlayerCounterContainer.SetActive(true);
        }

        if (mapTileImage != null)
        {
            // there is something to map
            goImageMapTile.GetComponentInChildren<Image>().sprite = mapTileImage;
            goImageMapTile.SetActive(true);
        }
        else
        {
            // no image
            goImageMapTile.SetActive(false);
        }

        RefreshTeleportButton(isVisible);
    }

    private void RefreshTeleportButton(bool isVisible)
    {
        if (goTeleportButton == null)
            return;

        // Hidden cells hide the button and skip the icon and potion checks.
        goTeleportButton.SetActive(isVisible);
        if (!isVisible)
            return;

        RefreshTeleportButtonIcon();

        bool hasPotion = HasTeleportItem();

        CanvasGroup group = goTeleportButton.GetComponent<CanvasGroup>();
        if (group == null)
            group = goTeleportButton.AddComponent<CanvasGroup>();

        // Without a potion the button is only dimmed, not disabled, so a click still reaches
        // OnTeleportButtonClick and shows the error message.
        group.alpha = hasPotion ? 1f : TeleportButtonLockedAlpha;
        group.interactable = true;
        group.blocksRaycasts = true;
    }

    private void RefreshTeleportButtonIcon()
    {
        // Looks for a direct child named goSpriteActionIcon. If that child, its Image or the
        // potion sprite is missing, the icon is left unchanged.
        Transform iconTransform = goTeleportButton.transform.Find("goSpriteActionIcon");
        if (iconTransform == null)
            return;

        Image iconImage = iconTransform.GetComponent<Image>();
        if (iconImage == null)
            return;

        Sprite potionSprite = InventoryItemsManager.GetSpriteById((int)EnumRessourcesSpriteId.TELEPORT_POTION);
        if (potionSprite != null)
        {
            iconImage.sprite = potionSprite;
        }
    }

    private string BuildTeleportTooltip()
    {
        if (HasTeleportItem())
        {
            return TooltipStyle.JoinLines(
                TooltipStyle.TitleLine("Teleport"),
                TooltipStyle.Hint("Uses 1 Teleport Potion"));
        }

        return TooltipStyle.JoinLines(
            TooltipStyle.TitleLine("Teleport"),
            TooltipStyle.Hint("Needs a Teleport Potion"));
    }

    private bool HasTeleportItem()
    {
        Account account = Engine.GetAccount();
        if (account == null || account.ItemsInventory == null)
            return false;

        // Find returns the first inventory entry with the potion sprite id, so only that entry's
        // quantity is checked.
        GdbCharacterInventoryItem teleportItem = account.ItemsInventory.Find(
            item => item.sprite_id == (int)EnumRessourcesSpriteId.TELEPORT_POTION);
        return teleportItem != null && teleportItem.quantity >= 1;
    }

    private void OnTeleportButtonClick()
    {
        // Stops here when GuestGate.Block returns true for this action.
        if (GuestGate.Block("teleport"))
            return;

        Account account = Engine.GetAccount();

        if (account == null || account.ItemsInventory == null)
            return;

        if (!HasTeleportItem())
        {
            CanvasInterface.Instance?.AddCanalMessage("Needs a Teleport Potion", EnumCanalMessageType.ERROR);
            return;
        }

        // One potion is removed from the local inventory before the command is sent.
        account.RemoveInventoryItemFrontendOnly(EnumRessourcesSpriteId.TELEPORT_POTION, 1);

        string mapName = CommonUtility.ConvertToRoomSceneName(worldName, coordMapTileX, coordMapTileY);
        // The spawn point is always X = 0, Y = 0 within the chosen room scene.
        Engine.Main.SendClass(new CTSTeleportMapCommand { Username = Engine.GetAccount().playername, Map = mapName, X = 0, Y = 0 });
        GameAnalytics.Record("teleport", "map", mapName);
        PanelWorldMap.Instance.Hide();
    }
}
