/*
 * Builds rich-text strings for tooltips from a fixed palette of hex colors. The title, tag, row
 * and hint helpers pass their text through Translate.Get and then Escape before wrapping it in
 * color, bold or italic tags. Colored and BoldColored escape without translating, and RowRawValue
 * inserts its value untouched. JoinLines assembles the finished pieces into one multi-line
 * tooltip.
 */
using System.Text;
using UnityEngine;

public static class TooltipStyle
{
	public const string Title = "#FFE08A";
	public const string Label = "#9AA3B2";
	public const string Value = "#F2F4F8";
	public const string Positive = "#7DDB8A";
	public const string Warning = "#FFB454";
	public const string Danger = "#FF7A7A";
	public const string Accent = "#7EC8FF";
	public const string Muted = "#7A8494";
	public const string TagWild = "#FF9F6B";   // mob — unfriendly
	public const string TagAlly = Positive;    // friendly NPC / shopkeeper
	public const string TagDead = "#B0B8C4";

	public static string TitleLine(string name)
	{
		return $"<b><color={Title}>{Escape(Translate.Get(name))}</color></b>";
	}

	public static string Tag(string text, string color)
	{
		return $"<color={color}>[{Escape(Translate.Get(text))}]</color>";
	}

	public static string Row(string label, string value, string valueColor = Value)
	{
		return $"<color={Label}>{Escape(Translate.Get(label))}</color>  <b><color={valueColor}>{Escape(Translate.Get(value))}</color></b>";
	}

	public static string RowRawValue(string label, string richValue)
	{
		return $"<color={Label}>{Escape(Translate.Get(label))}</color>  {richValue}";
	}

	public static string Hint(string text)
	{
		return $"<i><color={Muted}>{Escape(Translate.Get(text))}</color></i>";
	}

	public static string Colored(string text, string color)
	{
		return $"<color={color}>{Escape(text)}</color>";
	}

	public static string BoldColored(string text, string color)
	{
		return $"<b><color={color}>{Escape(text)}</color></b>";
	}

	/// <summary>
	/// Returns a color from green to red based on a current/max ratio.
	/// </summary>
	public static string HpBarColor(float current, float max)
	{
		// A near-zero or negative max reads as empty health. Otherwise 30 of 100, for example,
		// gives 0.3, which is above 0.25 and at most 0.5, so the result is Warning.
		if (max <= 0.01f) return Danger;
		float ratio = Mathf.Clamp01(current / max);
		if (ratio <= 0.25f) return Danger;
		if (ratio <= 0.50f) return Warning;
		return Positive;
	}

	/// <summary>Format a number with at most 1 decimal place, trimming ".0".</summary>
	public static string FormatNumber(float value)
	{
		// Example: 12f gives "12" and 1.5f gives "1.5". The invariant culture always uses a dot as
		// the decimal separator.
		return value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>Format an int using the invariant culture.</summary>
	public static string FormatInt(int value)
	{
		return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>Build a multi-line tooltip from already-styled lines. Empty lines are skipped.</summary>
	public static string JoinLines(params string[] lines)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < lines.Length; i++)
		{
			// Null and empty entries are dropped and newlines go only between kept lines, so an
			// all-empty input yields an empty string.
			if (string.IsNullOrEmpty(lines[i])) continue;
			if (sb.Length > 0) sb.Append('\n');
			sb.Append(lines[i]);
		}
		return sb.ToString();
	}

	private static string Escape(string text)
	{
		if (string.IsNullOrEmpty(text)) return "";
		// Braces become parentheses, so "{x}" reaches the output as "(x)"; null or empty text
		// yields an empty string.
		return text.Replace("{", "(").Replace("}", ")");
	}
}
