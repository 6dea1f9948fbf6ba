using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List row for a profession: name, level, xp/next, and xp bar fill.
/// Expected fields: <see cref="nameText"/>, <see cref="levelText"/>, optional <see cref="descText"/>,
/// optional <see cref="xpText"/>, optional <see cref="xpBar"/> (fillAmount).
/// </summary>
public class UIProfessionRow : MonoBehaviour
{
    [Header("Required")]
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI levelText;
    [Header("Optional")]
    public TextMeshProUGUI descText;
    public TextMeshProUGUI xpText;
    public Image xpBar;

    public void Setup(
        string displayName,
        string description,
        int level,
        int xp,
        int xpForNext,
        float progress,
        bool isMaxLevel)
    {
        if (nameText != null)
            nameText.text = displayName ?? "";
        if (descText != null)
            descText.text = description ?? "";
        // At max level the number is replaced by "MAX", and the xp text drops the next-level
        // target.
        if (levelText != null)
            levelText.text = isMaxLevel ? "MAX" : "Lv " + level;
        if (xpText != null)
        {
            if (isMaxLevel)
                xpText.text = xp + " xp";
            else
                xpText.text = xp + " / " + xpForNext + " xp";
        }
        if (xpBar != null)
            xpBar.fillAmount = isMaxLevel ? 1f : Mathf.Clamp01(progress);
    }
}
