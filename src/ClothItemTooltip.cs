/*
 * Builds rich-text tooltip strings for wardrobe cloth items out of TooltipStyle pieces. Build
 * writes a title from the slot name and cloth id, then a colored line and a tier hint for each
 * positive affix roll, then optional admin rows. BuildFromGainMetadata deserializes JSON metadata
 * into an item and, if that yields nothing, builds a legacy item from the fallback cloth id before
 * handing off to Build. Affix line colors come from a fixed value ladder.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>Rich rare-cloth tooltips (affixes).</summary>
public static class ClothItemTooltip {
    /// <summary>
    /// A null item gives only the "Empty slot" hint. includeAdminMeta adds rows for the cloth id
    /// and chest level, plus the UUID when there is one.
    /// </summary>
    public static string Build(EnumClothType clothType, SkWardrobeItem item, bool includeAdminMeta = false) {
        if (item == null) {
            return TooltipStyle.Hint("Empty slot");
        }

        string slotLabel = ClothSlotDisplayName(clothType);
        List<string> lines = new List<string>();
        lines.Add(TooltipStyle.TitleLine(string.Format("{0} #{1}", slotLabel, item.ClothId)));

        if (item.HasAffixes) {
            lines.Add(TooltipStyle.Tag("Bonus", "#7EC8FF"));
            foreach (SkClothAffixRoll roll in item.Affixes) {
                // Null rolls, rolls of zero or less, and rolls whose formatted text is empty are
                // all skipped. The "Bonus" tag and the "Equipped" hint are still added even when
                // every roll is filtered out.
                if (roll == null || roll.ValuePercent <= 0) {
                    continue;
                }

                string line = ClothAffixCatalog.FormatPlainLine(roll);
                if (string.IsNullOrEmpty(line)) {
                    continue;
                }

                string tierLabel = ClothAffixCatalog.GetValueTierLabel(roll.ValuePercent);
                string lineColor = AffixValueColor(roll.ValuePercent);
                lines.Add(TooltipStyle.BoldColored(line, lineColor));
                lines.Add(TooltipStyle.Hint(tierLabel));
            }

            lines.Add(TooltipStyle.Hint("Equipped → bonus active."));
        } else {
            lines.Add(TooltipStyle.Hint("No rare bonus on this piece."));
        }

        if (includeAdminMeta) {
            int chestLevel = CommonSettings.getLevelForChestCloth(clothType, item.ClothId);
            lines.Add(TooltipStyle.Row("Cloth ID", TooltipStyle.FormatInt(item.ClothId), "#F2F4F8"));
            lines.Add(TooltipStyle.Row("Chest lvl", TooltipStyle.FormatInt(chestLevel), "#F2F4F8"));
            if (!string.IsNullOrEmpty(item.Uuid)) {
                lines.Add(TooltipStyle.Hint(item.Uuid));
            }
        }

        return TooltipStyle.JoinLines(lines.ToArray());
    }

    public static string BuildFromGainMetadata(EnumClothType clothType, string metadataJson, int clothIdFallback) {
        SkWardrobeItem item = TryParseItem(metadataJson);
        if (item == null) {
            // This path is taken when the metadata is blank or fails to parse, so a tooltip is
            // always built.
            item = SkWardrobeItem.FromLegacyUnlock(clothIdFallback, SvWardrobe.EnumClothTypeToDb(clothType));
        }

        return Build(clothType, item, false);
    }

    public static SkWardrobeItem TryParseItem(string metadataJson) {
        if (string.IsNullOrWhiteSpace(metadataJson)) {
            return null;
        }

        // Any exception from deserialization is caught and turned into null, so malformed JSON
        // leads to the legacy fallback in BuildFromGainMetadata.
        try {
            return JsonConvert.DeserializeObject<SkWardrobeItem>(metadataJson);
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Thresholds are tested from highest to lowest: 5 or more is blue, 4 is green, 3 is orange,
    /// and anything lower is light grey. For example, 4 fails the first test and passes the second,
    /// giving green.
    /// </summary>
    private static string AffixValueColor(int valuePercent) {
        if (valuePercent >= 5) {
            return "#7EC8FF";
        }

        if (valuePercent >= 4) {
            return "#7DDB8A";
        }

        if (valuePercent >= 3) {
            return "#FFB454";
        }

        return "#F2F4F8";
    }

    /// <summary>
    /// Left and right gloves share the label "Gloves", and both shoes share "Shoes". Any type not
    /// listed falls back to "Cloth".
    /// </summary>
    private static string ClothSlotDisplayName(EnumClothType clothType) {
        switch (clothType) {
            case EnumClothType.HAT:
                return "Hat";
            case EnumClothType.HAIRCUP:
                return "Hair";
            case EnumClothType.GLASSES:
                return "Glasses";
            case EnumClothType.CAPE:
                return "Cape";
            case EnumClothType.TSHIRT:
                return "Shirt";
            case EnumClothType.RIGHT_GLOVE:
            case EnumClothType.LEFT_GLOVE:
                return "Gloves";
            case EnumClothType.PANTS:
                return "Pants";
            case EnumClothType.RIGHT_SHOE:
            case EnumClothType.LEFT_SHOE:
                return "Shoes";
            case EnumClothType.TATTOO_FACE:
                return "Tattoo";
            case EnumClothType.SKIN_COLOR:
                return "Skin";
            default:
                return "Cloth";
        }
    }
}
