/*
 * Enums for the property an order requirement tests and how its value is compared.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum OrderRequirementType
    {
        Color = 0,
        Power = 1,
        Toxicity = 2,
        Muddiness = 3,
        Effect = 4,
        NotOverloaded = 5,

        /// <summary>
        /// Values jump from 5 to 10 here; being explicit, they stay fixed if members are reordered.
        /// </summary>
        Sanctity = 10,
        Rarity = 11,
        Energy = 12,
        NecromancerSafe = 13
    }

    public enum OrderRequirementComparison
    {
        Equal,
        AtLeast,
        AtMost
    }
}
