/*
 * Fills one achievement row from the achievement definition, the character's claim record and the
 * shared stat list in PanelAchievements. Setup computes capped progress and writes the progress
 * text and fill bar. It then shows a claim button that calls back with this row, a success icon,
 * or neither. The static helpers handle nullable dates and ISO 8601 date strings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementItem : MonoBehaviour
{

	public SkAchievement achievement;
	public SkCharacterAchievement characterAchievement;

	public GameObject goAchievementName;
	public GameObject goAchievementDescription;
	public GameObject goAchievementProgressText;
	public GameObject goAchievementProgressBar;

	public GameObject goAchievementButtonClaim;
	public GameObject goIconSuccess;




	// Start is called before the first frame update
	void Start()
		{
			
		}

		// Update is called once per frame
		void Update()
		{

		}

	public static bool IsDateNull(DateTime? date)
	{
		return date == null || date == DateTime.MinValue;
	}
	public static bool IsDateStringNullOrEmpty(string dateString)
	{
		return string.IsNullOrEmpty(dateString);
	}

	public static DateTime? ParseISO8601Date(string dateString)
	{
		if (string.IsNullOrEmpty(dateString))
		{
			return null;
		}

		// RoundtripKind keeps the UTC or offset information from the string. Unparsable text
		// returns null, the same as empty text.
		if (DateTime.TryParse(dateString, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime result))
		{
			return result;
		}

		return null;
	}

	public void Setup(SkAchievement achievement, SkCharacterAchievement characterAchievement, Action<UIAchievementItem> claimCallBack)
	{
		this.achievement = achievement;
		this.characterAchievement = characterAchievement;

		// Set Name
		goAchievementName.GetComponent<TMPro.TextMeshProUGUI>().text = achievement.name;

		// A missing stat counts as 0 and a value above the target is capped. For example, target
		// 10 with stat 14 shows "10/10" and a full bar.
		SkCharacterStat stat = PanelAchievements.listCharacterStats.Find(v => v.stat_key == achievement.stat_target_key);
		ulong currentValue = stat == null ? 0 : stat.stat_value;
		currentValue = currentValue > achievement.stat_target_value ? achievement.stat_target_value : currentValue;
		ulong maxValue = achievement.stat_target_value;

		// A null description still shows the bare "current/max" text.
		goAchievementProgressText.GetComponent<TMPro.TextMeshProUGUI>().text = (achievement.description ?? "{0}").Replace("{0}", $"{currentValue}/{maxValue}");
		goAchievementProgressBar.GetComponent<Image>().fillAmount = ((float)currentValue * 1f) / (float)maxValue * 1f;


		// Check if the characterAchievement is valid and if the reward has already been claimed
		bool isRewardPermissionGranted = characterAchievement != null && !IsDateStringNullOrEmpty(characterAchievement.reward_claimed_at);

		// Check if the current value has reached the targeted value and if the reward has not been claimed yet
		if (currentValue >= maxValue && !isRewardPermissionGranted)
		{
			// Reached when progress is complete and no claim date is recorded. A non-empty
			// reward_claimed_at leads to the success icon instead, whatever the progress.
			goAchievementButtonClaim.SetActive(true);
			goAchievementButtonClaim.GetComponent<Button>().onClick.AddListener(() => { claimCallBack(this); });
			goIconSuccess.SetActive(false);
		}
        else if (isRewardPermissionGranted)
        {
			goAchievementButtonClaim.SetActive(false);
			goIconSuccess.SetActive(true);
		}
        else
		{
			goAchievementButtonClaim.SetActive(false);
			goIconSuccess.SetActive(false);
		}
	}
}
