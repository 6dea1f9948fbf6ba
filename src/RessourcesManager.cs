/*
 * Scene component that holds inspector references to prefabs, sounds, sprites and volume levels
 * shared by the client. Main resolves lazily: it returns the cached instance, otherwise the first
 * RessourcesManager found, including inactive ones, while Awake and OnEnable overwrite it with the
 * current component. The attack action sprite falls back to Resources when its inspector slot is
 * empty, once in Awake and again on each GetAttackActionSpriteOrFallback call. Item icons are read
 * from ItemsManager rather than from this class.
 */
using System.Collections.Generic;
using UnityEngine;

public class RessourcesManager : MonoBehaviour
{
    static RessourcesManager _main;
    public UnityEngine.Texture2D CursorShotTexture2D;
    public GameObject CharacterContainerPrefab;
    public GameObject PetContainerPrefab;
    public GameObject MagicBallPrefab;
    public GameObject BubblePrefab;
    public GameObject GiftInteractiveMapItemPrefab;
    public GameObject PrefabGameAreaMapActionButton;
    [Tooltip("UI Image prefab for Magic Ball aim-from-bar crosshair (slot click, no wild target). Assign on LoadGame RessourcesManager.")]
    public GameObject MagicBallAimCrosshairPrefab;
    public GameObject BombPrefab;
    public GameObject StickyDecorationPrefab;
    public GameObject UIButtonClose;
    public GameObject UIStackInventory;
    public GameObject UIStackPlantSeed;
    public GameObject UICanvasGainItem;
    public GameObject UIButtonClothItemInventory;
    public GameObject UIItemPanelQuests;
    public GameObject UICellWorldMap;
    public GameObject UIButtonItemPanelSmileys;
    public GameObject UICanvasHPDamage;
    public GameObject UIButtonAdaptableSize;
    public GameObject UIMapElementActionButton;
    public GameObject UIMapElementActionProgress;
    public GameObject UIInventoryItem;
    public GameObject UICraftingRecipeItem;
    public GameObject UICharacterPlayername;
    public GameObject UICharacterEmoji;
    public AudioClip SoundNewJoinerInRoom;
    public AudioClip SoundMessage;
    public AudioClip SoundWalk;
    public AudioClip SoundFoliage;
    public AudioClip SoundJump;
    public AudioClip SoundThrowBall;
    public AudioClip SoundBurp;
    public AudioClip SoundLove;
    public AudioClip SoundFart;
    public AudioClip SoundHahaha;
    public AudioClip SoundPouahaha;
    public AudioClip SoundYo;
    public AudioClip SoundAPlus;
    public AudioClip SoundBlaBleuBlaBleuShort;
    public Sprite SpriteTechtron;
    public Sprite SpriteMoney;
    public Sprite SPRITE_MAKE_ACTION_HAND_CIRCLED;
    [Tooltip("Pet world Attack (combat starter). Assign spinning-sword from game-icons_net.")]
    public Sprite SPRITE_MAKE_ACTION_ATTACK;
    public Sprite SPRITE_HAND_RECEIVE_MONEY;
    public Sprite SPRITE_SEED;
    public Sprite SPRITE_BASKET;
    public Sprite SPRITE_WATERING;
    public Sprite SPRITE_CUT_WOOD;
    public Sprite SPRITE_CHAT_BUBBLE;
    public Sprite SPRITE_CONVERSATION;
    public Sprite SPRITE_BUY;
    public Sprite SPRITE_SELL;
    public Sprite SPRITE_BAG;
    public Sprite SPRITE_BUY_CARD;
    public Sprite SPRITE_COINS;
    public List<Sprite> spritesEmojis;
    [Tooltip("Optional spell icons (spells_0..N). Auto-loaded from Resources/Spells/spells if empty.")]
    public Sprite[] spellIconsByIndex;
    public float VolumeEffect;  //0-1
    public float VolumeMusic;  //0-1
    public float VolumeTchat;
    public float VolumeAmbient;
    /// <summary>
    /// A destroyed instance compares equal to null under Unity's overloaded equality, which
    /// triggers a fresh search.
    /// </summary>
    public static RessourcesManager Main {

        get
        {
            if (_main != null)
            {
                return _main;
            }
            // The search finds inactive objects too; if none exists the result is null, and since
            // null is not cached, the next access searches again.
            _main = FindFirstObjectByType<RessourcesManager>(FindObjectsInactive.Include);
            return _main;
        }
        set
        {
            _main = value;
        }
    }

    void Awake()
    {
        BootLog.Info("RessourcesManager.Awake");
        // Done in both Awake and OnEnable, so the most recently woken or enabled instance becomes
        // Main.
        BindAsMain();
        // Fills the field early, so code that reads SPRITE_MAKE_ACTION_ATTACK directly sees the
        // fallback too.
        EnsureAttackActionSprite();
        BootLog.Info("RessourcesManager.Awake end");
    }

    void OnEnable()
    {
        BindAsMain();
    }

    void BindAsMain()
    {
        _main = this;
    }

    /// <summary>World Attack button sprite; loads from Resources if inspector ref is empty.</summary>
    public Sprite GetAttackActionSpriteOrFallback()
    {
        // If Resources has no matching sprite the field stays null, and every call retries the
        // load, which can still return null.
        EnsureAttackActionSprite();
        if (SPRITE_MAKE_ACTION_ATTACK != null)
            return SPRITE_MAKE_ACTION_ATTACK;
        return LoadAttackSpriteFromResources();
    }

    void EnsureAttackActionSprite()
    {
        if (SPRITE_MAKE_ACTION_ATTACK != null)
            return;
        SPRITE_MAKE_ACTION_ATTACK = LoadAttackSpriteFromResources();
    }

    static Sprite LoadAttackSpriteFromResources()
    {
        // Loads every sprite at that path, so a sliced texture yields one entry per slice.
        var sprites = Resources.LoadAll<Sprite>("UIIcons/spinning-sword");
        if (sprites != null && sprites.Length > 0)
        {
            // Prefer spinning-sword_1 over the other slices
            for (int i = 0; i < sprites.Length; i++)
            {
                // The slice is matched by exact name; when it is absent, the first loaded sprite
                // is used.
                if (sprites[i] != null && sprites[i].name == "spinning-sword_1")
                    return sprites[i];
            }
            return sprites[0];
        }
        // Last attempt is a single-sprite load of the same path; null if that also finds nothing.
        return Resources.Load<Sprite>("UIIcons/spinning-sword");
    }

    void Start()
    {

    }

    void Update()
    {

    }

    internal static Sprite GetSpriteFromItemID(EnumItemId itemId)
    {
        // Delegates to ItemsManager.Main and returns the Icon of the setting for that item.
        return ItemsManager.Main.GetSetting(itemId).Icon;
    }


}
