/*
 * Enums naming day-cycle actions and the phases of a day, with MorningPrep as the default phase,
 * value 0.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum DayActionType
    {
        OpenShop,
        CloseShop,
        StartNextDay,
        ToggleShopOpenClose
    }

    public enum DayPhase
    {
        MorningPrep,
        MachineRunning,
        ReadyToOpen,
        ShopOpen,
        DayWrapUp
    }
}
