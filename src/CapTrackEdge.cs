/*
 * Connects a from node to a to node and builds the world-space polyline a cap follows along the
 * connection. CapSimulator reads ToNode to advance the route and BuildWorldPath to animate each
 * step.
 */
using System.Collections.Generic;
using UnityEngine;

public class CapTrackEdge : MonoBehaviour
{
    [Header("Nodes")]
    [SerializeField] private CapTrackNode fromNode;
    [SerializeField] private CapTrackNode toNode;

    [Header("Animation Path")]
    [Tooltip("Промежуточные точки пути. From и To добавляются автоматически.")]
    [SerializeField] private List<Transform> pathPoints = new List<Transform>();

    [Header("Editor Gizmos")]
    [SerializeField] private bool drawGizmos = true;
    [SerializeField] private bool drawDirectionArrows = true;
    [SerializeField] private Color lineColor = Color.red;
    [SerializeField] private Color arrowColor = new Color(1f, 0.75f, 0f);
    [SerializeField] private Color pointColor = Color.yellow;
    [SerializeField] private float pointRadius = 0.04f;
    [SerializeField] private float arrowSize = 0.12f;
    [SerializeField, Range(10f, 80f)] private float arrowAngle = 35f;

    [Tooltip("Нормаль плоскости, в которой рисуется стрелка. Для нашей вертикальной hex-стены обычно Z = 1.")]
    [SerializeField] private Vector3 arrowPlaneNormal = Vector3.forward;

    [SerializeField] private bool drawEdgeName = false;

    public CapTrackNode FromNode => fromNode;
    public CapTrackNode ToNode => toNode;
    /// <summary>
    /// An edge without a target node is treated as leading out of the machine.
    /// </summary>
    public bool IsExitEdge => toNode == null || toNode.IsExit;

    /// <summary>
    /// Replaces both endpoints, overwriting any inspector assignment.
    /// </summary>
    public void Initialize(CapTrackNode from, CapTrackNode to)
    {
        fromNode = from;
        toNode = to;
    }

    /// <summary>
    /// The path starts at the from node's hit position, or at the edge's own position if there is
    /// no from node. It adds the intermediate points in list order, skipping null entries, and ends
    /// at the to node's hit position. Without a to node and with no intermediate points, a point
    /// one world unit below the edge is appended, so the path always has at least two points.
    /// </summary>
    public List<Vector3> BuildWorldPath()
    {
        List<Vector3> points = new List<Vector3>();

        if (fromNode != null)
        {
            points.Add(fromNode.HitWorldPosition);
        }
        else
        {
            points.Add(transform.position);
        }

        for (int i = 0; i < pathPoints.Count; i++)
        {
            if (pathPoints[i] != null)
            {
                points.Add(pathPoints[i].position);
            }
        }

        if (toNode != null)
        {
            points.Add(toNode.HitWorldPosition);
        }
        else if (points.Count == 1)
        {
            points.Add(transform.position + Vector3.down);
        }

        return points;
    }
}
