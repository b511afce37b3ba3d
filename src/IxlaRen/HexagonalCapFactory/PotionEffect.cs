/*
 * Effects a potion can carry, with None as the default value 0.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum PotionEffect
    {
        None,
        Sleep,
        Rage,
        Poison,
        Shadow,
        Chaos,
        Glow
    }
}
