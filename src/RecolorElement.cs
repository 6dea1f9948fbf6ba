/*
 * Marks a part of the character that takes the skin colour (head, hands, ...). SetRealColor
 * paints it with an html colour code: through its SkinElement when it has one, so the saved real
 * colour follows, otherwise on its SpriteRenderer, otherwise on its UI Image. The static helpers
 * convert between html colour codes ("#RRGGBB" or "#RRGGBBAA") and colours for the rest of the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecolorElement : MonoBehaviour
{
    /// <summary>
    /// Parses an html colour code; the leading '#' may be left out. A code that does not parse
    /// gives white, which leaves a sprite untinted.
    /// </summary>
    public static Color htmlColorToColor(string htmlCode)
    {
        if (string.IsNullOrEmpty(htmlCode))
        {
            return Color.white;
        }
        string code = htmlCode.Trim();
        Color color;
        if (ColorUtility.TryParseHtmlString(code, out color))
        {
            return color;
        }
        if (!code.StartsWith("#") && ColorUtility.TryParseHtmlString("#" + code, out color))
        {
            return color;
        }
        return Color.white;
    }

    /// <summary>
    /// "#RRGGBB" for an opaque colour, "#RRGGBBAA" when it is partly transparent, so the alpha
    /// survives the round trip through htmlColorToColor.
    /// </summary>
    public static string colorToHtmlCode(Color color)
    {
        if (color.a >= 1f)
        {
            return "#" + ColorUtility.ToHtmlStringRGB(color);
        }
        return "#" + ColorUtility.ToHtmlStringRGBA(color);
    }

    /// <summary>
    /// Paints this element with the colour as its real (saved) colour. A code without an alpha
    /// part keeps the element's current opacity, so a fading effect is not undone by a skin
    /// change.
    /// </summary>
    public void SetRealColor(string htmlCode)
    {
        Color color = htmlColorToColor(htmlCode);
        bool codeHasAlpha = HasAlphaPart(htmlCode);

        SkinElement skinElement = GetComponent<SkinElement>();
        if (skinElement != null)
        {
            if (!codeHasAlpha)
            {
                color.a = skinElement.GetCurrentSeeingColor().a;
            }
            skinElement.SetRealColor(color);
            return;
        }

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            if (!codeHasAlpha)
            {
                color.a = spriteRenderer.color.a;
            }
            spriteRenderer.color = color;
            return;
        }

        Image image = GetComponent<Image>();
        if (image != null)
        {
            if (!codeHasAlpha)
            {
                color.a = image.color.a;
            }
            image.color = color;
        }
    }

    /// <summary>True for "#RGBA" and "#RRGGBBAA" codes.</summary>
    private static bool HasAlphaPart(string htmlCode)
    {
        if (string.IsNullOrEmpty(htmlCode))
        {
            return false;
        }
        string digits = htmlCode.Trim().TrimStart('#');
        if (digits.Length != 4 && digits.Length != 8)
        {
            return false;
        }
        // Colour names such as "gray" or "blue" are not hex digits, so they count as opaque.
        foreach (char ch in digits)
        {
            if (!System.Uri.IsHexDigit(ch))
            {
                return false;
            }
        }
        return true;
    }
}
