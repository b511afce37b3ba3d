/*
 * Identifiers for music tracks, ambience loops and sound effects; each enum has None as its first
 * member, value 0 and the default.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum MusicId
    {
        None,
        MainTheme,
        Workshop,
        ShopOpen,
        Night,
        Menu
    }

    public enum AmbienceId
    {
        None,
        CustomerChatter
    }

    public enum SfxId
    {
        None,

        /// <summary>
        /// Blank lines only group the effects. Values are implicit and run on, so inserting a
        /// member shifts the number of every member after it.
        /// </summary>
        UI_Click,
        Menu_Open,
        Menu_Close,
        Day_Start,
        Shop_Open,
        Shop_Close,

        Cap_Pickup,
        Cap_Return,
        Cap_Load,
        Cap_Unload,
        Cap_HitModule,
        Cap_Bent,

        Module_Pickup,
        Module_Place,
        Module_Buy,

        Machine_Start,
        Bottle_Create,

        Customer_Served,
        Customer_Refused,
        Customer_Positive,
        Customer_Neutral,
        Customer_Negative,

        Coins_Gain,
        Coins_Spend,
        Shop_Buy,
        Shop_Reroll,
        Upgrade_Buy,

        Footstep,
        Item_Drop,
        Item_Impact,
        Machine_Hum,
        Machine_Stop,
    }
}
