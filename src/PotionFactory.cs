/*
 * Turns a PotionState into a bottle item. The state is clamped first, then a two-word name, a
 * descriptive sentence and a base value are derived from color, power, toxicity, muddiness, effect
 * and the overload flag. The prefix and the noun of the name come from separate first-match chains
 * with different priorities, so the two words can reflect different stats.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class PotionFactory : MonoBehaviour
{
    public PotionBottleItem CreateBottle(CapInstance sourceCap, PotionState state)
    {
        // Clamping runs before any text or value is derived, so every lookup below sees only
        // clamped values.
        state.ClampValues();

        string name = GenerateName(state);
        string description = GenerateDescription(state);
        int baseValue = CalculateBaseValue(state);

        return new PotionBottleItem(sourceCap, state, name, description, baseValue);
    }

    private string GenerateName(PotionState state)
    {
        string prefix = GetPrefix(state);
        string noun = GetNoun(state);

        return prefix + " " + noun;
    }

    private string GetPrefix(PotionState state)
    {
        // Order sets priority: overload beats every effect, and effects beat stat thresholds.
        // Chaos has no prefix of its own, so it falls through to the stat checks.
        if (state.wasOverloaded)
        {
            return "Треснувший";
        }

        if (state.effect == PotionEffect.Poison)
        {
            return "Ядовитый";
        }

        if (state.effect == PotionEffect.Shadow)
        {
            return "Теневой";
        }

        if (state.effect == PotionEffect.Rage)
        {
            return "Яростный";
        }

        if (state.effect == PotionEffect.Sleep)
        {
            return "Сонный";
        }

        if (state.toxicity >= 2)
        {
            return "Едкий";
        }

        if (state.power >= 2)
        {
            return "Костяной";
        }

        if (state.color >= 1)
        {
            return "Тёмный";
        }

        if (state.color <= -1)
        {
            return "Лунный";
        }

        if (state.muddiness >= 1)
        {
            return "Болотный";
        }

        return "Серый";
    }

    private string GetNoun(PotionState state)
    {
        // Only Chaos picks the noun by effect. Power is tested before toxicity here, the reverse
        // of GetPrefix: with no effect, power 2 and toxicity 2 give the toxicity prefix with the
        // power noun.
        if (state.effect == PotionEffect.Chaos)
        {
            return "Хаос";
        }

        if (state.power >= 2)
        {
            return "Катализатор";
        }

        if (state.toxicity >= 2)
        {
            return "Шёпот";
        }

        if (state.muddiness >= 1)
        {
            return "Отвар";
        }

        if (state.color <= -1)
        {
            return "Слеза";
        }

        return "Флакон";
    }

    private string GenerateDescription(PotionState state)
    {
        string colorText;

        // Every value at or below -2 is handled here, and any value of 2 or more reaches the
        // default case.
        if (state.color <= -2)
        {
            colorText = "очень светлое";
        }
        else
        {
            switch (state.color)
            {
                case -1:
                    colorText = "светлое";
                    break;
                case 0:
                    colorText = "обычное";
                    break;
                case 1:
                    colorText = "тёмное";
                    break;
                default:
                    colorText = "почти чёрное";
                    break;
            }
        }

        string powerText;

        switch (state.power)
        {
            case 0:
                powerText = "слабое";
                break;
            case 1:
                powerText = "обычной силы";
                break;
            case 2:
                powerText = "мощное";
                break;
            // Any power other than 0, 1 or 2 takes this text.
            default:
                powerText = "чудовищно сильное";
                break;
        }

        string toxicityText;

        switch (state.toxicity)
        {
            case 0:
                toxicityText = "мягкое";
                break;
            case 1:
                toxicityText = "едкое";
                break;
            case 2:
                toxicityText = "ядовитое";
                break;
            default:
                toxicityText = "смертельно-едкое";
                break;
        }

        string muddinessText;

        switch (state.muddiness)
        {
            case 0:
                muddinessText = "чистое";
                break;
            case 1:
                muddinessText = "мутное";
                break;
            default:
                muddinessText = "грязное";
                break;
        }

        // Concatenating the enum inserts its identifier name into the player-facing text.
        string effectText = state.effect == PotionEffect.None
            ? "без явного магического эффекта"
            : "с эффектом " + state.effect;

        if (state.wasOverloaded)
        {
            return colorText + ", " + powerText + ", " + toxicityText + ", " + muddinessText +
                   " зелье, " + effectText + ". Стекло слегка дрожит от перегруза.";
        }

        return colorText + ", " + powerText + ", " + toxicityText + ", " + muddinessText +
               " зелье, " + effectText + ".";
    }

    private int CalculateBaseValue(PotionState state)
    {
        // Example: color -2, power 1, toxicity 0, muddiness 1, an effect set, no overload gives
        // 1+2+1+0+1+2 = 7.
        int value = 1;

        value += Mathf.Abs(state.color);
        value += state.power;
        value += state.toxicity;
        value += state.muddiness;

        if (state.effect != PotionEffect.None)
        {
            value += 2;
        }

        if (state.wasOverloaded)
        {
            // Overload costs 2 but never goes below 1: a value of 7 becomes 5, and a value of 2
            // becomes 1.
            value = Mathf.Max(1, value - 2);
        }

        return value;
    }
}
