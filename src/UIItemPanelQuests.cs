/*
 * Fills one quest row from a DataItemQuestsProgress: title, objective text, progress counter, and
 * an action button whose label depends on quest status. Every clickable path calls the same stored
 * callback with the stored data, so calling Setup again replaces both. When location links are
 * enabled, the objective text becomes the click surface through a tracker component and the
 * row-level Button is disabled. Otherwise the row's own Button triggers the action.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

/// <summary>
/// Prefab UIItemPanelQuests — quest row: title, objective, counter, action button (Accept / Details).
/// </summary>
public class UIItemPanelQuests : MonoBehaviour
{
    public GameObject goObjectiveText;
    public GameObject goObjectiveCounter;
    public GameObject goTitleText;
    public GameObject goButtonQuestAction;

    private DataItemQuestsProgress _data;
    private Action<DataItemQuestsProgress> _onAction;

    internal void Setup(DataItemQuestsProgress dataItemQuestsProgress, Action<DataItemQuestsProgress> onAction = null, bool enableLocationLinks = false)
    {
        _data = dataItemQuestsProgress;
        _onAction = onAction;

        if (goTitleText != null)
        {
            // Prefers a TMP label and falls back to a legacy UI Text when none is found.
            TextMeshProUGUI tmpTitle = goTitleText.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpTitle != null)
            {
                tmpTitle.richText = true;
                tmpTitle.text = dataItemQuestsProgress.title ?? "";
            }
            else
            {
                Text legacyTitle = goTitleText.GetComponentInChildren<Text>();
                if (legacyTitle != null)
                    legacyTitle.text = dataItemQuestsProgress.title ?? "";
            }
        }

        if (goObjectiveText != null)
        {
            TextMeshProUGUI tmp = goObjectiveText.GetComponentInChildren<TextMeshProUGUI>();
            if (tmp != null)
            {
                string objective = dataItemQuestsProgress.objectiveText ?? "";
                // Link mode formats the objective, appends the follow link and binds a click
                // handler on the text; raycastTarget must be on for the text to get pointer
                // events.
                if (enableLocationLinks)
                {
                    objective = QuestsManager.FormatObjectiveWithLocationLinks(
                        objective,
                        dataItemQuestsProgress.relatedNpcName,
                        dataItemQuestsProgress.relatedMapObjectKey);
                    objective += QuestGpsFollow.FormatFollowLink(dataItemQuestsProgress.questKey);
                    tmp.richText = true;
                    tmp.raycastTarget = true;
                    TextMeshQuestTrackerClick trackerClick = tmp.GetComponent<TextMeshQuestTrackerClick>();
                    if (trackerClick == null)
                        trackerClick = tmp.gameObject.AddComponent<TextMeshQuestTrackerClick>();
                    // The lambda reads _onAction and _data at click time, so it reflects the
                    // latest Setup on this reused component.
                    trackerClick.Bind(tmp, () => _onAction?.Invoke(_data));
                }
                tmp.text = objective;
            }
        }

        if (goObjectiveCounter != null)
        {
            TextMeshProUGUI tmp = goObjectiveCounter.GetComponentInChildren<TextMeshProUGUI>();
            if (tmp != null)
                tmp.text = $"{dataItemQuestsProgress.objectiveCurrentCounter}/{dataItemQuestsProgress.objectiveMaxCounter}";
        }

        if (goButtonQuestAction != null)
        {
            // Status 0 shows Accept; any other status shows Details.
            string buttonLabel = dataItemQuestsProgress.status == 0 ? "Accept" : "Details";
            TextMeshProUGUI buttonTmp = goButtonQuestAction.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonTmp != null)
            {
                buttonTmp.text = buttonLabel;
            }
            else
            {
                Text buttonLegacy = goButtonQuestAction.GetComponentInChildren<Text>();
                if (buttonLegacy != null)
                    buttonLegacy.text = buttonLabel;
            }

            Button buttonComp = goButtonQuestAction.GetComponentInChildren<Button>();
            if (buttonComp != null)
            {
                // Clearing listeners first keeps repeated Setup calls from stacking them.
                buttonComp.onClick.RemoveAllListeners();
                buttonComp.onClick.AddListener(() => _onAction?.Invoke(_data));
            }
        }

        Button rowButton = GetComponent<Button>();
        if (rowButton != null)
        {
            rowButton.onClick.RemoveAllListeners();
            // Re-enabled first because an earlier link-mode Setup may have disabled it.
            rowButton.enabled = true;
            if (!enableLocationLinks)
                rowButton.onClick.AddListener(() => _onAction?.Invoke(_data));
            else
                rowButton.enabled = false;
        }
    }
}
