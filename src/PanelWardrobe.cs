/*
 * Shows the player's cosmetics in one of two layouts, chosen in Start by whether goGridLayout is
 * assigned. In the grid layout, category buttons set currentClothType and call Refresh, which
 * destroys the grid's children and rebuilds one button per item. The items come from the account
 * wardrobe, or from the clothes catalogue when UnlockAll has run or for tattoos. Skin colors come
 * from the settings list instead. In the arrow layout, the label rows step, pick or hide a tshirt,
 * pants or haircut on the account directly. OnHide restores the game area zoom.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelWardrobe : PanelBase
{
    /// <summary>
    /// Arrow-layout fields; Start reads them only when goGridLayout is unassigned, and without null
    /// checks, so every one of them must be set in that layout.
    /// </summary>
    public GameObject goTshirtButtonLeft;
    public GameObject goTshirtButtonRight;
    public GameObject goTshirtButtonHide;
    public GameObject goTshirtLabel;
    public GameObject goPantButtonLeft;
    public GameObject goPantButtonRight;
    public GameObject goPantButtonHide;
    public GameObject goPantLabel;
    public GameObject goHaircupButtonLeft;
    public GameObject goHaircupButtonRight;
    public GameObject goHaircupButtonHide;
    public GameObject goHaircupLabel;

    /// <summary>
    /// Its presence selects the grid layout in Start, and it is the only thing Refresh acts on;
    /// without it Refresh does nothing.
    /// </summary>
    public GameObject goGridLayout;

    /// <summary>
    /// Each category button is optional and wired only when assigned; the gloves and shoes buttons
    /// select the left variant (LEFT_GLOVE, LEFT_SHOE).
    /// </summary>
    public GameObject goButtonSkinColorCategory;
    public GameObject goButtonTattoosCategory;
    public GameObject goButtonHatsCategory;
    public GameObject goButtonHairsCategory;
    public GameObject goButtonGlassesCategory;
    public GameObject goButtonCapesCategory;
    public GameObject goButtonTShirtCategory;
    public GameObject goButtonGlovesCategory;
    public GameObject goButtonPantsCategory;
    public GameObject goButtonShoesCategory;

    // currentClothType est maintenant un membre non-static
    private EnumClothType currentClothType = EnumClothType.HAIRCUP;

    /// <summary>
    /// Set by UnlockAll and not cleared anywhere here; while true, every clothing category except
    /// SKIN_COLOR lists the full catalogue instead of the account's list.
    /// </summary>
    bool isUnlockedAll;

    /// <summary>
    /// Builds a placeholder list as long as the catalogue entry for clothType; the catalogue must
    /// hold an entry for that type, because Find's result is dereferenced directly.
    /// </summary>
    private List<SkWardrobeItem> GetExistingClothesList(EnumClothType clothType)
    {
        var nbClothes = ClothesManager.Main.clothesTypes.Find(clothes => clothes.ClothType == clothType).clothes.Count;
        var clothes = new List<SkWardrobeItem>();
        // A null db name becomes an empty string for every synthesized item.
        string? db = SvWardrobe.EnumClothTypeToDb(clothType);
        // One entry per catalogue index: four catalogue clothes give ids 0, 1, 2 and 3.
        for (int i = 0; i < nbClothes; i++)
        {
            // ClothType intentionally omitted: the UnlockAll branch in Refresh() passes clothType
            // explicitly to UIButtonClothItemInventory.Setup, so the synthesized item's ClothType
            // is never read.
            clothes.Add(SkWardrobeItem.SyntheticCosmetic(i, db ?? "", "unlockall"));
        }

        return clothes;
    }

    public override void OnHide()
    {
        // Base hide runs before the zoom reset.
        base.OnHide();

        // Wardrobe always startup at big zoom so let's restore it on hide.
        if (Engine.Main)
        {
            // The Unity bool check on Engine.Main skips the reset when the engine object is
            // missing or destroyed.
            Engine.Main.ResetRealGameAreaZoomPixelsPerUnit();
        }
    }

    public void Refresh()
    {
        if (goGridLayout)
        {
            // Clearing first keeps buttons from the previous category from stacking under the new
            // ones.
            UtilsUnity.DeleteAllChildren(goGridLayout);

            List<SkWardrobeItem>? clothes = null;
            List<string>? listString = null;

            // With no account or wardrobe this is null, so the GetList calls yield null and only
            // the catalogue-based cases still fill the grid.
            SkWardrobe? wardrobe = Engine.GetAccount()?.Wardrobe;
            wardrobe?.EnsureLists();

            // Each clothing case reads the account list first and replaces it when isUnlockedAll
            // is set; a type with no case leaves both lists null and the grid empty.
            switch (currentClothType)
            {
                case EnumClothType.HAT:
                    clothes = wardrobe?.GetList(EnumClothType.HAT);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.HAT);
                    }

                    break;
                case EnumClothType.HAIRCUP:
                    clothes = wardrobe?.GetList(EnumClothType.HAIRCUP);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.HAIRCUP);
                    }


                    break;
                case EnumClothType.GLASSES:
                    clothes = wardrobe?.GetList(EnumClothType.GLASSES);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.GLASSES);
                    }

                    break;
                case EnumClothType.CAPE:
                    clothes = wardrobe?.GetList(EnumClothType.CAPE);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.CAPE);
                    }

                    break;
                case EnumClothType.TSHIRT:
                    clothes = wardrobe?.GetList(EnumClothType.TSHIRT);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.TSHIRT);
                    }

                    break;
                case EnumClothType.LEFT_GLOVE:
                    clothes = wardrobe?.GetList(EnumClothType.LEFT_GLOVE);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.LEFT_GLOVE);
                    }

                    break;
                case EnumClothType.RIGHT_GLOVE:
                    clothes = wardrobe?.GetList(EnumClothType.RIGHT_GLOVE);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.RIGHT_GLOVE);
                    }

                    break;
                case EnumClothType.PANTS:
                    clothes = wardrobe?.GetList(EnumClothType.PANTS);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.PANTS);
                    }

                    break;
                case EnumClothType.LEFT_SHOE:
                    clothes = wardrobe?.GetList(EnumClothType.LEFT_SHOE);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.LEFT_SHOE);
                    }

                    break;
                case EnumClothType.RIGHT_SHOE:
                    clothes = wardrobe?.GetList(EnumClothType.RIGHT_SHOE);
                    if (isUnlockedAll)
                    {
                        clothes = GetExistingClothesList(EnumClothType.RIGHT_SHOE);
                    }

                    break;
                // Always taken from the catalogue, whatever isUnlockedAll holds.
                case EnumClothType.TATTOO_FACE:
                    // Unified list (PNG + VectorCosmetics/tattoos/*.svg); EnumClothType.TATTOO_FACE is kept
                    // as a legacy category alias so the panel/equip layer needn't change.
                    clothes = GetExistingClothesList(EnumClothType.TATTOO_FACE);
                    break;
                case EnumClothType.SKIN_COLOR:
                    // Copies the enabled colors; they are plain strings, so this path makes no
                    // "-1" button and no tooltips.
                    listString = CommonSettings.SKIN_COLORS_ENABLED_LIST.ToList();
                    break;
            }


            if (currentClothType == EnumClothType.SKIN_COLOR && listString != null)
            {
                for (int i = 0; i < listString.Count; i++)
                {
                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to 1 afterwards to give each button its prefab size inside the grid.
                    GameObject newItem = Instantiate(RessourcesManager.Main.UIButtonClothItemInventory);
                    newItem.GetComponent<UIButtonClothItemInventory>().Setup(currentClothType, listString[i]);

                    newItem.transform.SetParent(goGridLayout.transform);
                    newItem.transform.localScale = new Vector3(1, 1, 1);
                }
            }
            else if (clothes != null)
            {
                // A leading button with id "-1" goes before the items; -1 is also the value the
                // hide buttons pass to SetNewClothe in the arrow layout.
                GameObject buttonSpecialItem = Instantiate(RessourcesManager.Main.UIButtonClothItemInventory);
                buttonSpecialItem.GetComponent<UIButtonClothItemInventory>().Setup(currentClothType, "-1");
                buttonSpecialItem.transform.SetParent(goGridLayout.transform);
                buttonSpecialItem.transform.localScale = new Vector3(1, 1, 1);

                // Read once for the whole list; comparing to true turns a missing account (null)
                // into false.
                bool isAdmin = Engine.GetAccount()?.hasRole(EnumUserRole.ADMIN) == true;
                for (int j = 0; j < clothes.Count; j++)
                {
                    SkWardrobeItem? item = clothes[j];
                    // Null entries get no button: a list of three with one null gives three
                    // buttons, the "-1" one included.
                    if (item != null)
                    {
                        GameObject newItem = Instantiate(RessourcesManager.Main.UIButtonClothItemInventory);
                        // The item's ClothId becomes the button id, and the item itself is passed
                        // along for the button to use.
                        newItem.GetComponent<UIButtonClothItemInventory>().Setup(currentClothType, item.ClothId.ToString() ?? "", item);
                        // Item name on hover. Only nameable inventory items carry an id.
                        TooltipSourceHandler.Bind(newItem,
                            ClothItemTooltip.Build(currentClothType, item, isAdmin), KeyCode.None, TooltipPlacement.AboveCursor);
                        newItem.transform.SetParent(goGridLayout.transform);
                        newItem.transform.localScale = new Vector3(1, 1, 1);
                    }
                }
            } // if clothes list available
        } // if gh with panel open
    }


    void Update()
    {
    }

    void Start()
    {
        // Start and end markers bracket all listener wiring in the boot log.
        BootLog.Info("PanelWardrobe.Start begin");
        // Layout switch: the grid branch wires category buttons, and the else branch wires the
        // label-row buttons.
        if (goGridLayout)
        {
            if (goButtonTattoosCategory)
            {
                // Start runs once, so each listener is added once; every click sets the category
                // and then rebuilds the grid for it.
                goButtonTattoosCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.TATTOO_FACE;
                    Refresh();
                });
            }

            if (goButtonHatsCategory)
            {
                goButtonHatsCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.HAT;
                    Refresh();
                });
            }

            if (goButtonHairsCategory)
            {
                goButtonHairsCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.HAIRCUP;
                    Refresh();
                });
            }

            if (goButtonGlassesCategory)
            {
                goButtonGlassesCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.GLASSES;
                    Refresh();
                });
            }

            if (goButtonCapesCategory)
            {
                goButtonCapesCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.CAPE;
                    Refresh();
                });
            }

            if (goButtonTShirtCategory)
            {
                goButtonTShirtCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.TSHIRT;
                    Refresh();
                });
            }

            if (goButtonGlovesCategory)
            {
                goButtonGlovesCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.LEFT_GLOVE;
                    Refresh();
                });
            }

            if (goButtonPantsCategory)
            {
                goButtonPantsCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.PANTS;
                    Refresh();
                });
            }

            if (goButtonShoesCategory)
            {
                goButtonShoesCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.LEFT_SHOE;
                    Refresh();
                });
            }

            if (goButtonSkinColorCategory)
            {
                goButtonSkinColorCategory.GetComponent<Button>().onClick.AddListener(() =>
                {
                    currentClothType = EnumClothType.SKIN_COLOR;
                    Refresh();
                });
            }
        }
        else
        {
            // Label texts come from Translate at start-up only.
            goTshirtLabel.GetComponent<Text>().text = Translate.Get("Tshirt");
            goPantLabel.GetComponent<Text>().text = Translate.Get("Pants");
            goHaircupLabel.GetComponent<Text>().text = Translate.Get("Haircup");


            // Events
            goHaircupButtonLeft.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Steps the haircut back by one; the right button passes 1 to step forward.
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.HAIRCUP, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goHaircupButtonRight.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.HAIRCUP, 1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goTshirtButtonLeft.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.TSHIRT, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goTshirtButtonRight.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.TSHIRT, 1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goPantButtonLeft.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.PANTS, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goPantButtonRight.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNextOrPreviousCloth(EnumClothType.PANTS, 1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goTshirtButtonHide.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Hide buttons call SetNewClothe with -1 rather than stepping through the list.
                Engine.GetAccount().SetNewClothe(EnumClothType.TSHIRT, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goPantButtonHide.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNewClothe(EnumClothType.PANTS, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });

            goHaircupButtonHide.GetComponent<Button>().onClick.AddListener(() =>
            {
                Engine.GetAccount().SetNewClothe(EnumClothType.HAIRCUP, -1);
                Engine.Main.FocusGameView(); // focus to crouch to avoid double PanelWardrobe.

            });
        }
        BootLog.Info("PanelWardrobe.Start end");
    }

    /// <summary>
    /// Sets the flag and rebuilds the current category at once, so the catalogue list appears
    /// without a category click.
    /// </summary>
    internal void UnlockAll()
    {
        isUnlockedAll = true;
        Refresh();
    }
}
