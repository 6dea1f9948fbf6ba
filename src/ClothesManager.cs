/*
 * Scene catalogue of the character art that is not loaded per item: one sprite list per cloth
 * type (the index in a list is the cloth id, so id 0 is the first sprite), the face sprites shown
 * for each chat emotion, and the round swatch used by the skin colour buttons. The scene fills the
 * sprites. Awake makes this component Main and adds an empty entry for every cloth type the scene
 * left out, so a lookup by type always finds its entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClothesManager : MonoBehaviour
{
    /// <summary>The sprites of one cloth type, in cloth id order.</summary>
    [Serializable]
    public class ClothTypeSprites
    {
        public EnumClothType ClothType;
        public List<Sprite> clothes = new List<Sprite>();
    }

    public static ClothesManager Main;

    public List<ClothTypeSprites> clothesTypes = new List<ClothTypeSprites>();

    [Header("Emotions")]
    public Sprite baseEmotion;
    public Sprite laughEmotion;
    public Sprite astonishedEmotion;
    public Sprite xdEmotion;
    public Sprite angryEmotion;
    public Sprite embarassedEmotion;
    public Sprite loveEmotion;
    public Sprite shyEmotion;
    public Sprite cuteEmotion;
    public Sprite cryEmotion;
    public Sprite sleepEmotion;
    /// <summary>Face sprites by emotion id.</summary>
    public List<Sprite> spritesEmotions = new List<Sprite>();

    [Header("Wardrobe")]
    /// <summary>Round swatch tinted with the skin colour on the skin colour buttons.</summary>
    public Sprite circleColorSelector;

    private void Awake()
    {
        Main = this;
        EnsureEveryClothType();
    }

    private void EnsureEveryClothType()
    {
        if (clothesTypes == null)
        {
            clothesTypes = new List<ClothTypeSprites>();
        }

        // UNKNOW and SKIN_COLOR have no sprites of their own, so they get no entry.
        foreach (EnumClothType clothType in Enum.GetValues(typeof(EnumClothType)))
        {
            if (clothType == EnumClothType.UNKNOW || clothType == EnumClothType.SKIN_COLOR)
            {
                continue;
            }
            ClothTypeSprites entry = clothesTypes.Find(t => t != null && t.ClothType == clothType);
            if (entry == null)
            {
                clothesTypes.Add(new ClothTypeSprites { ClothType = clothType });
            }
            else if (entry.clothes == null)
            {
                entry.clothes = new List<Sprite>();
            }
        }
    }

    /// <summary>
    /// The sprite of a cloth, or null when the type has no such id (negative ids mark an empty
    /// slot).
    /// </summary>
    public Sprite getClothSpriteById(EnumClothType clothType, int clothId)
    {
        if (clothId < 0)
        {
            return null;
        }
        ClothTypeSprites entry = clothesTypes?.Find(t => t != null && t.ClothType == clothType);
        if (entry == null || entry.clothes == null || clothId >= entry.clothes.Count)
        {
            return null;
        }
        return entry.clothes[clothId];
    }
}
