/*
 * Fills one skill row from caller-supplied values and rewires its plus button on every call, so
 * the same row can be bound repeatedly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>List row: title + body + green +; cursor tooltips via <see cref="HoverTooltip"/>.</summary>
public class UISkillRow : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI bodyText;
    public Button plusButton;
    /// <summary>Points already invested in this skill (e.g. "3"). Wire in prefab.</summary>
    public TextMeshProUGUI plusLabel;

    public void Bind(string title, string body, int pointsOnSkill, bool canPlus, System.Action onPlus)
    {
        if (titleText != null) titleText.text = title ?? "";
        if (bodyText != null) bodyText.text = body ?? "";

        if (plusButton != null)
        {
            // Clearing first stops repeated binds from stacking callbacks; when canPlus is false
            // the button is left with no listener.
            plusButton.onClick.RemoveAllListeners();
            if (canPlus && onPlus != null)
                plusButton.onClick.AddListener(() => onPlus());

            // Interactivity, tint and tooltip all follow canPlus: green and "Allocate point" when
            // a point can be spent, grey and "No points" otherwise.
            plusButton.interactable = canPlus;
            var img = plusButton.GetComponent<Image>();
            if (img != null)
                img.color = canPlus ? new Color(0.3f, 0.7f, 0.4f) : new Color(0.3f, 0.3f, 0.3f);

            TooltipSourceHandler.Bind(plusButton,
                TooltipStyle.JoinLines(
                    TooltipStyle.TitleLine(canPlus ? "Allocate point" : "No points"),
                    TooltipStyle.Colored(canPlus ? "Spend 1 skill point on this skill." : "No available points or skill is maxed.", "#7A8494")
                ));
        }

        // Shows points already invested, not points still available.
        if (plusLabel != null)
            plusLabel.text = pointsOnSkill.ToString();
    }
}
