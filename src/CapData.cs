/*
 * Inspector asset describing one kind of cap: its id, name, icon, durability and the potion state
 * new caps of this kind start with. CreateStartingPotionState merges the current and legacy
 * starting fields into a fresh state and clamps it; CapInstance's asset constructor calls it and
 * records the result as the cap's first memory.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[CreateAssetMenu(
    menuName = "Hex & Caps/Caps/Cap Data",
    fileName = "CapData_New"
)]
public class CapData : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string id = "common_cap";
    [SerializeField] private string capName = "Обычная крышка";
    [SerializeField] private Sprite icon;

    [Header("Durability")]
    [SerializeField] private int baseDurability = 6;

    [Header("Starting Alchemy")]
    [SerializeField, Range(-1, 1)]
    private int startSanctity = 0;

    [SerializeField, Range(0, 3)]
    private int startToxicity = 0;

    [SerializeField, Range(0, 3)]
    private int startRarity = 0;

    [SerializeField]
    private bool startNecromancerSafe = false;

    [SerializeField, Range(-1, 1)]
    private int startEnergy = 0;

    [Header("Legacy Starting Potion Memory")]
    [SerializeField, Range(-2, 2)]
    private int startColor = 0;

    [SerializeField, Range(0, 3)]
    private int startPower = 0;

    [SerializeField, Range(0, 3)]
    private int legacyStartToxicity = 0;

    [SerializeField, Range(0, 2)]
    private int startMuddiness = 0;

    [SerializeField]
    private PotionEffect startPotionEffect = PotionEffect.None;

    public string Id => id;
    public string CapName => capName;
    public Sprite Icon => icon;
    public int BaseDurability => baseDurability;

    public PotionState CreateStartingPotionState()
    {
        // Toxicity takes the larger of the two toxicity fields, e.g. startToxicity 1 with
        // legacyStartToxicity 3 gives 3, so an asset that only set the old field keeps its value;
        // wasOverloaded always starts false.
        PotionState state = new PotionState
        {
            sanctity = startSanctity,
            toxicity = Mathf.Max(startToxicity, legacyStartToxicity),
            rarity = startRarity,
            necromancerSafe = startNecromancerSafe,
            energy = startEnergy,

            // Старые поля оставлены только чтобы не ломать уже созданные
            // ScriptableObject-ассеты.
            wasOverloaded = false,
            color = startColor,
            power = startPower,
            muddiness = startMuddiness,
            effect = startPotionEffect
        };

        state.ClampValues();
        return state;
    }
}
