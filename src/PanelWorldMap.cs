/*
 * Draws the world map as a grid with one cell per tile coordinate between the MIN and MAX map cell
 * settings, rows running from the highest Y down and columns from the lowest X up. Refresh
 * rebuilds the grid on show, and from Update whenever the account's room name changes while the
 * panel is visible. Each cell gets its existence from the enabled tile names, its player count
 * from the engine's counters, an optional sprite from mapTileItems and a flag for the player's own
 * tile. After a rebuild, a coroutine waits for layout and scrolls the player's cell to the middle
 * of the viewport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-editable sprite for one tile coordinate; if several entries share a coordinate,
/// Refresh uses the first one.
/// </summary>
[Serializable]
public class MapTileItem
{
    public int tileX;
    public int tileY;
    public Sprite image;
}

public class PanelWorldMap : PanelBase
{
    /// <summary>
    /// Assigned in Start, so the most recently started panel is the one held.
    /// </summary>
    public static PanelWorldMap Instance; // Singleton

    public GameObject goGridLayout;
    [Header("Map Tile Items")]
    public MapTileItem[] mapTileItems = new MapTileItem[0];

    /// <summary>
    /// Room name seen at the last Refresh; Update rebuilds only when the account's room differs
    /// from it.
    /// </summary>
    string lastCenteredRoomName;
    /// <summary>
    /// Handle of the running centering coroutine, kept so a newer Refresh can stop it.
    /// </summary>
    Coroutine centerCoroutine;

    private void Start()
    {
        Instance = this;

        // Starts hidden by default.
        Hide();
    }

    void Update()
    {
        // Hidden panels skip the room polling entirely.
        if (IsHidden())
        {
            return;
        }

        string roomName = Engine.GetAccount()?.roomName;
        // An empty or missing room name never triggers a rebuild; Refresh stores the new name, so
        // each room change rebuilds once.
        if (!string.IsNullOrEmpty(roomName) && roomName != lastCenteredRoomName)
        {
            Refresh();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    public void Refresh()
    {
        if (goGridLayout)
        {
            UtilsUnity.DeleteAllChildren(goGridLayout);

            GridLayoutGroup gridLayout = goGridLayout.GetComponentInChildren<GridLayoutGroup>();
            // This equals the loop's column count when MIN_MAP_CELL_X ≤ 0 ≤ MAX_MAP_CELL_X; for
            // example, -3 and 3 give 3 + 3 + 1 = 7 columns.
            int maxX = System.Math.Abs(CommonSettings.MIN_MAP_CELL_X) + System.Math.Abs(CommonSettings.MAX_MAP_CELL_X) + 1;

            gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            gridLayout.constraintCount = maxX; // number of STRETCH + 1 so we only have one line for each constraint.

            // Resolved once before the loops so every cell compares against the same tile.
            bool hasMyTile = TryGetMyMapTile(out int myTileX, out int myTileY, out string currentRoomName);

            // Y descends, so the highest row is placed first and shows at the top of the
            // fixed-column grid.
            for (int TileY = CommonSettings.MAX_MAP_CELL_Y; TileY >= CommonSettings.MIN_MAP_CELL_Y; TileY--)
            {
                for (int TileX = CommonSettings.MIN_MAP_CELL_X; TileX <= CommonSettings.MAX_MAP_CELL_X; TileX++)
                {


                    GameObject newItem = Instantiate(RessourcesManager.Main.UICellWorldMap);
                    string worldName = "Map";
                    bool exists = IsSceneExists(worldName, TileX, TileY);
                    var counter = GetPlayersCounterFromMap(worldName, TileX, TileY);
                    bool isCurrentCell = hasMyTile && TileX == myTileX && TileY == myTileY;
                    // Linear search per cell; a coordinate with no entry gets a null sprite.
                    MapTileItem tileItem = mapTileItems.FirstOrDefault(item => item.tileX == TileX && item.tileY == TileY);
                    Sprite tileImage = tileItem != null ? tileItem.image : null;
                    newItem.GetComponent<UICellMap>().Setup(worldName, TileX, TileY, exists, counter, isCurrentCell, tileImage);

                    newItem.transform.SetParent(goGridLayout.transform);
                    newItem.transform.localScale = new Vector3(1f, 1f, 1f);

                    CursorHover.WireInteractiveUnder(newItem);

                }
            }

            // Stored even when no tile was found, so an interior room does not make Update rebuild
            // every frame.
            lastCenteredRoomName = currentRoomName ?? "";

            if (hasMyTile)
            {
                ScheduleCenterOnMyCell(myTileX, myTileY);
            }
        }
    }

    /// Position of the player's own map cell from their current room name.
    /// Returns false when no position can be derived (interior room, unparseable name).
    private static bool TryGetMyMapTile(out int tileX, out int tileY, out string roomName)
    {
        // Out values are zeroed first, so every false return reports tile 0,0.
        tileX = 0;
        tileY = 0;

        roomName = Engine.GetAccount()?.roomName;
        if (string.IsNullOrEmpty(roomName))
        {
            return false;
        }

        // The tile parser is tried first; otherwise RoomNameInfoData decides, and named interiors
        // yield false.
        if (GameFormula.TryParseRoomTile(roomName, out tileX, out tileY))
        {
            return true;
        }

        RoomNameInfoData info = new RoomNameInfoData(roomName);
        if (!info.IsNamedInterior)
        {
            tileX = info.tileX;
            tileY = info.tileY;
            return true;
        }

        return false;
    }

    private void ScheduleCenterOnMyCell(int tileX, int tileY)
    {
        // Stopping the previous run leaves a single centering pass per latest rebuild.
        if (centerCoroutine != null)
        {
            StopCoroutine(centerCoroutine);
        }
        centerCoroutine = StartCoroutine(IECenterOnMyCell(tileX, tileY));
    }

    /// Waits for the grid to be laid out (two frames, the panel may be visible for the first time),
    /// then scroll so the player's own cell is in the middle of the viewport.
    private IEnumerator IECenterOnMyCell(int tileX, int tileY)
    {
        yield return null;
        Canvas.ForceUpdateCanvases();
        yield return null;
        Canvas.ForceUpdateCanvases();

        ScrollRect scrollRect = goGridLayout != null ? goGridLayout.GetComponentInParent<ScrollRect>() : null;
        if (scrollRect == null || scrollRect.content == null || scrollRect.viewport == null)
        {
            centerCoroutine = null;
            yield break;
        }

        UICellMap myCell = null;
        // Passing false skips inactive cells.
        UICellMap[] cells = goGridLayout.GetComponentsInChildren<UICellMap>(false);
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i] != null && cells[i].IsTile(tileX, tileY))
            {
                myCell = cells[i];
                break;
            }
        }

        if (myCell == null)
        {
            centerCoroutine = null;
            yield break;
        }

        RectTransform content = scrollRect.content;
        RectTransform viewport = scrollRect.viewport;
        RectTransform cellRect = myCell.transform as RectTransform;

        if (cellRect == null)
        {
            centerCoroutine = null;
            yield break;
        }

        // Both centers are expressed in content space, and their difference is the shift: a
        // viewport center at x 200 and a cell at x 350 add -150 to anchoredPosition.x.
        Vector3 cellCenterWorld = cellRect.TransformPoint(cellRect.rect.center);
        Vector3 cellCenterInContent = content.InverseTransformPoint(cellCenterWorld);
        Vector3 viewportCenterWorld = viewport.TransformPoint(viewport.rect.center);
        Vector3 viewportCenterInContent = content.InverseTransformPoint(viewportCenterWorld);

        Vector2 anchoredPosition = content.anchoredPosition;
        // Only axes the ScrollRect can scroll are moved.
        if (scrollRect.horizontal)
        {
            anchoredPosition.x += viewportCenterInContent.x - cellCenterInContent.x;
        }
        if (scrollRect.vertical)
        {
            anchoredPosition.y += viewportCenterInContent.y - cellCenterInContent.y;
        }

        content.anchoredPosition = anchoredPosition;
        // Clamping the normalized positions to 0..1 stops a cell near the map edge from scrolling
        // the content past its bounds.
        ClampScrollRect(scrollRect);

        // Every exit path clears the handle so the next schedule sees no running coroutine.
        centerCoroutine = null;
    }

    private static void ClampScrollRect(ScrollRect scrollRect)
    {
        if (scrollRect == null)
        {
            return;
        }

        scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
    }

    /// <summary>
    /// For example, ("Map", 2, -1) gives "Map_2_-1", the key both the counter lookup and the
    /// existence check use.
    /// </summary>
    public string GetMapNameFromCoordinates(string worldName, int tileX, int tileY)
    {
        // Returns the map name from world name and coordinates.
        return $"{worldName}_{tileX}_{tileY}";
    }

    /// <summary>
    /// Returns the first counter whose MapName matches exactly, or 0 when none does.
    /// </summary>
    public int GetPlayersCounterFromMap(string worldName, int tileX, int tileY)
    {
        var mapName = GetMapNameFromCoordinates(worldName, tileX, tileY);

        // CHECK LOCAL.
        SkMapPlayersCounter item = Engine.Main.mapPlayersCounters.Find(item => item.MapName == mapName);
        if (item != null)
        {
            return item.counter;
        }

        // Not found.
        return 0;
    }

    /// <summary>
    /// Existence is an exact name match against the enabled tile names list only.
    /// </summary>
    public bool IsSceneExists(string worldName, int tileX, int tileY)
    {
        string mapName = GetMapNameFromCoordinates(worldName, tileX, tileY);

        // Exists locally
        if (CommonSettings.ENABLED_MAP_TILES_NAMES_LIST.Contains(mapName))
        {
            return true;
        }

        // Not found.
        return false;
    }
}
