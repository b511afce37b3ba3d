/*
 * Runtime record of a single cap: its id, display data, the last potion state it carried, a bent
 * flag, its location, and flags remembering which kinds of potion it has held.
 * RecordPotionStateMemory is the only method that sets those flags, and nothing here resets them,
 * so the memory only grows. Serving code appends customer names and story lines, and
 * GetMemorySummaryText and GetHistoryText turn flags and lines into display text. The class is
 * marked Serializable so its public fields can be saved by Unity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[Serializable]
public class CapInstance
{
    public string id;

    // Ссылка на ScriptableObject-данные крышки.
    // null возможен только для старого временного кода.
    public CapData baseData;

    public string displayName;
    public int baseDurability;

    // Состояние напитка, через который прошла крышка.
    public PotionState storedState;

    // Мягкая форма урона: крышка помята после машины розлива или после серьёзного стресса.
    public bool isBent = false;

    // Оставлено в проекте на будущее. Старые совместимые вызовы не ломаем.
    public bool isOnCollectionBoard = false;

    public CapLocation location;

    // История крышки: какие свойства напитков она уже пережила.
    public bool hasBeenSacred;
    public bool hasBeenCursed;
    public bool hasBeenToxicAny;
    public bool hasBeenToxicMedium;
    public bool hasBeenMaxToxic;
    public bool hasBeenRare;
    public bool hasBeenEpic;
    public bool hasBeenLegendary;
    public bool hasBeenNecromancerSafe;
    public bool hasBeenEnergized;
    public bool hasBeenSleepy;
    public List<string> perfectServedCustomerNames = new List<string>();

    // Произвольные строки истории, оставленные на крышке после событий.
    public List<string> historyLines = new List<string>();

    // Старый конструктор для временных тестов и fallback-кода.
    public CapInstance(string displayName)
    {
        // The "N" format gives 32 hex digits without hyphens. This constructor never calls
        // RecordPotionStateMemory, so all history flags start false.
        id = Guid.NewGuid().ToString("N");
        baseData = null;
        this.displayName = displayName;
        baseDurability = 6;
        storedState = PotionState.Default;
        isBent = false;
        isOnCollectionBoard = false;
        location = CapLocation.Inventory;
    }

    // Основной конструктор: крышка создаётся из ScriptableObject CapData.
    public CapInstance(CapData data)
    {
        id = Guid.NewGuid().ToString("N");
        baseData = data;

        // A null asset falls back to the same defaults the legacy constructor uses, but unlike it
        // still records that default state into memory.
        if (data != null)
        {
            displayName = data.CapName;
            baseDurability = data.BaseDurability;

            // Крышка стартует с состоянием, заданным в ассете,
            // и оно сразу записывается в память.
            storedState = data.CreateStartingPotionState();
        }
        else
        {
            displayName = "Безымянная крышка";
            baseDurability = 6;
            storedState = PotionState.Default;
        }

        isBent = false;
        isOnCollectionBoard = false;
        location = CapLocation.Inventory;

        // Recording the starting state means a cap made from an asset with starting sanctity 1
        // already reports that it was sacred before any bottling.
        RecordPotionStateMemory(storedState);
    }

    public void MarkBent()
    {
        isBent = true;
    }

    public void StraightenForMachineRun()
    {
        isBent = false;
    }

    // Сохраняет уже полученное состояние как постоянную память крышки.
    // Крышка не может вернуться в колоду, поэтому здесь нельзя терять данные.
    public void RecordPotionStateMemory(PotionState state)
    {
        // The clamped state replaces storedState. The toxicity and rarity thresholds are
        // cumulative, so recording toxicity 3 sets all three toxic flags in one call.
        state.ClampValues();
        storedState = state;

        if (state.sanctity > 0)
            hasBeenSacred = true;

        if (state.sanctity < 0)
            hasBeenCursed = true;

        if (state.toxicity >= 1)
            hasBeenToxicAny = true;

        if (state.toxicity >= 2)
            hasBeenToxicMedium = true;

        if (state.toxicity >= 3)
            hasBeenMaxToxic = true;

        if (state.rarity >= 1)
            hasBeenRare = true;

        if (state.rarity >= 2)
            hasBeenEpic = true;

        if (state.rarity >= 3)
            hasBeenLegendary = true;

        if (state.necromancerSafe)
            hasBeenNecromancerSafe = true;

        if (state.energy > 0)
            hasBeenEnergized = true;

        if (state.energy < 0)
            hasBeenSleepy = true;
    }

    // Запоминает клиента, получившего идеальный заказ.
    public void AddPerfectServing(string customerName)
    {
        // Blank names are ignored, but duplicates are kept, so a customer served perfectly twice
        // is listed twice.
        if (string.IsNullOrWhiteSpace(customerName))
            return;

        perfectServedCustomerNames.Add(customerName);
    }

    // Текстовая история заказа.
    public void AddServingHistory(string historyLine)
    {
        if (string.IsNullOrWhiteSpace(historyLine))
            return;

        historyLines.Add(historyLine);
    }

    public string GetMemorySummaryText()
    {
        StringBuilder builder = new StringBuilder();

        AppendMemory(builder, hasBeenSacred, "бывала священной");
        AppendMemory(builder, hasBeenCursed, "бывала проклятой");

        // Each tiered group prints a single line because recording sets lower levels together with
        // higher ones: after toxicity 2, the medium line appears and the plain toxic line is
        // suppressed by the !hasBeenToxicMedium test.
        AppendMemory(builder, hasBeenMaxToxic, "бывала смертельно ядовитой");
        AppendMemory(builder, !hasBeenMaxToxic && hasBeenToxicMedium, "бывала сильно ядовитой");
        AppendMemory(builder, !hasBeenToxicMedium && hasBeenToxicAny, "бывала ядовитой");

        AppendMemory(builder, hasBeenLegendary, "бывала легендарной");
        AppendMemory(builder, !hasBeenLegendary && hasBeenEpic, "бывала эпической");
        AppendMemory(builder, !hasBeenEpic && hasBeenRare, "бывала редкой");

        AppendMemory(builder, hasBeenNecromancerSafe, "подходила некромантам");

        AppendMemory(builder, hasBeenEnergized, "бывала бодрящей");
        AppendMemory(builder, hasBeenSleepy, "бывала сонной");

        // The bent state is mentioned only when no memory flag is set at all.
        if (builder.Length == 0)
        {
            builder.Append(isBent
                ? "Помятая крышка без громкой истории"
                : "Ровная крышка без истории");
        }

        return builder.ToString().TrimEnd();
    }

    public string GetHistoryText(int maxLines = 4)
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine(GetMemorySummaryText());

        if (historyLines != null && historyLines.Count > 0)
        {
            builder.AppendLine();
            builder.AppendLine("Истории:");

            // Lines are shown oldest first because AddServingHistory appends; with six lines and
            // the default of 4, four are printed followed by a note that two more remain.
            int count = Mathf.Min(maxLines, historyLines.Count);
            for (int i = 0; i < count; i++)
            {
                builder.AppendLine("- " + historyLines[i]);
            }

            if (historyLines.Count > count)
                builder.AppendLine($"...и ещё {historyLines.Count - count}");
        }

        return builder.ToString().TrimEnd();
    }

    private void AppendMemory(StringBuilder builder, bool condition, string text)
    {
        if (!condition)
            return;

        // The line break goes between entries rather than after each one, so the summary never
        // ends with a newline.
        if (builder.Length > 0)
            builder.AppendLine();

        builder.Append("✓ " + text);
    }

    public override string ToString()
    {
        string bentText = isBent ? "помятая" : "ровная";

        int historyCount = historyLines != null ? historyLines.Count : 0;
        // The history count takes precedence, so the number of perfect servings appears only for a
        // cap that has no story lines.
        if (historyCount > 0)
            return $"{displayName} ({bentText}, историй: {historyCount})";

        if (perfectServedCustomerNames.Count > 0)
            return $"{displayName} ({bentText}, идеальных заказов: {perfectServedCustomerNames.Count})";

        return $"{displayName} ({bentText})";
    }
}
