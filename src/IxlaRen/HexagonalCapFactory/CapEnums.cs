/*
 * Enums for hexagonal cell sockets, cap track nodes, movement and steering choices, exit reasons
 * and where a cap currently sits.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum SocketIndex
    {
        /// <summary>
        /// Sockets run 0 to 5 from Top round to UpperLeft, so opposite sides differ by 3, e.g. Top
        /// 0 and Bottom 3.
        /// </summary>
        Top = 0,
        UpperRight = 1,
        LowerRight = 2,
        Bottom = 3,
        LowerLeft = 4,
        UpperLeft = 5
    }

    public enum CapTrackNodeType
    {
        Entry,
        Trigger,
        Guard,
        Exit
    }

    public enum CapTravelDirection
    {
        /// <summary>
        /// These explicit values equal the implicit values of the first four CapMoveDirection
        /// members, so casting between the two enums keeps same-named members.
        /// </summary>
        DownLeft = 0,
        DownRight = 1,
        UpLeft = 2,
        UpRight = 3
    }

    public enum CapMoveDirection
    {
        DownLeft,
        DownRight,
        UpLeft,
        UpRight,
        ClockwiseAroundCell,
        CounterClockwiseAroundCell
    }

    public enum CapSteeringAction
    {
        Keep,
        SteerLeft,
        SteerRight,
        BounceUp,
        OrbitClockwise,
        OrbitCounterClockwise,
    }

    public enum HexExitReason
    {
        None,
        ExitedMachine,
        MaxStepsReached,
        NoEntrySocket,
        NoValidWall,
        MissingRoute
    }

    public enum CapLocation
    {
        Inventory,
        InHand,
        InLoader,
        InMachine,
        OnPotionBottle,
        OnTable,
        OnCollectionBoard,
        GoneWithWholesaler
    }

}
