/*
 * Turns potion bottles, caps and potion states into readable Russian text for info panels and
 * summaries. Both TryBuild methods return false with an empty title and body for a null item;
 * otherwise they build a multi-line body with a StringBuilder. They share the per-stat wording
 * helpers with the one-line compact form, and each calls ClampValues on the state before
 * describing it.
 */
using System.Text;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public static class ItemInfoTextBuilder
{
    public static bool TryBuildBottleInfo(
        PotionBottleItem bottle,
        out string title,
        out string body
    )
    {
        title = string.Empty;
        body = string.Empty;

        if (bottle == null)
            return false;

        // A blank or whitespace-only name gets a default title.
        title = string.IsNullOrWhiteSpace(bottle.potionName)
            ? "Безымянный флакон"
            : bottle.potionName;

        PotionState state = bottle.potionState;
        // Clamped before the helpers turn the numbers into words.
        state.ClampValues();

        StringBuilder sb = new StringBuilder();

        sb.AppendLine($"Цена: {bottle.baseValue} мон.");
        sb.AppendLine();

        sb.AppendLine("Параметры:");
        sb.AppendLine($"• Святость: {GetSanctityText(state.sanctity)}");
        sb.AppendLine($"• Ядовитость: {GetToxicityText(state.toxicity)}");
        sb.AppendLine($"• Редкость: {GetRarityText(state.rarity)}");
        sb.AppendLine($"• Энергия: {GetEnergyText(state.energy)}");
        sb.AppendLine($"• Для некромантов: {(state.necromancerSafe ? "да" : "нет")}");

        if (!string.IsNullOrWhiteSpace(bottle.description))
        {
            sb.AppendLine();
            sb.AppendLine(bottle.description);
        }

        if (bottle.sourceCap != null)
        {
            sb.AppendLine();
            sb.AppendLine($"Крышка: {bottle.sourceCap.displayName}");
        }

        // TrimEnd drops the trailing newline left by the last AppendLine.
        body = sb.ToString().TrimEnd();
        return true;
    }

    public static bool TryBuildCapInfo(
        CapInstance cap,
        out string title,
        out string body
    )
    {
        title = string.Empty;
        body = string.Empty;

        if (cap == null)
            return false;

        title = string.IsNullOrWhiteSpace(cap.displayName)
            ? "Безымянная крышка"
            : cap.displayName;

        StringBuilder sb = new StringBuilder();

        // Only two conditions are reported: bent or straight.
        sb.AppendLine(cap.isBent ? "Состояние: помятая" : "Состояние: ровная");
        sb.AppendLine($"Где сейчас: {GetCapLocationText(cap.location)}");

        PotionState state = cap.storedState;
        state.ClampValues();

        sb.AppendLine();
        sb.AppendLine("Текущая алхимическая память:");
        sb.AppendLine($"• Святость: {GetSanctityText(state.sanctity)}");
        sb.AppendLine($"• Ядовитость: {GetToxicityText(state.toxicity)}");
        sb.AppendLine($"• Редкость: {GetRarityText(state.rarity)}");
        sb.AppendLine($"• Энергия: {GetEnergyText(state.energy)}");
        sb.AppendLine($"• Для некромантов: {(state.necromancerSafe ? "да" : "нет")}");

        sb.AppendLine();
        sb.AppendLine("Следы истории:");
        // The cap's own summary text is added unchanged under the history heading.
        sb.AppendLine(cap.GetMemorySummaryText());

        // The story section is left out when historyLines is null or empty.
        if (cap.historyLines != null && cap.historyLines.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Истории:");

            // At most five entries are listed; for example, 8 entries show the first five followed
            // by a line counting the remaining 3.
            int count = Mathf.Min(5, cap.historyLines.Count);

            for (int i = 0; i < count; i++)
            {
                sb.AppendLine($"• {cap.historyLines[i]}");
            }

            if (cap.historyLines.Count > count)
            {
                sb.AppendLine($"…и ещё {cap.historyLines.Count - count}");
            }
        }

        body = sb.ToString().TrimEnd();
        return true;
    }

    /// <summary>
    /// Joins the same five descriptions into one comma-separated line, with the necromancer flag
    /// written as a phrase instead of yes or no.
    /// </summary>
    public static string GetPotionStateCompactText(PotionState state)
    {
        state.ClampValues();

        return
            $"{GetSanctityText(state.sanctity)}, " +
            $"{GetToxicityText(state.toxicity)}, " +
            $"{GetRarityText(state.rarity)}, " +
            $"{GetEnergyText(state.energy)}, " +
            $"{(state.necromancerSafe ? "для некромантов" : "обычное для живых")}";
    }

    /// <summary>
    /// Only the sign matters: any positive value reads as holy, any negative value as cursed, and
    /// zero as neutral.
    /// </summary>
    private static string GetSanctityText(int value)
    {
        if (value > 0)
            return "священное";

        if (value < 0)
            return "проклятое";

        return "нейтральное";
    }

    /// <summary>
    /// Levels 0 to 3 have names; any other value, for example 5 or -1, is shown as a numbered
    /// level.
    /// </summary>
    private static string GetToxicityText(int value)
    {
        switch (value)
        {
            case 0:
                return "нет";

            case 1:
                return "слабый яд";

            case 2:
                return "средний яд";

            case 3:
                return "сильный яд";

            default:
                return $"уровень {value}";
        }
    }

    /// <summary>
    /// Uses the same scheme as toxicity, running from common at 0 to legendary at 3, with any other
    /// value shown as a numbered level.
    /// </summary>
    private static string GetRarityText(int value)
    {
        switch (value)
        {
            case 0:
                return "обычное";

            case 1:
                return "редкое";

            case 2:
                return "эпическое";

            case 3:
                return "легендарное";

            default:
                return $"уровень {value}";
        }
    }

    /// <summary>
    /// Like sanctity, this depends only on the sign: positive is invigorating, negative is sleepy,
    /// zero is neutral.
    /// </summary>
    private static string GetEnergyText(int value)
    {
        if (value > 0)
            return "бодрящее";

        if (value < 0)
            return "сонное";

        return "нейтральное";
    }

    /// <summary>
    /// A location with no case falls back to its enum name.
    /// </summary>
    private static string GetCapLocationText(CapLocation location)
    {
        switch (location)
        {
            case CapLocation.Inventory:
                return "в рабочем ящике";

            case CapLocation.InHand:
                return "в руке";

            case CapLocation.InLoader:
                return "в загрузчике";

            case CapLocation.InMachine:
                return "в hex-машине";

            case CapLocation.OnPotionBottle:
                return "на флаконе";

            case CapLocation.OnTable:
                return "на столе";

            default:
                return location.ToString();
        }
    }
}
