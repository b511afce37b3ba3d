/*
 * Actions a dialogue choice can carry; None, value 0, is the default.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum DialogueChoiceAction
    {
        None,
        Close,
        SellRailToWholesaler,
        ServeHeldBottleToCustomer,
        RefuseCustomer
    }
}
