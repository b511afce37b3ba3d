/*
 * Enums for tutorial step ids and the eight lines of a three-by-three collection board.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum TutorialStepId
    {
        None = 0,

        /// <summary>
        /// Step ids rise by ten in step order, and Finished at 1000 is higher than every step.
        /// </summary>
        Intro = 10,
        CheckDemandForecast = 20,
        PrepareModules = 30,
        UseShop = 40,
        TakeCap = 50,
        LoadCap = 60,
        StartMachine = 70,
        TakeBottle = 80,
        OpenShop = 90,
        TalkToCustomer = 100,
        ServeCustomer = 110,
        SellToWholesaler = 120,
        StartNextDay = 130,
        CollectReturnedCap = 140,
        PlaceCapOnCollectionBoard = 150,

        Finished = 1000
    }

    public enum CollectionBoardLineType
    {
        Row0,
        Row1,
        Row2,
        Column0,
        Column1,
        Column2,
        MainDiagonal,
        AntiDiagonal
    }
}
