/*
 * Holds one routing table for a track node: an optional incoming edge to match on and up to six
 * outgoing edges, all serialized so they can be set in the Inspector or through SetEdges.
 * ChooseEdge turns a steering action into an edge. Left, right and up use their own edge and fall
 * back to the default edge with a warning. Every other action, both orbits included, takes the
 * base choice: the default edge, otherwise left or right.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[System.Serializable]
public class CapTrackRouteRule
{
    [Header("Incoming")]
    [SerializeField] private CapTrackEdge incomingEdge;

    [Header("Base")]
    [SerializeField] private CapTrackEdge defaultEdge;
    [Header("50/50 Galton Choice")]
    [SerializeField] private CapTrackEdge leftEdge;
    [SerializeField] private CapTrackEdge rightEdge;

    [Header("Directed Choices")]
    [SerializeField] private CapTrackEdge upEdge;
    [SerializeField] private CapTrackEdge clockwiseEdge;
    [SerializeField] private CapTrackEdge counterClockwiseEdge;

    public CapTrackEdge IncomingEdge => incomingEdge;
    public CapTrackEdge DefaultEdge => defaultEdge;
    public CapTrackEdge LeftEdge => leftEdge;
    public CapTrackEdge RightEdge => rightEdge;
    public CapTrackEdge UpEdge => upEdge;
    public CapTrackEdge ClockwiseEdge => clockwiseEdge;
    public CapTrackEdge CounterClockwiseEdge => counterClockwiseEdge;

    public bool MatchesIncoming(CapTrackEdge edge)
    {
        return incomingEdge != null && incomingEdge == edge;
    }

    public void SetIncomingEdge(CapTrackEdge edge)
    {
        incomingEdge = edge;
    }

    /// <summary>
    /// Overwrites all six edges, nulls included; the incoming edge is left as it is.
    /// </summary>
    public void SetEdges(
        CapTrackEdge newDefaultEdge,
        CapTrackEdge newLeftEdge,
        CapTrackEdge newRightEdge,
        CapTrackEdge newUpEdge,
        CapTrackEdge newClockwiseEdge,
        CapTrackEdge newCounterClockwiseEdge
    )
    {
        defaultEdge = newDefaultEdge;
        leftEdge = newLeftEdge;
        rightEdge = newRightEdge;
        upEdge = newUpEdge;
        clockwiseEdge = newClockwiseEdge;
        counterClockwiseEdge = newCounterClockwiseEdge;
    }

    public bool HasAnyOutgoingEdge()
    {
        return defaultEdge != null
               || leftEdge != null
               || rightEdge != null
               || upEdge != null
               || clockwiseEdge != null
               || counterClockwiseEdge != null;
    }

    /// <summary>
    /// The clockwise and counter-clockwise edges are not read here, so both orbit actions resolve
    /// like Keep.
    /// </summary>
    public CapTrackEdge ChooseEdge(CapSteeringAction action)
    {
        switch (action)
        {
            case CapSteeringAction.SteerLeft:
                return ChooseDirectedEdge(leftEdge, "Left");

            case CapSteeringAction.SteerRight:
                return ChooseDirectedEdge(rightEdge, "Right");

            case CapSteeringAction.BounceUp:
                return ChooseDirectedEdge(upEdge, "Up");

            case CapSteeringAction.Keep:
                return ChooseBaseEdge();

            case CapSteeringAction.OrbitClockwise:
            case CapSteeringAction.OrbitCounterClockwise:
                return ChooseBaseEdge();

            default:
                return ChooseBaseEdge();
        }
    }


    /// <summary>
    /// Only the default edge is tried as a substitute; the other directed edges are not.
    /// directionName is used only in the warning text.
    /// </summary>
    private CapTrackEdge ChooseDirectedEdge(CapTrackEdge directedEdge, string directionName)
    {
        if (directedEdge != null)
            return directedEdge;

        if (defaultEdge != null)
        {
            Debug.LogWarning(
                $"CapTrackRouteRule: направляющий модуль просит '{directionName}', но соответствующий edge не назначен. Использую Default Edge."
            );
            return defaultEdge;
        }

        Debug.LogWarning(
            $"CapTrackRouteRule: направляющий модуль просит '{directionName}', но соответствующий edge не назначен, и Default Edge тоже пустой."
        );

        return null;
    }

    /// <summary>
    /// Returns null when the default, left and right edges are all unset, even if up or the orbit
    /// edges are set.
    /// </summary>
    private CapTrackEdge ChooseBaseEdge()
    {
        if (defaultEdge != null)
            return defaultEdge;

        bool hasLeft = leftEdge != null;
        bool hasRight = rightEdge != null;

        if (hasLeft && hasRight)
        {
            // Random.value lies in [0,1], so left is chosen on values below 0.5 and right
            // otherwise, about an even split.
            return Random.value < 0.5f ? leftEdge : rightEdge;
        }

        if (hasLeft)
            return leftEdge;

        if (hasRight)
            return rightEdge;

        return null;
    }
}
