/*
 * Holds a potion's alchemy traits as small integer levels and flags, with stepping operations that
 * keep each level in range and text helpers for descriptions. ClampValues is the single
 * normalizer: each level-changing method calls it, and it also recomputes the hidden derived
 * fields color, power and muddiness. Because this is a struct, mutating methods affect only the
 * variable they are called on, and a copy passed elsewhere changes on its own.
 */
using System;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[Serializable]
public struct PotionState
{
    [Header("Hex & Caps Alchemy")]
    [Range(-1, 1)]
    public int sanctity;

    [Range(0, 3)]
    public int toxicity;

    [Range(0, 3)]
    public int rarity;

    public bool necromancerSafe;

    [Range(-1, 1)]
    public int energy;

    public bool wasOverloaded;

    /// <summary>
    /// Color, power and muddiness are overwritten by ClampValues from the other levels, so setting
    /// them directly does not last.
    /// </summary>
    [HideInInspector]
    public int color;

    [HideInInspector]
    public int power;

    [HideInInspector]
    public int muddiness;

    [HideInInspector]
    public PotionEffect effect;

    public static PotionState Default
    {
        get
        {
            return new PotionState
            {
                sanctity = 0,
                toxicity = 0,
                rarity = 0,
                necromancerSafe = false,
                energy = 0,
                wasOverloaded = false,
                color = 0,
                power = 0,
                muddiness = 0,
                effect = PotionEffect.None
            };
        }
    }

    /// <summary>
    /// The ranges match the Range attributes. Derived example: sanctity -1, rarity 2 and energy -1
    /// give color -1, power 2 and muddiness 1; an energy of 0 or 1 gives muddiness 0.
    /// </summary>
    public void ClampValues()
    {
        sanctity = Mathf.Clamp(sanctity, -1, 1);
        toxicity = Mathf.Clamp(toxicity, 0, 3);
        rarity = Mathf.Clamp(rarity, 0, 3);
        energy = Mathf.Clamp(energy, -1, 1);

        color = sanctity;
        power = rarity;
        muddiness = energy < 0 ? 1 : 0;
    }

    public void Sanctify()
    {
        if (sanctity < 1)
        {
            sanctity++;
        }

        ClampValues();
    }

    public void Curse()
    {
        if (sanctity > -1)
        {
            sanctity--;
        }

        ClampValues();
    }

    /// <summary>
    /// Negative amounts count as 0 and the excess is cut at 3; for example, toxicity 2 plus 5
    /// becomes 3.
    /// </summary>
    public void AddToxicity(int amount = 1)
    {
        toxicity += Mathf.Max(0, amount);
        ClampValues();
    }

    public void Purify()
    {
        toxicity = 0;
        ClampValues();
    }

    /// <summary>
    /// Cycles 0, 1, 2, 3, 0 instead of stopping at the top.
    /// </summary>
    public void IncreaseRarityLoop()
    {
        rarity++;

        if (rarity > 3)
        {
            rarity = 0;
        }

        ClampValues();
    }

    /// <summary>
    /// Does not call ClampValues, since no level or derived field changes.
    /// </summary>
    public void ToggleNecromancerSafe()
    {
        necromancerSafe = !necromancerSafe;
    }

    public void Energize()
    {
        if (energy < 1)
        {
            energy++;
        }

        ClampValues();
    }

    public void Sedate()
    {
        if (energy > -1)
        {
            energy--;
        }

        ClampValues();
    }

    /// <summary>
    /// Clamps on its own, so the value is in range even if ClampValues has not run.
    /// </summary>
    public int GetRarityBonus()
    {
        return Mathf.Clamp(rarity, 0, 3);
    }

    public int GetBaseBottleValue()
    {
        return 1 + GetRarityBonus();
    }

    /// <summary>
    /// Values outside the named cases fall to the default text; the other text helpers behave the
    /// same way.
    /// </summary>
    public string GetSanctityText()
    {
        switch (sanctity)
        {
            case -1:
                return "проклятое";

            case 1:
                return "священное";

            default:
                return "нейтральное";
        }
    }

    public string GetToxicityText()
    {
        switch (toxicity)
        {
            case 1:
                return "слабый яд";

            case 2:
                return "средний яд";

            case 3:
                return "сильный яд";

            default:
                return "чистое";
        }
    }

    public string GetRarityText()
    {
        switch (rarity)
        {
            case 1:
                return "редкое";

            case 2:
                return "эпическое";

            case 3:
                return "легендарное";

            default:
                return "обычное";
        }
    }

    public string GetEnergyText()
    {
        switch (energy)
        {
            case -1:
                return "сонное";

            case 1:
                return "бодрящее";

            default:
                return "нейтральное";
        }
    }

    public string GetShortDescription()
    {
        string safeText = necromancerSafe ? "да" : "нет";

        return
            "Святость: " + GetSanctityText() + "\n" +
            "Ядовитость: " + GetToxicityText() + "\n" +
            "Редкость: " + GetRarityText() + "\n" +
            "Энергия: " + GetEnergyText() + "\n" +
            "Для некромантов: " + safeText;
    }

    public override string ToString()
    {
        return
            $"Sanctity: {sanctity}, " +
            $"Toxicity: {toxicity}, " +
            $"Rarity: {rarity}, " +
            $"NecromancerSafe: {necromancerSafe}, " +
            $"Energy: {energy}, " +
            $"Overloaded: {wasOverloaded}";
    }
}
