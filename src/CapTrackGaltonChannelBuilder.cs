/*
 * Builds the edges of a triangular Galton channel from nodes found by name under this object. It
 * links the entry to Top_0_0, then each top node through a bridge node to the next row, and the
 * bottom row through bridges to exit nodes. CacheNodes fills the name lookup that every Find
 * method reads. CreateEdge reuses edges by name, first from a per-run cache and then from the
 * generated root's children. BuildGaltonChannelRoutes runs these passes in order, can add a
 * reverse edge for each forward edge, and refreshes the board after each stage, while the
 * outermost side branches are left to hand-placed guard routes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CapTrackGaltonChannelBuilder : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CapTrackBoard board;
    [SerializeField] private CapTrackNode entryNode;

    /// <summary>
    /// rowCount sets how many rows the triangle has: row r holds top nodes for columns 0 to r, and
    /// row rowCount - 1 is the bottom row, routed to exits. It must be above zero or
    /// ValidateBasicSetup stops the build.
    /// </summary>
    [Header("Settings")]
    [SerializeField] private int rowCount = 5;
    /// <summary>
    /// Shifts exit lookups: a bottom node in column c sends its left branch to exit c + offset and
    /// its right branch to exit c + 1 + offset. With rowCount 5 and offset 0, columns 0 to 4 reach
    /// exits 1 to 4, because column 0 has no left branch and column 4 has no right one.
    /// </summary>
    [SerializeField] private int exitIndexOffset = 0;

    [Header("Manual Boundary")]
    [Tooltip("Если true, builder не трогает крайние Left/Right ветки, где должны быть guard-ы.")]
    [SerializeField] private bool preserveManualGuardRoutes = true;

    [Header("Generated Edges")]
    [SerializeField] private Transform generatedEdgesRoot;
    /// <summary>
    /// Forward edge names start with this; DeleteGeneratedEdges removes root children that start
    /// with it or with the reverse prefix.
    /// </summary>
    [SerializeField] private string generatedPrefix = "AUTO_CHANNEL_";
    /// <summary>
    /// Reverse edge names start with this, and the reverse pass skips any edge already named this
    /// way, so it never reverses a reverse edge.
    /// </summary>
    [SerializeField] private string generatedReversePrefix = "AUTO_UP_";
    /// <summary>
    /// When false, edges from an earlier build stay under the root, and CreateEdge reuses any whose
    /// name matches instead of making a second one.
    /// </summary>
    [SerializeField] private bool deletePreviouslyGeneratedEdges = true;
    [SerializeField] private bool buildReverseUpEdges = true;

    /// <summary>
    /// Maps node name to node and is rebuilt by CacheNodes on each build; when names repeat, only
    /// the first node found is kept.
    /// </summary>
    private readonly Dictionary<string, CapTrackNode> nodesByName = new Dictionary<string, CapTrackNode>();
    /// <summary>
    /// Maps edge name to edge for the current build, so a name requested twice gets the same edge
    /// object.
    /// </summary>
    private readonly Dictionary<string, CapTrackEdge> createdEdges = new Dictionary<string, CapTrackEdge>();

    [ContextMenu("Build Galton Channel Routes")]
    public void BuildGaltonChannelRoutes()
    {
        if (!ValidateBasicSetup())
        {
            return;
        }

        // Must run before any Find call, since lookups read only nodesByName; nodes renamed or
        // added since the last build are picked up here.
        CacheNodes();

        // CreateEdge parents new edges to this root, so the root has to exist before any edge is
        // built.
        if (generatedEdgesRoot == null)
        {
            generatedEdgesRoot = CreateGeneratedRoot();
        }

        if (deletePreviouslyGeneratedEdges)
        {
            DeleteGeneratedEdges();
        }

        // Clearing after the delete keeps the cache free of destroyed edges. The deleted edges
        // are already detached, so the scene lookup in CreateEdge cannot return an old edge.
        createdEdges.Clear();

        // If Top_0_0 is missing the build stops here; when deletion is on, the previous edges have
        // already been removed by this point.
        if (!TryBuildEntry())
        {
            return;
        }

        // Rows 0 to rowCount - 2 link to the row below, and then the bottom row links to exits.
        BuildInternalMainRows();
        BuildInternalBottomRoutes();

        if (board != null)
        {
            // Refreshes the board with the forward edges; the second call below does the same once
            // the reverse edges exist.
            board.CollectFromChildren();
        }

        if (buildReverseUpEdges)
        {
            // Runs after all forward edges exist, because it works from a snapshot of the edges
            // currently under this object.
            BuildReverseEdgesForAllCurrentEdges();
        }

        if (board != null)
        {
            board.CollectFromChildren();
        }

        Debug.Log("CapTrackGaltonChannelBuilder: internal routes built. Manual guard routes preserved.", this);
    }

    /// <summary>
    /// Checks only rowCount and entryNode; a null board is allowed and just skips the collection
    /// steps.
    /// </summary>
    private bool ValidateBasicSetup()
    {
        if (rowCount <= 0)
        {
            Debug.LogError("ChannelBuilder: Row Count должен быть больше 0.", this);
            return false;
        }

        if (entryNode == null)
        {
            Debug.LogError("ChannelBuilder: Entry Node не назначен.", this);
            return false;
        }

        return true;
    }

    private void CacheNodes()
    {
        nodesByName.Clear();

        // Includes inactive nodes; duplicate names resolve in the order GetComponentsInChildren
        // returns them.
        CapTrackNode[] nodes = GetComponentsInChildren<CapTrackNode>(true);
        foreach (CapTrackNode node in nodes)
        {
            if (node == null)
            {
                continue;
            }

            if (!nodesByName.ContainsKey(node.name))
            {
                nodesByName.Add(node.name, node);
            }
        }
    }

    /// <summary>
    /// Gives the entry node its default route to Top_0_0 through the PreserveNulls setter; it
    /// returns false only when Top_0_0 cannot be found.
    /// </summary>
    private bool TryBuildEntry()
    {
        CapTrackNode firstTop = FindTopNode(0, 0);
        if (firstTop == null)
        {
            Debug.LogError("ChannelBuilder: не найден Node_Top_0_0.", this);
            return false;
        }

        CapTrackEdge entryEdge = CreateEdge(
            generatedPrefix + entryNode.name + "_To_" + firstTop.name,
            entryNode,
            firstTop
        );

        // Не трогаем Left/Right, потому что там могут быть ручные guard-ы.
        entryNode.SetFallbackRouteEdgesPreserveNulls(entryEdge, null, null, null, null, null);

        return true;
    }

    /// <summary>
    /// In each row r above the bottom, column 0 gets no left branch and column r gets no right
    /// branch, which leaves those outer sides to guards. With rowCount 3, Top_0_0 gets neither
    /// branch, Top_1_0 gets only a right one and Top_1_1 gets only a left one.
    /// </summary>
    private void BuildInternalMainRows()
    {
        for (int row = 0; row < rowCount - 1; row++)
        {
            for (int column = 0; column <= row; column++)
            {
                CapTrackNode top = FindTopNode(row, column);

                if (top == null)
                {
                    Debug.LogError($"ChannelBuilder: не найден Node_Top_{row}_{column}.", this);
                    continue;
                }

                CapTrackEdge leftRoute = null;
                CapTrackEdge rightRoute = null;

                // Внутренняя левая ветка.
                if (column > 0)
                {
                    leftRoute = BuildLeftInternalBranch(row, column, top);
                }

                // Внутренняя правая ветка.
                if (column < row)
                {
                    rightRoute = BuildRightInternalBranch(row, column, top);
                }

                // Если true, builder не ломает существующие guard-маршруты
                // на краях Galton-канала.
                if (preserveManualGuardRoutes)
                {
                    // Skipped outer branches, and branches whose nodes were missing, reach the
                    // setter as null; the flag only chooses which setter receives them.
                    top.SetFallbackRouteEdgesPreserveNulls(null, leftRoute, rightRoute, null, null, null);
                }
                else
                {
                    top.SetFallbackRouteEdges(null, leftRoute, rightRoute, null, null, null);
                }
            }
        }
    }

    /// <summary>
    /// The left branch from (r, c) runs through the Top-right bridge of column c - 1 to Top (r + 1,
    /// c); for row 2, column 1 that is Top_2_1, then Top-right_2_0, then Top_3_1. The first edge is
    /// returned as the top node's left route. If either node is missing, nothing is created and
    /// null is returned.
    /// </summary>
    private CapTrackEdge BuildLeftInternalBranch(int row, int column, CapTrackNode fromTop)
    {
        CapTrackNode leftBridgeNode = FindTopRightNode(row, column - 1);
        CapTrackNode targetTop = FindTopNode(row + 1, column);

        if (leftBridgeNode == null)
        {
            Debug.LogError($"ChannelBuilder: не найден Node_Top-right_{row}_{column - 1}.", this);
            return null;
        }

        if (targetTop == null)
        {
            Debug.LogError($"ChannelBuilder: не найден Node_Top_{row + 1}_{column}.", this);
            return null;
        }

        CapTrackEdge first = CreateEdge(
            generatedPrefix + fromTop.name + "_To_" + leftBridgeNode.name,
            fromTop,
            leftBridgeNode
        );

        CapTrackEdge second = CreateEdge(
            generatedPrefix + leftBridgeNode.name + "_To_" + targetTop.name,
            leftBridgeNode,
            targetTop
        );

        // Не трогаем Left/Right у bridge, чтобы guard-ы остались.
        leftBridgeNode.SetFallbackRouteEdgesPreserveNulls(second, null, null, null, null, null);

        return first;
    }

    /// <summary>
    /// The right branch from (r, c) runs through the Top-left bridge of column c + 1 to Top (r + 1,
    /// c + 1); for row 2, column 1 that is Top_2_1, then Top-left_2_2, then Top_3_2. So between
    /// columns c and c + 1, each row uses two bridges: Top-right_r_c for leftward travel and
    /// Top-left_r_c+1 for rightward travel.
    /// </summary>
    private CapTrackEdge BuildRightInternalBranch(int row, int column, CapTrackNode fromTop)
    {
        CapTrackNode rightBridgeNode = FindTopLeftNode(row, column + 1);
        CapTrackNode targetTop = FindTopNode(row + 1, column + 1);

        if (rightBridgeNode == null)
        {
            Debug.LogError($"ChannelBuilder: не найден Node_Top-left_{row}_{column + 1}.", this);
            return null;
        }

        if (targetTop == null)
        {
            Debug.LogError($"ChannelBuilder: не найден Node_Top_{row + 1}_{column + 1}.", this);
            return null;
        }

        CapTrackEdge first = CreateEdge(
            generatedPrefix + fromTop.name + "_To_" + rightBridgeNode.name,
            fromTop,
            rightBridgeNode
        );

        CapTrackEdge second = CreateEdge(
            generatedPrefix + rightBridgeNode.name + "_To_" + targetTop.name,
            rightBridgeNode,
            targetTop
        );

        // The second edge becomes the bridge's default route, so the path continues from the
        // bridge to the next row's top node.
        rightBridgeNode.SetFallbackRouteEdgesPreserveNulls(second, null, null, null, null, null);

        return first;
    }

    /// <summary>
    /// Applies the same column rule as the main rows to row rowCount - 1, with exits as targets;
    /// with rowCount 1 the single top node gets no branches.
    /// </summary>
    private void BuildInternalBottomRoutes()
    {
        int bottomRow = rowCount - 1;

        for (int column = 0; column <= bottomRow; column++)
        {
            CapTrackNode top = FindTopNode(bottomRow, column);

            if (top == null)
            {
                Debug.LogError($"ChannelBuilder: не найден Node_Top_{bottomRow}_{column}.", this);
                continue;
            }

            CapTrackEdge leftRoute = null;
            CapTrackEdge rightRoute = null;

            if (column > 0)
            {
                leftRoute = BuildBottomLeftInternalBranch(bottomRow, column, top);
            }

            if (column < bottomRow)
            {
                rightRoute = BuildBottomRightInternalBranch(bottomRow, column, top);
            }

            if (preserveManualGuardRoutes)
            {
                top.SetFallbackRouteEdgesPreserveNulls(null, leftRoute, rightRoute, null, null, null);
            }
            else
            {
                top.SetFallbackRouteEdges(null, leftRoute, rightRoute, null, null, null);
            }
        }
    }

    /// <summary>
    /// The bottom left branch runs from the top node through the Top-right bridge of column c - 1
    /// to exit c + exitIndexOffset. A missing exit only logs a warning and leaves the branch null.
    /// The first edge's name ends in _BottomLeft, while the bridge-to-exit edge has no suffix.
    /// </summary>
    private CapTrackEdge BuildBottomLeftInternalBranch(int row, int column, CapTrackNode fromTop)
    {
        CapTrackNode bridge = FindTopRightNode(row, column - 1);
        CapTrackNode exit = FindExitNode(column + exitIndexOffset);

        if (bridge == null)
        {
            Debug.LogError($"ChannelBuilder: не найден bottom Node_Top-right_{row}_{column - 1}.", this);
            return null;
        }

        if (exit == null)
        {
            Debug.LogWarning($"ChannelBuilder: не найден Exit index {column + exitIndexOffset}.", this);
            return null;
        }

        CapTrackEdge first = CreateEdge(
            generatedPrefix + fromTop.name + "_To_" + bridge.name + "_BottomLeft",
            fromTop,
            bridge
        );

        CapTrackEdge second = CreateEdge(
            generatedPrefix + bridge.name + "_To_" + exit.name,
            bridge,
            exit
        );

        bridge.SetFallbackRouteEdgesPreserveNulls(second, null, null, null, null, null);

        return first;
    }

    /// <summary>
    /// Mirrors the bottom left branch through the Top-left bridge of column c + 1 to exit c + 1 +
    /// exitIndexOffset; with offset 0, bottom column 0 reaches exit 1.
    /// </summary>
    private CapTrackEdge BuildBottomRightInternalBranch(int row, int column, CapTrackNode fromTop)
    {
        CapTrackNode bridge = FindTopLeftNode(row, column + 1);
        CapTrackNode exit = FindExitNode(column + 1 + exitIndexOffset);

        if (bridge == null)
        {
            Debug.LogError($"ChannelBuilder: не найден bottom Node_Top-left_{row}_{column + 1}.", this);
            return null;
        }

        if (exit == null)
        {
            Debug.LogWarning($"ChannelBuilder: не найден Exit index {column + 1 + exitIndexOffset}.", this);
            return null;
        }

        CapTrackEdge first = CreateEdge(
            generatedPrefix + fromTop.name + "_To_" + bridge.name + "_BottomRight",
            fromTop,
            bridge
        );

        CapTrackEdge second = CreateEdge(
            generatedPrefix + bridge.name + "_To_" + exit.name,
            bridge,
            exit
        );

        bridge.SetFallbackRouteEdgesPreserveNulls(second, null, null, null, null, null);

        return first;
    }

    /// <summary>
    /// For each edge under this object, generated or placed by hand, this creates a matching edge
    /// from ToNode back to FromNode. It skips reverse-named edges, edges missing an end, edges into
    /// an exit and edges out of an entry. The array is taken before any reverse edge exists, so
    /// edges made in this pass are not visited.
    /// </summary>
    private void BuildReverseEdgesForAllCurrentEdges()
    {
        CapTrackEdge[] currentEdges = GetComponentsInChildren<CapTrackEdge>(true);

        foreach (CapTrackEdge edge in currentEdges)
        {
            if (edge == null)
            {
                continue;
            }

            if (edge.name.StartsWith(generatedReversePrefix))
            {
                continue;
            }

            if (edge.FromNode == null || edge.ToNode == null)
            {
                continue;
            }

            if (edge.ToNode.IsExit || edge.FromNode.IsEntry)
            {
                continue;
            }

            // With default settings, the edge from Node_Top-right_1_0 to Node_Top_2_1 gets the
            // reverse AUTO_UP_Node_Top_2_1_To_Node_Top-right_1_0; CreateEdge returns an existing
            // edge of that name if there is one.
            string reverseName = generatedReversePrefix + edge.ToNode.name + "_To_" + edge.FromNode.name;

            CapTrackEdge reverseEdge = CreateEdge(
                reverseName,
                edge.ToNode,
                edge.FromNode
            );

            // Both ends receive the pair in opposite order: ToNode gets (edge, reverseEdge) and
            // FromNode gets (reverseEdge, edge), so each node has an entry for the edge that
            // arrives at it.
            edge.ToNode.AddOrUpdateIncomingRouteRuleCopyingFallback(edge, reverseEdge);
            edge.FromNode.AddOrUpdateIncomingRouteRuleCopyingFallback(reverseEdge, edge);
        }
    }

    /// <summary>
    /// Looks up the name first in the per-run cache, then among the generated root's children, and
    /// only then creates a new object; the result is cached in every case. It returns null when
    /// either end is null, which gives callers null branches for missing nodes. If a child has the
    /// name but no CapTrackEdge, a new object with the same name is made.
    /// </summary>
    private CapTrackEdge CreateEdge(string edgeName, CapTrackNode from, CapTrackNode to)
    {
        if (from == null || to == null)
        {
            return null;
        }

        if (createdEdges.TryGetValue(edgeName, out CapTrackEdge existingCachedEdge))
        {
            return existingCachedEdge;
        }

        CapTrackEdge existingInScene = FindExistingGeneratedEdge(edgeName);

        if (existingInScene != null)
        {
            createdEdges.Add(edgeName, existingInScene);
            return existingInScene;
        }

        GameObject edgeObject = new GameObject(edgeName);
        // With worldPositionStays set to false, the new object sits at the root's local origin.
        edgeObject.transform.SetParent(generatedEdgesRoot, false);

        CapTrackEdge edge = edgeObject.AddComponent<CapTrackEdge>();
        edge.Initialize(from, to);

        createdEdges.Add(edgeName, edge);

        return edge;
    }

    private CapTrackEdge FindExistingGeneratedEdge(string edgeName)
    {
        if (generatedEdgesRoot == null)
        {
            return null;
        }

        // Transform.Find with a plain name looks only at direct children, so edges nested deeper
        // are not matched.
        Transform child = generatedEdgesRoot.Find(edgeName);

        if (child == null)
        {
            return null;
        }

        return child.GetComponent<CapTrackEdge>();
    }

    /// <summary>
    /// The root is created under this object, so edges placed in it are seen by the
    /// GetComponentsInChildren scan in the reverse pass.
    /// </summary>
    private Transform CreateGeneratedRoot()
    {
        GameObject rootObject = new GameObject("GeneratedChannelEdges");
        rootObject.transform.SetParent(transform, false);
        return rootObject.transform;
    }

    /// <summary>
    /// Removes only root children named with either prefix; anything else under the root stays.
    /// Children are gathered into a list first, because destroying them while walking the child
    /// indices would shift those indices.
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

            bool isGeneratedPrefix = child.name.StartsWith(generatedPrefix);
            bool isGeneratedReversePrefix = child.name.StartsWith(generatedReversePrefix);

            if (isGeneratedPrefix || isGeneratedReversePrefix)
            {
                toDelete.Add(child.gameObject);
            }
        }

        for (int i = toDelete.Count - 1; i >= 0; i--)
        {
            // Destroy only runs in play mode, at the end of the frame, so the edge is detached
            // first to keep lookups and collection from finding it. In edit mode DestroyImmediate
            // is used, which removes the object at once.
            if (Application.isPlaying)
            {
                toDelete[i].transform.SetParent(null, false);
                Object.Destroy(toDelete[i]);
            }
            else
            {
                Object.DestroyImmediate(toDelete[i]);
            }
        }
    }

    /// <summary>
    /// Tries each accepted spelling in order, and the first name present in the cache wins.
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

    private CapTrackNode FindExitNode(int index)
    {
        return FindNodeByNames(
            $"Node_Exit_{index}",
            $"Exit_{index}"
        );
    }

    /// <summary>
    /// Returns null when no candidate is cached; callers then log the primary spelling.
    /// </summary>
    private CapTrackNode FindNodeByNames(params string[] possibleNames)
    {
        for (int i = 0; i < possibleNames.Length; i++)
        {
            string name = possibleNames[i];

            if (nodesByName.TryGetValue(name, out CapTrackNode node))
            {
                return node;
            }
        }

        return null;
    }
}
