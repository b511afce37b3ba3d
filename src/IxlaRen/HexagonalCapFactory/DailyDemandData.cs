/*
 * Enums naming daily demand metrics, bingo bonus kinds and upgrade kinds.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum DailyDemandMetric
    {
        TotalOrders,
        Sacred,
        Cursed,
        ToxicAny,
        ToxicMedium,
        ToxicStrong,
        RarePlus,
        EpicPlus,
        Legendary,
        Energizing,
        Sleepy,
        NecromancerSafe
    }

    public enum BingoBonusType
    {
        /// <summary>
        /// Values are explicit and spaced by ten, so reordering members keeps each number; None at
        /// 0 is the default.
        /// </summary>
        None = 0,
        ToxicPotionsValuePlus2 = 10,
        LegendaryPotionsValuePlus4 = 20,
        SleepyPotionsValuePlus2 = 30,
        ShopDiscountMinus1 = 40,
        CursedPotionsValuePlus2 = 50,
        NecromancerSafeForUndeadValuePlus2 = 60,
        WholesalerReturnsOneCap = 70,
        StrongPoisonValuePlus3 = 80
    }

    public enum UpgradeType
    {
        DailyCaps,
        RailSlot,
        CustomerWave,
        ModuleShopSlot,
        BottleStorageSlot
    }
}
