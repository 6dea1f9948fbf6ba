/*
 * Controls a rig of child SkinElement sprites. Colors are grouped by each element's groupId, and a
 * comma-separated hex string is read or written with position i holding group i. Colors are either
 * saved as real colors or shown as temporary colors that RevertRealColors or RevertGroupColor can
 * undo. The manager also switches eye style roots and tints eye parts, sets sorting orders from
 * each element's positionZ, and sets alpha, tint or scale on every child renderer. Each query
 * searches the hierarchy again, and only ApplyEyes includes inactive children.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkinManager : MonoBehaviour
{

    /// <summary>
    /// When this rig uses eye styles: list one root per style index, in the same order as <c>eye_style</c> on the server.
    /// Only the selected style is active. If this array is empty, <c>ApplyEyes</c> still applies hue to eye elements.
    /// </summary>
    [Tooltip("Index = eye_style from server. Leave empty if the prefab has a single eye look.")]
    public GameObject[] eyeStyleRoots;

    void Start()
    {

    }

    /// <summary>
    /// Shows the selected eye style and applies the hue to active eye elements.
    /// </summary>
    public void ApplyEyes(int eyeStyle, float eyeHue)
    {
        // The hue is normalized once and reused for every eye element.
        float h = WildPetEyeCatalog.NormalizeStoredHue(eyeHue);
        if (eyeStyleRoots != null && eyeStyleRoots.Length > 0)
        {
            // The index is clamped to the array, so 5 with three roots gives 2 and -1 gives 0.
            int idx = eyeStyle;
            if (idx < 0)
            {
                idx = 0;
            }
            if (idx >= eyeStyleRoots.Length)
            {
                idx = eyeStyleRoots.Length - 1;
            }
            for (int r = 0; r < eyeStyleRoots.Length; r++)
            {
                if (eyeStyleRoots[r] != null)
                {
                    // Only the chosen root stays active, and null entries are left as they are.
                    eyeStyleRoots[r].SetActive(r == idx);
                }
            }
        }
        // Inactive elements are included here, but the activeInHierarchy check below keeps only
        // those shown after the toggle above. That is why roots must be switched first.
        SkinElement[] all = GetComponentsInChildren<SkinElement>(true);
        for (int i = 0; i < all.Length; i++)
        {
            SkinElement el = all[i];
            if (el == null)
            {
                continue;
            }
            if (!el.isEyePart)
            {
                continue;
            }
            if (!el.gameObject.activeInHierarchy)
            {
                continue;
            }
            el.ApplyEyeHue(h);
        }
    }

    public void SimulateRun()
    {
        // This needs an Animator on this same object.
        GetComponent<Animator>().SetFloat("Speed", 2f);
    }

    public void SetGlobalLayer(int layerBase)
    {
        layerOrder = layerBase;
        foreach (var c in GetComponentsInChildren<SpriteRenderer>().ToList())
        {
            var skip = c.GetComponent<SkinElement>();
            int positionValue = 0;
            if (skip != null)
            {
                positionValue = -Mathf.RoundToInt(skip.positionZ);
            }
            // The order is the base minus the rounded positionZ, so base 100 with positionZ 2.4
            // gives 98. A renderer without a SkinElement gets the base itself.
            c.sortingOrder = layerBase + positionValue;
        }
    }

    private int layerOrder = 999;

    /// <summary>
    /// Applies one color per group, as real colors or, when <paramref name="isRealColors"/> is false, as temporary colors.
    /// </summary>
    public void SetColorsFromString(string colorsString, bool isRealColors = true)
    {
        if (colorsString == null || colorsString == "")
        {
            return;
        }
        // Entry i colors group i. Groups past the end of the string keep their colors, and entries
        // for ids no element has change nothing.
        string[] colors = colorsString.Split(',');
        for (int i = 0; i < colors.Length; i++)
        {
            var els = GetComponentsInChildren<SkinElement>().ToList().FindAll(t => t.groupId == i);
            foreach (var el in els)
            {
                if (isRealColors)
                {
                    el.SetRealColorHex(colors[i]);
                }
                else
                {
                    el.SetTempColorHex(colors[i]);
                }
            }
        }
    }

    public int CountColorGroups()
    {
        int max = 0;
        SkinElement[] elState = GetComponentsInChildren<SkinElement>();
        foreach (var el in elState)
        {
            if (el.groupId > max)
            {
                max = el.groupId;
            }
        }
        // The result is the highest id plus one, so ids 0 and 2 give 3, and a rig with no elements
        // gives 1. Negative ids never raise the count.
        return max + 1;
    }

    public void RevertRealColors()
    {
        SkinElement[] _elState = GetComponentsInChildren<SkinElement>();
        foreach (SkinElement el in _elState)
        {
            el.RevertRealColor();
        }
    }
    
    /// <summary>
    /// Temporary color only. Does not change the saved real color of each element.
    /// </summary>
    public void GenerateRandomTemporaryColor()
    {
        List<string> _colorsList = new List<string>();
        int max = CountColorGroups();
        for (int i = 0; i < max; i++)
        {
            // Every index up to the count gets a color, even an id that no element uses.
            _colorsList.Add(UtilsUnity.ToHex(GenerateRandomColor()));
        }
        SetColorsFromString(string.Join(",", _colorsList.ToArray()), false);
    }

    /// <summary>
    /// Each <c>SkinElement</c> stores real color using the current <c>SpriteRenderer.color</c>.
    /// </summary>
    public void ApplyCurrentColorsAsReal()
    {
        SkinElement[] _elState = GetComponentsInChildren<SkinElement>();
        foreach (SkinElement el in _elState)
        {
            // Whatever the renderer shows, temporary or not, becomes the saved color.
            el.SetRealColor(el.GetComponent<SpriteRenderer>().color);
        }
    }

    /// <summary>
    /// Serializes the colors currently visible on sprites. Compatible with <c>SetColorsFromString</c>.
    /// </summary>
    public string GetCurrentColorsString()
    {
        return string.Join(",", GetCurrentColorsAsStringList().ToArray());
    }

    private List<string> GetCurrentColorsAsStringList()
    {
        var colorsList = new List<string>();
        int max = CountColorGroups();
        for (int i = 0; i < max; i++)
        {
            // A group id no element has is written as white, so positions still match group ids.
            colorsList.Add(UtilsUnity.ToHex(GetGroupSeeingColor(i)));
        }
        return colorsList;
    }

    public List<Color> GetCurrentColors()
    {
        var result = new List<Color>();
        int max = CountColorGroups();
        for (int i = 0; i < max; i++)
        {
            result.Add(GetGroupSeeingColor(i));
        }
        return result;
    }

    public List<SkinElement> GetElementsInGroup(int groupId)
    {
        // The element order follows the hierarchy, and the group color getters below use the first
        // element.
        return GetComponentsInChildren<SkinElement>().Where(t => t.groupId == groupId).ToList();
    }

    public List<int> GetColorGroupIds()
    {
        var ids = new HashSet<int>();
        SkinElement[] els = GetComponentsInChildren<SkinElement>();
        foreach (var el in els)
        {
            if (el.groupId < 0)
            {
                continue;
            }
            ids.Add(el.groupId);
        }
        // Only ids that are really present are returned, sorted, with negatives dropped. For ids 0
        // and 2 this gives [0, 2], while CountColorGroups gives 3.
        return ids.OrderBy(id => id).ToList();
    }

    public Color GetGroupSeeingColor(int groupId)
    {
        var first = GetElementsInGroup(groupId).FirstOrDefault();
        if (first == null)
        {
            return Color.white;
        }
        return first.GetCurrentSeeingColor();
    }

    public Color GetGroupRealColor(int groupId)
    {
        var first = GetElementsInGroup(groupId).FirstOrDefault();
        if (first == null)
        {
            return Color.white;
        }
        return first.GetRealColor();
    }

    public bool IsGroupTempDifferentFromReal(int groupId)
    {
        foreach (var el in GetElementsInGroup(groupId))
        {
            // One element whose shown color differs from its saved one on any channel, within
            // Mathf.Approximately, is enough to return true.
            if (el.IsTempDifferentFromReal())
            {
                return true;
            }
        }
        return false;
    }

    public void SetGroupTempColor(int groupId, Color color)
    {
        foreach (var el in GetElementsInGroup(groupId))
        {
            el.SetTempColor(color);
        }
    }

    public void RevertGroupColor(int groupId)
    {
        foreach (var el in GetElementsInGroup(groupId))
        {
            el.RevertRealColor();
        }
    }

    /// <summary>
    /// Persists only this group: <c>SetRealColor</c> stores the current on-screen color per <c>SkinElement</c>.
    /// </summary>
    public void ApplyGroupColorAsReal(int groupId)
    {
        foreach (var el in GetElementsInGroup(groupId))
        {
            el.SetRealColor(el.GetCurrentSeeingColor());
        }
    }

    public static Color GenerateRandomColor()
    {
        // The upper bound is exclusive, so the value covers every 24-bit number from 0 to
        // 0xFFFFFF.
        return UtilsUnity.ToColor(UnityEngine.Random.Range(0, 16777216)); 
    }

    public void ChangeValuesZInAnimation()
    {
    }

    public void ApplyGlobalAlpha(float floatValue)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers)
        {
            // Only alpha changes here. When it differs from the saved alpha,
            // IsTempDifferentFromReal reports those elements as changed.
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, floatValue);
        }
    }

    public void ApplyGlobalTempColor(Color color)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers)
        {
            // Renderers tagged "ColorFixed" keep their color. Every other renderer has its whole
            // color replaced, alpha included.
            if (renderer.gameObject.tag == "ColorFixed")
            {
                continue;
            }
            renderer.color = color;
        }
    }

    public void ApplyIndependantScaleClips(float floatValue)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>().ToList().ToArray();
        foreach (SpriteRenderer el in renderers)
        {
            var hand = el;
            var handTrans = hand.transform;
            var handScale = handTrans.localScale;
            handScale.x = floatValue;
            handScale.y = floatValue;
            // Only x and y are set, and z is kept. A renderer nested under another one also
            // inherits that parent's new scale.
            handTrans.localScale = handScale;
        }
    }
}
