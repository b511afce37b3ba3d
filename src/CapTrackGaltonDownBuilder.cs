/*
 * Links hand-assigned node lists into a downward Galton board: an entry edge to the first node of
 * row 0, two edges from each node to the nodes below it, and exit edges from the last row. Rows
 * are read by list index rather than by node name, and the outermost side routes of a row can
 * detour through an optional guard node. CreateEdge makes each edge under the generated root and
 * reuses it by name within one build. BuildDownwardGaltonRoutes validates, clears the edge cache,
 * prepares the root, removes old edges, builds the entry and the rows, then refreshes the board.
 */
using System.Collections.Generic;
using UnityEngine;

public class CapTrackGaltonDownBuilder : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CapTrackBoard board;
    [SerializeField] private CapTrackNode entryNode;

    /// <summary>
    /// Node i of row r routes left to rows[r+1].nodes[i] and right to rows[r+1].nodes[i+1], so each
    /// row needs at least one more node than the row above it.
    /// </summary>
    [Header("Rows")]
    [Tooltip("Row 0 = 1 node, Row 1 = 2 nodes, Row 2 = 3 nodes и так далее.")]
    [SerializeField] private List<CapTrackNodeRow> rows = new List<CapTrackNodeRow>();

    /// <summary>
    /// Indexed by row; a missing or short entry makes that row's first node link straight down
    /// instead of going through a guard.
    /// </summary>
    [Header("Outer Guards")]
    [Tooltip("Левые синие ограничители по рядам. Можно оставить меньше, если каких-то нет.")]
    [SerializeField] private List<CapTrackNode> leftGuards = new List<CapTrackNode>();

    /// <summary>
    /// Works the same way for the last node of each row on the right side.
    /// </summary>
    [Tooltip("Правые синие ограничители по рядам. Можно оставить меньше, если каких-то нет.")]
    [SerializeField] private List<CapTrackNode> rightGuards = new List<CapTrackNode>();

    /// <summary>
    /// Node i of the last row exits to exits[i] and exits[i+1], so a last row of 3 nodes uses exits
    /// 0 to 3.
    /// </summary>
    [Header("Bottom Exits")]
    [Tooltip("Нижние выходы. Обычно на один больше, чем нод в последнем ряду.")]
    [SerializeField] private List<CapTrackNode> exits = new List<CapTrackNode>();

    [Header("Generated Edges")]
    [SerializeField] private Transform generatedEdgesRoot;
    /// <summary>
    /// DeleteGeneratedEdges removes only root children whose names start with this.
    /// </summary>
    [SerializeField] private string generatedPrefix = "AUTO_";
    [SerializeField] private bool deletePreviouslyGeneratedEdges = true;

    /// <summary>
    /// Maps edge name to edge for the current build and is cleared at the start of each build.
    /// </summary>
    private readonly Dictionary<string, CapTrackEdge> createdEdges = new Dictionary<string, CapTrackEdge>();

    [ContextMenu("Build Downward Galton Routes")]
    public void BuildDownwardGaltonRoutes()
    {
        if (!ValidateInput())
        {
            return;
        }

        createdEdges.Clear();

        if (generatedEdgesRoot == null)
        {
            generatedEdgesRoot = CreateGeneratedRoot();
        }

        if (deletePreviouslyGeneratedEdges)
        {
            DeleteGeneratedEdges();
        }

        BuildEntryRoute();
        BuildRows();

        if (board != null)
        {
            board.CollectFromChildren();
        }

        Debug.Log("CapTrackGaltonDownBuilder: downward Galton routes built.", this);
    }

    /// <summary>
    /// Rejects a null or empty row list, a row 0 without a first node, and any null row or node
    /// slot; an empty exit list only warns. Guard lists are not checked, because GetSafe tolerates
    /// gaps.
    /// </summary>
    private bool ValidateInput()
    {
        if (entryNode == null)
        {
            Debug.LogError("Builder: Entry Node не назначен.", this);
            return false;
        }

        if (rows == null || rows.Count == 0)
        {
            Debug.LogError("Builder: Rows пустой.", this);
            return false;
        }

        if (rows[0] == null || rows[0].nodes == null || rows[0].nodes.Count == 0 || rows[0].nodes[0] == null)
        {
            Debug.LogError("Builder: Row 0 должен иметь хотя бы одну node.", this);
            return false;
        }

        for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
        {
            CapTrackNodeRow row = rows[rowIndex];

            if (row == null || row.nodes == null)
            {
                Debug.LogError($"Builder: Row {rowIndex} пустой/null.", this);
                return false;
            }

            for (int nodeIndex = 0; nodeIndex < row.nodes.Count; nodeIndex++)
            {
                if (row.nodes[nodeIndex] == null)
                {
                    Debug.LogError($"Builder: Row {rowIndex}, Node {nodeIndex} не назначена.", this);
                    return false;
                }
            }
        }

        if (exits == null || exits.Count == 0)
        {
            Debug.LogWarning("Builder: Exits пустой. Последний ряд не сможет выйти нормально.", this);
        }

        return true;
    }

    private void BuildEntryRoute()
    {
        // Validation ensures this node is non-null.
        CapTrackNode firstNode = rows[0].nodes[0];

        CapTrackEdge entryEdge = CreateEdge(
            generatedPrefix + "Entry_To_" + firstNode.name,
            entryNode,
            firstNode
        );

        // The entry edge is the entry node's default route, and the other five slots are passed
        // null.
        entryNode.SetFallbackRouteEdges(entryEdge, null, null, null, null, null);
    }

    private void BuildRows()
    {
        for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
        {
            // The last row has no row below it, so its nodes link to exits instead.
            bool isLastRow = rowIndex == rows.Count - 1;
            CapTrackNodeRow row = rows[rowIndex];

            for (int nodeIndex = 0; nodeIndex < row.nodes.Count; nodeIndex++)
            {
                CapTrackNode currentNode = row.nodes[nodeIndex];

                if (currentNode == null)
                {
                    continue;
                }

                if (isLastRow)
                {
                    BuildExitRoutesForLastRow(currentNode, nodeIndex);
                    continue;
                }

                BuildRoutesToNextRow(rowIndex, nodeIndex, currentNode);
            }
        }
    }

    /// <summary>
    /// Needs the next row to hold index nodeIndex + 1; otherwise it logs and returns before setting
    /// any route on the node. For example, node 2 of a 3-node row needs a next row of at least 4
    /// nodes.
    /// </summary>
    private void BuildRoutesToNextRow(int rowIndex, int nodeIndex, CapTrackNode currentNode)
    {
        CapTrackNodeRow nextRow = rows[rowIndex + 1];

        if (nodeIndex >= nextRow.nodes.Count)
        {
            Debug.LogError(
                $"Builder: next row {rowIndex + 1} не имеет left-target для node index {nodeIndex}.",
                this
            );
            return;
        }

        if (nodeIndex + 1 >= nextRow.nodes.Count)
        {
            Debug.LogError(
                $"Builder: next row {rowIndex + 1} не имеет right-target для node index {nodeIndex + 1}.",
                this
            );
            return;
        }

        CapTrackNode leftTargetNode = nextRow.nodes[nodeIndex];
        CapTrackNode rightTargetNode = nextRow.nodes[nodeIndex + 1];

        CapTrackEdge leftRoute = BuildLeftRoute(rowIndex, nodeIndex, currentNode, leftTargetNode);
        CapTrackEdge rightRoute = BuildRightRoute(rowIndex, nodeIndex, currentNode, rightTargetNode);

        // The two routes fill the left and right slots, and the other four slots are null.
        currentNode.SetFallbackRouteEdges(
            defaultEdge: null,
            leftEdge: leftRoute,
            rightEdge: rightRoute,
            upEdge: null,
            clockwiseEdge: null,
            counterClockwiseEdge: null
        );
    }

    /// <summary>
    /// Only the first node of a row goes through that row's left guard, as node, then guard, then
    /// left target, and the guard's default route takes the second edge. For row 2 with
    /// leftGuards[2] set, node 0 routes via the guard to rows[3].nodes[0]. Every other node gets a
    /// direct edge named with a _Left suffix.
    /// </summary>
    private CapTrackEdge BuildLeftRoute(
        int rowIndex,
        int nodeIndex,
        CapTrackNode fromNode,
        CapTrackNode targetNode
    )
    {
        bool isFirstNodeInRow = nodeIndex == 0;
        CapTrackNode leftGuard = GetSafe(leftGuards, rowIndex);

        if (isFirstNodeInRow && leftGuard != null)
        {
            CapTrackEdge first = CreateEdge(
                generatedPrefix + fromNode.name + "_To_" + leftGuard.name,
                fromNode,
                leftGuard
            );

            CapTrackEdge second = CreateEdge(
                generatedPrefix + leftGuard.name + "_To_" + targetNode.name,
                leftGuard,
                targetNode
            );

            leftGuard.SetFallbackRouteEdges(second, null, null, null, null, null);

            return first;
        }

        return CreateEdge(
            generatedPrefix + fromNode.name + "_To_" + targetNode.name + "_Left",
            fromNode,
            targetNode
        );
    }

    private CapTrackEdge BuildRightRoute(
        int rowIndex,
        int nodeIndex,
        CapTrackNode fromNode,
        CapTrackNode targetNode
    )
    {
        // The last node is the one at Count - 1 of the current row, and only that node uses the
        // right guard.
        bool isLastNodeInRow = nodeIndex == rows[rowIndex].nodes.Count - 1;
        CapTrackNode rightGuard = GetSafe(rightGuards, rowIndex);

        if (isLastNodeInRow && rightGuard != null)
        {
            CapTrackEdge first = CreateEdge(
                generatedPrefix + fromNode.name + "_To_" + rightGuard.name,
                fromNode,
                rightGuard
            );

            CapTrackEdge second = CreateEdge(
                generatedPrefix + rightGuard.name + "_To_" + targetNode.name,
                rightGuard,
                targetNode
            );

            rightGuard.SetFallbackRouteEdges(second, null, null, null, null, null);

            return first;
        }

        return CreateEdge(
            generatedPrefix + fromNode.name + "_To_" + targetNode.name + "_Right",
            fromNode,
            targetNode
        );
    }

    /// <summary>
    /// A missing exit on either side leaves that route null rather than stopping the build.
    /// </summary>
    private void BuildExitRoutesForLastRow(CapTrackNode currentNode, int nodeIndex)
    {
        CapTrackNode leftExit = GetSafe(exits, nodeIndex);
        CapTrackNode rightExit = GetSafe(exits, nodeIndex + 1);

        CapTrackEdge left = null;
        CapTrackEdge right = null;

        if (leftExit != null)
        {
            left = CreateEdge(
                generatedPrefix + currentNode.name + "_To_" + leftExit.name + "_LeftExit",
                currentNode,
                leftExit
            );
        }

        if (rightExit != null)
        {
            right = CreateEdge(
                generatedPrefix + currentNode.name + "_To_" + rightExit.name + "_RightExit",
                currentNode,
                rightExit
            );
        }

        currentNode.SetFallbackRouteEdges(null, left, right, null, null, null);
    }

    /// <summary>
    /// Returns the cached edge when a name repeats; otherwise it makes a new object under the root
    /// and initializes it with both ends.
    /// </summary>
    private CapTrackEdge CreateEdge(string edgeName, CapTrackNode from, CapTrackNode to)
    {
        if (createdEdges.TryGetValue(edgeName, out CapTrackEdge existingEdge))
        {
            return existingEdge;
        }

        GameObject edgeObject = new GameObject(edgeName);
        // SetParent keeps the world pose here, so local position and rotation are reset to place
        // the edge at the root's origin.
        edgeObject.transform.SetParent(generatedEdgesRoot);
        edgeObject.transform.localPosition = Vector3.zero;
        edgeObject.transform.localRotation = Quaternion.identity;

        CapTrackEdge edge = edgeObject.AddComponent<CapTrackEdge>();
        edge.Initialize(from, to);

        createdEdges.Add(edgeName, edge);

        return edge;
    }

    private Transform CreateGeneratedRoot()
    {
        GameObject rootObject = new GameObject("GeneratedTrackEdges");
        rootObject.transform.SetParent(transform);
        rootObject.transform.localPosition = Vector3.zero;
        rootObject.transform.localRotation = Quaternion.identity;

        return rootObject.transform;
    }

    /// <summary>
    /// Collects matching children first, because destroying them while walking the child indices
    /// would shift those indices.
    /// </summary>
    private void DeleteGeneratedEdges()
    {
        if (generatedEdgesRoot == null)
        {
            return;
        }

        List<GameObject> toDelete = new List<GameObject>();

        int childCount = generatedEdgesRoot.childCount;

        for (int i = 0; i < childCount; i++)
        {
            Transform child = generatedEdgesRoot.GetChild(i);

            if (child == null)
            {
                continue;
            }

            if (child.name.StartsWith(generatedPrefix))
            {
                toDelete.Add(child.gameObject);
            }
        }

        for (int i = toDelete.Count - 1; i >= 0; i--)
        {
            if (Application.isPlaying)
            {
                Object.Destroy(toDelete[i]);
            }
            else
            {
                Object.DestroyImmediate(toDelete[i]);
            }
        }
    }

    /// <summary>
    /// Returns null for a null list or for an index outside 0 to Count - 1, so guard and exit lists
    /// may be shorter than the rows.
    /// </summary>
    private CapTrackNode GetSafe(List<CapTrackNode> list, int index)
    {
        if (list == null)
        {
            return null;
        }

        if (index < 0 || index >= list.Count)
        {
            return null;
        }

        return list[index];
    }
}
