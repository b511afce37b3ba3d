/*
 * Generates steering side routes on a triangular grid of track nodes, which it finds by name under
 * this object. BuildSideRoutes indexes the child nodes and can first clear edges from an earlier
 * run. It then runs a left pass and a right pass, and each pass calls TryCreateSideRoute for five
 * node pairings per grid cell. A route is added only where an edge already leads into the current
 * node. Each route consists of a new forward edge to a node in row minus one, a matching reverse
 * edge, and steering rules registered on both nodes. Edges are cached by name for the run and are
 * reused when a same-named one already sits under the generated root.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapTrackSideRouteBuilder : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int rowCount = 5;
    /// <summary>
    /// Prefix for forward edge names. Together with generatedReversePrefix, it also decides which
    /// children of the generated root are deleted on a rebuild, so changing either prefix between
    /// runs leaves the older edges in place.
    /// </summary>
    [SerializeField] private string generatedPrefix = "AUTO_SIDE_";
    [SerializeField] private string generatedReversePrefix = "AUTO_SIDE_UP_";
    /// <summary>
    /// When false, edges from an earlier run stay under the root, and CreateEdge reuses any edge
    /// whose name matches instead of creating another.
    /// </summary>
    [SerializeField] private bool deletePreviouslyGeneratedEdges = true;

    [Header("Generated Edges")]
    [SerializeField] private Transform generatedEdgesRoot;

    [Header("Debug")]
    [SerializeField] private bool logCreatedRoutes = true;

    /// <summary>
    /// Maps node name to node. It is rebuilt by CacheNodes at the start of every build, and the
    /// Find*Node helpers read only this map.
    /// </summary>
    private readonly Dictionary<string, CapTrackNode> nodesByName = new Dictionary<string, CapTrackNode>();
    /// <summary>
    /// Holds the edges created or reused during the current build, keyed by full edge name.
    /// </summary>
    private readonly Dictionary<string, CapTrackEdge> createdEdges = new Dictionary<string, CapTrackEdge>();

    /// <summary>
    /// Counts the routes that got past every guard in TryCreateSideRoute during this build; it is
    /// reported in the final log.
    /// </summary>
    private int createdSideRoutes;

    /// <summary>
    /// The order of steps matters here: nodes must be cached before the passes look them up, and
    /// the root must exist before deletion and edge creation use it.
    /// </summary>
    [ContextMenu("Build Side Routes")]
    public void BuildSideRoutes()
    {
        if (rowCount <= 0)
        {
            Debug.LogError("SideRouteBuilder: Row Count должен быть больше 0.", this);
            return;
        }

        CacheNodes();

        if (generatedEdgesRoot == null)
            generatedEdgesRoot = CreateGeneratedRoot();

        // Destroy is deferred to the end of the frame, so old edges are detached first and
        // FindExistingGeneratedEdge cannot hand them back instead of new ones.
        if (deletePreviouslyGeneratedEdges)
            DeleteGeneratedEdges();

        // Cleared after deletion so that names from the previous build cannot resolve to edges
        // that were just detached.
        createdEdges.Clear();
        createdSideRoutes = 0;

        BuildLeftSideChains();
        BuildRightSideChains();

        // Called only after both passes, so it runs once with every new edge object already in the
        // hierarchy.
        CapTrackBoard board = GetComponentInParent<CapTrackBoard>();
        if (board != null)
            board.CollectFromChildren();

        Debug.Log($"CapTrackSideRouteBuilder: построено side routes: {createdSideRoutes}", this);
    }

    private void CacheNodes()
    {
        nodesByName.Clear();

        // Includes inactive children. When two nodes share a name, the first one returned keeps
        // the entry and later ones are ignored.
        CapTrackNode[] nodes = GetComponentsInChildren<CapTrackNode>(true);

        for (int i = 0; i < nodes.Length; i++)
        {
            CapTrackNode node = nodes[i];

            if (node == null)
                continue;

            if (!nodesByName.ContainsKey(node.name))
                nodesByName.Add(node.name, node);
        }
    }

    private void BuildLeftSideChains()
    {
        // Rows count down to 1. Row 0 is never the current row because targets sit at row - 1.
        // With rowCount 5, row 4 scans columns 0 to 4 and row 1 scans columns 0 and 1.
        for (int row = rowCount - 1; row >= 1; row--)
        {
            for (int column = 0; column <= row; column++)
            {
                // Coordinates off the grid, such as column - 1 when column is 0, or row + 1 on the
                // last row, build names with no matching node. The lookup then returns null, and
                // TryCreateSideRoute skips that pairing.
                TryCreateSideRoute(
                    incomingFrom: FindTopNode(row, column + 1),
                    current: FindTopRightNode(row, column),
                    target: FindBottomRightNode(row - 1, column - 1),
                    action: CapSteeringAction.SteerLeft,
                    label: "TopRight_Left"
                );

                // Example: at row 2, column 0, this call looks for an edge from TopRight 3_1 into
                // BottomRight 2_0. If that edge exists, it adds a left-steer edge from BottomRight
                // 2_0 to Bottom 1_0.
                TryCreateSideRoute(
                    incomingFrom: FindTopRightNode(row + 1, column + 1),
                    current: FindBottomRightNode(row, column),
                    target: FindBottomNode(row - 1, column),
                    action: CapSteeringAction.SteerLeft,
                    label: "BottomRight_Left"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomRightNode(row + 1, column),
                    current: FindBottomNode(row, column),
                    target: FindBottomLeftNode(row - 1, column),
                    action: CapSteeringAction.SteerLeft,
                    label: "Bottom_Left"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomNode(row + 1, column),
                    current: FindBottomLeftNode(row, column),
                    target: FindTopLeftNode(row - 1, column - 1),
                    action: CapSteeringAction.SteerLeft,
                    label: "BottomLeft_Left"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomLeftNode(row + 1, column + 1),
                    current: FindTopLeftNode(row, column),
                    target: FindTopNode(row - 1, column - 1),
                    action: CapSteeringAction.SteerLeft,
                    label: "TopLeft_Left"
                );
            }
        }
    }

    private void BuildRightSideChains()
    {
        // Mirrors the left pass with the same row and column ranges. The five pairings are shifted
        // to the opposite side and registered as SteerRight.
        for (int row = rowCount - 1; row >= 1; row--)
        {
            for (int column = 0; column <= row; column++)
            {
                TryCreateSideRoute(
                    incomingFrom: FindTopNode(row, column - 1),
                    current: FindTopLeftNode(row, column),
                    target: FindBottomLeftNode(row - 1, column),
                    action: CapSteeringAction.SteerRight,
                    label: "TopLeft_Right"
                );

                TryCreateSideRoute(
                    incomingFrom: FindTopLeftNode(row + 1, column),
                    current: FindBottomLeftNode(row, column),
                    target: FindBottomNode(row - 1, column - 1),
                    action: CapSteeringAction.SteerRight,
                    label: "BottomLeft_Right"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomLeftNode(row + 1, column + 1),
                    current: FindBottomNode(row, column),
                    target: FindBottomRightNode(row - 1, column - 1),
                    action: CapSteeringAction.SteerRight,
                    label: "Bottom_Right"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomNode(row + 1, column + 1),
                    current: FindBottomRightNode(row, column),
                    target: FindTopRightNode(row - 1, column),
                    action: CapSteeringAction.SteerRight,
                    label: "BottomRight_Right"
                );

                TryCreateSideRoute(
                    incomingFrom: FindBottomRightNode(row + 1, column),
                    current: FindTopRightNode(row, column),
                    target: FindTopNode(row - 1, column),
                    action: CapSteeringAction.SteerRight,
                    label: "TopRight_Right"
                );
            }
        }
    }

    /// <summary>
    /// Adds one side route: a forward edge from current to target, chosen when the cap reaches
    /// current over the edge from incomingFrom and steers by action. It also adds a reverse edge
    /// and up-steer rules for going back.
    /// </summary>
    private void TryCreateSideRoute(
        CapTrackNode incomingFrom,
        CapTrackNode current,
        CapTrackNode target,
        CapSteeringAction action,
        string label
    )
    {
        if (incomingFrom == null || current == null || target == null)
            return;

        /*
         * Нужно, чтобы вход с прямого хода существовал.
         * Например:
         *
         * TopRight_2_0 → BottomRight_1_0
         *
         * Если такого входа нет, маршрут не создаём.
         */
        CapTrackEdge incomingEdge = FindEdge(incomingFrom, current);

        if (incomingEdge == null)
            return;

        // Example with the default prefix: label BottomRight_Left, current Node_BottomRight_2_0
        // and target Node_Bottom_1_0 give
        // AUTO_SIDE_BottomRight_Left_Node_BottomRight_2_0_To_Node_Bottom_1_0. The label keeps
        // left-pass and right-pass edges apart.
        string edgeName =
            $"{generatedPrefix}{label}_" +
            $"{current.name}_To_{target.name}";

        CapTrackEdge targetEdge = CreateEdge(edgeName, current, target);

        if (targetEdge == null)
            return;

        // The new edge goes only into the slot that matches action; the other slot is passed as
        // null.
        CapTrackEdge leftEdge = action == CapSteeringAction.SteerLeft
            ? targetEdge
            : null;

        CapTrackEdge rightEdge = action == CapSteeringAction.SteerRight
            ? targetEdge
            : null;

        // The rule is keyed on the edge the cap arrived by, so one node can steer differently
        // depending on which neighbour it came from.
        current.AddOrUpdateIncomingRouteRuleWithOverrides(
            incomingEdge: incomingEdge,
            defaultEdgeOverride: null,
            leftEdgeOverride: leftEdge,
            rightEdgeOverride: rightEdge,
            upEdgeOverride: null
        );

        /*
         * Обратный переход.
         * Нужен для того, чтобы, если ярлык ведёт вперёд,
         * крышка могла вернуться обратно по верхнему маршруту.
         */
        string reverseEdgeName =
            $"{generatedReversePrefix}{target.name}_To_{current.name}";

        // Unlike the forward name, the reverse name carries no label. If two routes join the same
        // pair of nodes, the second call gets the cached reverse edge from createdEdges instead of
        // a new one.
        CapTrackEdge reverseEdge = CreateEdge(reverseEdgeName, target, current);

        if (reverseEdge != null)
        {
            // A cap arriving at target by the new edge and steering up goes back along the reverse
            // edge. The next rule lets current send it forward again the same way.
            target.AddOrUpdateIncomingRouteRuleWithOverrides(
                incomingEdge: targetEdge,
                defaultEdgeOverride: null,
                leftEdgeOverride: null,
                rightEdgeOverride: null,
                upEdgeOverride: reverseEdge
            );

            current.AddOrUpdateIncomingRouteRuleWithOverrides(
                incomingEdge: reverseEdge,
                defaultEdgeOverride: null,
                leftEdgeOverride: null,
                rightEdgeOverride: null,
                upEdgeOverride: targetEdge
            );
        }

        // Counted even when the reverse edge is missing, because the forward edge and its rule are
        // already registered by this point.
        createdSideRoutes++;

        if (logCreatedRoutes)
        {
            Debug.Log(
                $"Side route: {incomingFrom.name} → {current.name} --{action}--> {target.name}",
                this
            );
        }
    }

    /// <summary>
    /// Scans every CapTrackEdge under this object, inactive ones included, on each call. It returns
    /// the first edge whose endpoints match in direction. Edges detached by DeleteGeneratedEdges
    /// are no longer found.
    /// </summary>
    private CapTrackEdge FindEdge(CapTrackNode from, CapTrackNode to)
    {
        if (from == null || to == null)
            return null;

        CapTrackEdge[] allEdges = GetComponentsInChildren<CapTrackEdge>(true);

        for (int i = 0; i < allEdges.Length; i++)
        {
            CapTrackEdge edge = allEdges[i];

            if (edge == null)
                continue;

            if (edge.FromNode == from && edge.ToNode == to)
                return edge;
        }

        return null;
    }

    /// <summary>
    /// Looks in three places in order: this build's cache, then a same-named child of the generated
    /// root, and only then creates a new object. It returns null only when either node is null.
    /// </summary>
    private CapTrackEdge CreateEdge(string edgeName, CapTrackNode from, CapTrackNode to)
    {
        if (from == null || to == null)
            return null;

        /*
         * Сначала проверяем внутренний словарь текущего запуска.
         */
        if (createdEdges.TryGetValue(edgeName, out CapTrackEdge cachedEdge))
            return cachedEdge;

        /*
         * Если предыдущий запуск не удалился, не создаём дубликат,
         * а переиспользуем существующий.
         */
        CapTrackEdge existingEdge = FindExistingGeneratedEdge(edgeName);

        if (existingEdge != null)
        {
            // Cached so that later calls in the same build skip the hierarchy search.
            createdEdges.Add(edgeName, existingEdge);
            return existingEdge;
        }

        GameObject edgeObject = new GameObject(edgeName);
        // Parented without keeping its world position, so its local transform is taken relative to
        // the root.
        edgeObject.transform.SetParent(generatedEdgesRoot, false);

        CapTrackEdge edge = edgeObject.AddComponent<CapTrackEdge>();
        edge.Initialize(from, to);

        createdEdges.Add(edgeName, edge);

        return edge;
    }

    private CapTrackEdge FindExistingGeneratedEdge(string edgeName)
    {
        if (generatedEdgesRoot == null)
            return null;

        // Transform.Find with a plain name checks direct children only, so an edge is reused only
        // if it sits right under the root.
        Transform child = generatedEdgesRoot.Find(edgeName);

        if (child == null)
            return null;

        return child.GetComponent<CapTrackEdge>();
    }

    private Transform CreateGeneratedRoot()
    {
        GameObject root = new GameObject("GeneratedSideEdges");
        root.transform.SetParent(transform, false);

        return root.transform;
    }

    private void DeleteGeneratedEdges()
    {
        if (generatedEdgesRoot == null)
            return;

        // Children are gathered first and detached afterwards, because detaching inside the index
        // loop would shift the remaining children down and skip some of them.
        List<GameObject> objectsToDelete = new List<GameObject>();

        for (int i = 0; i < generatedEdgesRoot.childCount; i++)
        {
            Transform child = generatedEdgesRoot.GetChild(i);

            if (child == null)
                continue;

            // Only names starting with one of the two prefixes are removed; any other child of the
            // root is left alone.
            bool prefixMatches =
                child.name.StartsWith(generatedPrefix) ||
                child.name.StartsWith(generatedReversePrefix);

            if (!prefixMatches)
                continue;

            objectsToDelete.Add(child.gameObject);
        }

        for (int i = objectsToDelete.Count - 1; i >= 0; i--)
        {
            objectsToDelete[i].transform.SetParent(null, false);
            Destroy(objectsToDelete[i]);
        }
    }

    /// <summary>
    /// Each Find*Node helper tries several spellings of the same role and coordinates. For row 2,
    /// column 0, this one tries Node_Top_2_0, then Node_Top-2_0, then Top_2_0.
    /// </summary>
    private CapTrackNode FindTopNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top_{row}_{column}",
            $"Node_Top-{row}_{column}",
            $"Top_{row}_{column}"
        );
    }

    private CapTrackNode FindTopLeftNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top-left_{row}_{column}",
            $"Node_Top-Left_{row}_{column}",
            $"Node_TopLeft_{row}_{column}",
            $"Node_Top_Left_{row}_{column}"
        );
    }

    private CapTrackNode FindTopRightNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top-right_{row}_{column}",
            $"Node_Top-Right_{row}_{column}",
            $"Node_TopRight_{row}_{column}",
            $"Node_Top_Right_{row}_{column}"
        );
    }

    private CapTrackNode FindBottomLeftNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom-left_{row}_{column}",
            $"Node_Bottom-Left_{row}_{column}",
            $"Node_BottomLeft_{row}_{column}",
            $"Node_Bottom_Left_{row}_{column}"
        );
    }

    private CapTrackNode FindBottomRightNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom-right_{row}_{column}",
            $"Node_Bottom-Right_{row}_{column}",
            $"Node_BottomRight_{row}_{column}",
            $"Node_Bottom_Right_{row}_{column}"
        );
    }

    private CapTrackNode FindBottomNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom_{row}_{column}",
            $"Node_Bottom-{row}_{column}",
            $"Bottom_{row}_{column}"
        );
    }

    /// <summary>
    /// The order of names sets the priority: if nodes exist under two spellings, the earlier
    /// spelling wins. Returns null when none of the names is cached.
    /// </summary>
    private CapTrackNode FindNodeByNames(params string[] possibleNames)
    {
        for (int i = 0; i < possibleNames.Length; i++)
        {
            string name = possibleNames[i];

            if (nodesByName.TryGetValue(name, out CapTrackNode node))
                return node;
        }

        return null;
    }
}
