/*
 * What the player's hand holds; Empty, value 0, is the default.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum PlayerHandState
    {
        Empty,
        HoldingCapStack,
        HoldingModule,
        HoldingPotionBottle
    }
}
