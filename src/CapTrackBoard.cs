/*
 * Holds a cap track graph built from child CapTrackNode and CapTrackEdge components, and answers
 * CapSimulator's queries about entry, edge choice and fallback exit points. The lists are rebuilt
 * in Awake and whenever the inspector changes. An entry node is picked automatically if none was
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapTrackBoard : MonoBehaviour
{
    [Header("Nodes / Edges")]
    [SerializeField] private List<CapTrackNode> nodes = new List<CapTrackNode>();
    [SerializeField] private List<CapTrackEdge> edges = new List<CapTrackEdge>();

    [Header("Entry")]
    [SerializeField] private CapTrackNode entryNode;

    [Header("Simulation")]
    [SerializeField] private int maxStepsPerCap = 32;
    [SerializeField] private float emergencyExitDistance = 0.8f;

    public CapTrackNode EntryNode => entryNode;
    /// <summary>
    /// A limit of 0 or below still allows one step.
    /// </summary>
    public int MaxStepsPerCap => Mathf.Max(1, maxStepsPerCap);

    private void Awake()
    {
        CollectFromChildren();
    }

    private void OnValidate()
    {
        CollectFromChildren();
    }

    [ContextMenu("Collect From Children")]
    public void CollectFromChildren()
    {
        if (nodes == null)
        {
            nodes = new List<CapTrackNode>();
        }

        if (edges == null)
        {
            edges = new List<CapTrackEdge>();
        }

        // Rebuilt from scratch on each call, including inactive children.
        nodes.Clear();
        edges.Clear();

        GetComponentsInChildren(true, nodes);
        GetComponentsInChildren(true, edges);

        // An assigned entry node is kept. Otherwise the first child in hierarchy order with
        // IsEntry becomes the entry node.
        if (entryNode == null)
        {
            TryAssignEntryNode();
        }
    }

    private void TryAssignEntryNode()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] != null && nodes[i].IsEntry)
            {
                entryNode = nodes[i];
                return;
            }
        }
    }

    /// <summary>
    /// Only the entry node is checked, not the edges or exits.
    /// </summary>
    public bool HasValidBoard()
    {
        return entryNode != null;
    }

    public string GetBoardDescription()
    {
        if (entryNode == null)
        {
            return "Нет Entry Node";
        }

        return $"Entry: {entryNode.name}, Nodes: {nodes.Count}, Edges: {edges.Count}";
    }

    /// <summary>
    /// Returns false with a null edge for a null or exit node. Otherwise the choice is delegated to
    /// the node.
    /// </summary>
    public bool TryChooseNextEdge(
        CapTrackNode currentNode,
        CapTrackEdge incomingEdge,
        CapSteeringAction steeringAction,
        out CapTrackEdge nextEdge)
    {
        nextEdge = null;

        if (currentNode == null)
        {
            return false;
        }

        if (currentNode.IsExit)
        {
            return false;
        }

        nextEdge = currentNode.ChooseNextEdge(incomingEdge, steeringAction);
        return nextEdge != null;
    }

    public Vector3 GetEmergencyExitPosition(CapTrackNode node)
    {
        if (node == null)
        {
            return transform.position;
        }

        // The point lies emergencyExitDistance along the board's local down from the node's hit
        // position, for example 0.8 units below it.
        return node.HitWorldPosition + transform.TransformDirection(Vector3.down) * emergencyExitDistance;
    }
}
