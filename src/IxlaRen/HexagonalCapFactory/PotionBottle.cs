/*
 * States of a potion bottle and of a rail slot; each enum's default is its first member.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum PotionBottleState
    {
        WaitingInBottlingQueue,
        OnRail,
        HeldFromRail,
        ServedToCustomer,
        SoldToWholesaler
    }

    public enum PotionRailSlotState
    {
        Empty,
        Occupied,
        ReservedByHeldBottle
    }
}
