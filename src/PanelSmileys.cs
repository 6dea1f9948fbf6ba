using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// An emoji picker: the favorites come first, followed by every emoji, and a click sends a reaction
/// to the server.
/// </summary>
public class PanelSmileys : PanelBase
{

    public GameObject goGridLayout;
    /// <summary>
    /// Sprite indices into spritesEmojis; any that are out of range for the current list are
    /// skipped.
    /// </summary>
    private static readonly int[] FavoriteSmileyIndices = { 128, 13, 15, 16, 4, 2, 6, 7 };

    protected override void Awake()
    {
        base.Awake();
        // Keep smileys open so clicking one does not produce a pop-close-open flicker as the
        // stacking logic re-opens the same panel.
        Show();
    }

    protected override bool ShouldBringToFrontOnShow() => false;
    protected override bool ShouldPlaySfxOnShow() => false;

    void Start()
    {
        Refresh();
    }

    void Update()
    {

    }

    /// <summary>
    /// Emoji list gets appended to at runtime (extras sheet delivery), so the
    /// grid is rebuilt whenever it's opened.
    /// </summary>
    public void Refresh()
    {
        if (goGridLayout)
        {
            // The list can grow at runtime, so the whole grid is rebuilt rather than appended to.
            UtilsUnity.DeleteAllChildren(goGridLayout);

            List<Sprite> sprites = RessourcesManager.Main.spritesEmojis;
            foreach (int i in FavoriteSmileyIndices)
                AddSmileyButton(i, sprites);
            // Favorites also appear again in the full list, so they show twice.
            for (int i = 0; i < sprites.Count; i++)
                AddSmileyButton(i, sprites);
        }
    }

    private void AddSmileyButton(int index, List<Sprite> sprites)
    {
        if (index < 0 || index >= sprites.Count) return;
        GameObject button = Instantiate(RessourcesManager.Main.UIButtonItemPanelSmileys);
        button.GetComponentInChildren<Image>().sprite = sprites[index];
        // Copied into a local so each button's listener keeps its own index.
        int tempId = index;
        button.GetComponentInChildren<Button>().onClick.AddListener(
            () => { Engine.Main.SendClass(new CTSSendPlayerSmiley() { From = Engine.GetAccount().playername, IndexSmiley = tempId }); });
        button.transform.SetParent(goGridLayout.transform);
        button.transform.localScale = new Vector3(1f, 1f, 1f);
    }
}
