/*
 * Holds a hex cell's grid coordinates, its rotation counted in sixty-degree steps, and the
 * HexSocket components found on it and its children, and returns a socket by index.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class HexCell : MonoBehaviour
{
    [Header("Identity")]
    [SerializeField] private int row;
    [SerializeField] private int column;

    [Header("Rotation")]
    [SerializeField][Range(0, 5)] private int rotationSteps = 0;

    [Header("Sockets")]
    [SerializeField] private List<HexSocket> sockets = new List<HexSocket>();

    public int Row => row;
    public int Column => column;
    public int RotationSteps => rotationSteps;

    public IReadOnlyList<HexSocket> Sockets => sockets;

    private void Awake()
    {
        AutoCollectSockets();
    }

    private void OnValidate()
    {
        AutoCollectSockets();
    }

    public void SetCoordinates(int row, int column)
    {
        this.row = row;
        this.column = column;
    }

    /// <summary>
    /// Returns the first socket with that index, or null if none matches.
    /// </summary>
    public HexSocket GetSocket(SocketIndex index)
    {
        for (int i = 0; i < sockets.Count; i++)
        {
            if (sockets[i] != null && sockets[i].Index == index)
                return sockets[i];
        }

        return null;
    }

    public void RotateClockwise()
    {
        rotationSteps++;

        if (rotationSteps > 5)
            rotationSteps = 0;

        transform.Rotate(0f, 0f, -60f, Space.Self);

        Debug.Log($"Сота повернулась. RotationSteps: {rotationSteps}", this);
    }

    /// <summary>
    /// Replaces the list with every HexSocket on this object and its children, inactive ones
    /// included, so manual edits to the list are overwritten in Awake and OnValidate.
    /// </summary>
    private void AutoCollectSockets()
    {
        sockets.Clear();
        GetComponentsInChildren(true, sockets);
    }
}
