/*
 * Finds and paints the icon of a touch / world action button. The icon is the Image on a child
 * whose name contains "icon" (any case); without one it is the first child Image that is not a
 * button's own background. StampOnButton paints that icon on the given root and on every button
 * under it, so a slot whose button sits on a child shows the same art everywhere.
 */
using UnityEngine;
using UnityEngine.UI;

public static class TouchActionIconUtil
{
    /// <summary>The icon Image under root (inactive children included), or null when there is none.</summary>
    public static Image FindIconImage(Transform root)
    {
        if (root == null)
            return null;

        var named = FindNamedIcon(root);
        if (named != null)
            return named;

        var images = root.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            var image = images[i];
            if (image == null || image.transform == root)
                continue;
            if (IsButtonBackground(image))
                continue;
            return image;
        }

        // A bare image without a button is its own icon.
        var own = root.GetComponent<Image>();
        if (own != null && root.GetComponent<Button>() == null)
            return own;
        return null;
    }

    /// <summary>Shows sprite tinted with color on the icon of root and of each button below it.</summary>
    public static void StampOnButton(Transform root, Sprite sprite, Color color)
    {
        if (root == null || sprite == null)
            return;

        Stamp(FindIconImage(root), sprite, color);
        var buttons = root.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i] == null || buttons[i].transform == root)
                continue;
            Stamp(FindIconImage(buttons[i].transform), sprite, color);
        }
    }

    static void Stamp(Image icon, Sprite sprite, Color color)
    {
        if (icon == null)
            return;
        icon.enabled = true;
        icon.sprite = sprite;
        icon.overrideSprite = sprite;
        icon.color = color;
        icon.preserveAspect = true;
    }

    /// <summary>Depth-first, so the icon nearest the root wins.</summary>
    static Image FindNamedIcon(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            if (child.name.IndexOf("icon", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var image = child.GetComponent<Image>();
                if (image != null)
                    return image;
            }
            var deeper = FindNamedIcon(child);
            if (deeper != null)
                return deeper;
        }
        return null;
    }

    static bool IsButtonBackground(Image image)
    {
        var button = image.GetComponent<Button>();
        return button != null && (button.targetGraphic == null || button.targetGraphic == image);
    }
}
