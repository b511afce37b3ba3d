/*
 * Checks a triangular grid of CapTrackNode children against the CapTrackEdge components that
 * actually link them, and reports every expected node-to-node link that is absent or named
 * differently. PrintMissingEdgeNames first calls CacheScene, which fills nodesByName and
 * sceneEdges; every Find* helper reads nodesByName, so the expected list is only valid after that
 * refresh. BuildExpectedEdges then assembles entry, internal, bottom-exit and side links from grid
 * coordinates, and reverse links are optionally appended. Each expected link is matched by its
 * endpoints, not by name. The text report goes to the console and, optionally, to the system
 * clipboard.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CapTrackMissingEdgeReporter : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int rowCount = 5;
    /// <summary>
    /// Added to each exit index; with 0, bottom column c leads to Exit_c on its left side and
    /// Exit_{c+1} on its right, while 1 shifts both up by one.
    /// </summary>
    [SerializeField] private int exitIndexOffset = 0;

    [Header("Checks")]
    [SerializeField] private bool checkEntryEdge = true;
    [SerializeField] private bool checkInternalDownEdges = true;
    [SerializeField] private bool checkBottomExitEdges = true;
    [SerializeField] private bool checkSideEdges = true;

    [Header("Optional")]
    [Tooltip("Добавляет в отчёт обратные маршруты A<-B для BounceUp. Список станет примерно в 2 раза больше.")]
    [SerializeField] private bool checkReverseUpEdges = false;

    [Header("Report")]
    [SerializeField] private bool copyReportToClipboard = true;
    [SerializeField] private bool logExistingDifferentName = true;

    /// <summary>
    /// Keyed by GameObject name; when two nodes share a name, only the first one found in the
    /// hierarchy is kept.
    /// </summary>
    private readonly Dictionary<string, CapTrackNode> nodesByName =
        new Dictionary<string, CapTrackNode>();

    private readonly List<CapTrackEdge> sceneEdges = new List<CapTrackEdge>();

    /// <summary>
    /// One link the grid should have: its expected GameObject name, its two nodes and a category
    /// label printed in the report.
    /// </summary>
    private struct ExpectedEdge
    {
        public string name;
        public CapTrackNode from;
        public CapTrackNode to;
        public string category;

        public ExpectedEdge(string name, CapTrackNode from, CapTrackNode to, string category)
        {
            this.name = name;
            this.from = from;
            this.to = to;
            this.category = category;
        }
    }

    /// <summary>
    /// Runs from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("Print Missing Edge Names")]
    public void PrintMissingEdgeNames()
    {
        CacheScene();

        List<ExpectedEdge> expectedEdges = BuildExpectedEdges();

        // Reverse links are added after the base list has already been deduplicated, and
        // AddReverseEdges deduplicates again afterwards.
        if (checkReverseUpEdges)
        {
            AddReverseEdges(expectedEdges);
        }

        StringBuilder reportBuilder = new StringBuilder();

        int missingCount = 0;
        int sameTargetDifferentNameCount = 0;
        int okCount = 0;

        reportBuilder.AppendLine("=== CAP TRACK MISSING EDGE REPORT ===");
        reportBuilder.AppendLine($"Rows: {rowCount}");
        reportBuilder.AppendLine($"Expected edges: {expectedEdges.Count}");
        reportBuilder.AppendLine();

        for (int i = 0; i < expectedEdges.Count; i++)
        {
            ExpectedEdge expected = expectedEdges[i];

            if (expected.from == null || expected.to == null)
            {
                continue;
            }

            // The match is directional and ignores names, so an edge B->A does not satisfy an
            // expected A->B.
            CapTrackEdge existingEdge = FindEdgeByNodes(expected.from, expected.to);

            if (existingEdge == null)
            {
                reportBuilder.AppendLine(
                    $"MISSING [{expected.category}]: {expected.name}");

                missingCount++;
                continue;
            }

            // Compares the edge GameObject name; the count is kept even when logging of these
            // lines is turned off.
            if (existingEdge.name != expected.name)
            {
                sameTargetDifferentNameCount++;

                if (logExistingDifferentName)
                {
                    reportBuilder.AppendLine(
                        $"EXISTS_DIFFERENT_NAME [{expected.category}]: expected '{expected.name}', actual '{existingEdge.name}'");
                }

                continue;
            }

            okCount++;
        }

        reportBuilder.AppendLine();
        reportBuilder.AppendLine("=== SUMMARY ===");
        reportBuilder.AppendLine($"OK: {okCount}");
        reportBuilder.AppendLine($"Missing: {missingCount}");
        reportBuilder.AppendLine($"Exists with different name: {sameTargetDifferentNameCount}");

        string report = reportBuilder.ToString();

        // systemCopyBuffer writes the OS clipboard so the list can be pasted elsewhere.
        if (copyReportToClipboard)
            GUIUtility.systemCopyBuffer = report;

        Debug.Log(report, this);
    }

    /// <summary>
    /// Both caches are cleared first so repeated menu runs do not stack results; passing true to
    /// GetComponentsInChildren also picks up inactive objects.
    /// </summary>
    private void CacheScene()
    {
        nodesByName.Clear();
        sceneEdges.Clear();

        CapTrackNode[] nodes = GetComponentsInChildren<CapTrackNode>(true);

        for (int i = 0; i < nodes.Length; i++)
        {
            CapTrackNode node = nodes[i];

            if (node == null)
            {
                continue;
            }

            if (!nodesByName.ContainsKey(node.name))
            {
                nodesByName.Add(node.name, node);
            }
        }

        CapTrackEdge[] edges = GetComponentsInChildren<CapTrackEdge>(true);

        for (int i = 0; i < edges.Length; i++)
        {
            if (edges[i] != null)
            {
                sceneEdges.Add(edges[i]);
            }
        }
    }

    /// <summary>
    /// Groups are added in a fixed order: entry, internal, bottom, side. The final dedup keeps
    /// whichever copy of a repeated pair comes last, so a later group's category wins over an
    /// earlier one.
    /// </summary>
    private List<ExpectedEdge> BuildExpectedEdges()
    {
        List<ExpectedEdge> result = new List<ExpectedEdge>();

        if (checkEntryEdge)
        {
            AddEntryEdge(result);
        }

        if (checkInternalDownEdges)
        {
            AddInternalDownEdges(result);
        }

        if (checkBottomExitEdges)
        {
            AddBottomExitEdges(result);
        }

        if (checkSideEdges)
        {
            AddSideEdges(result);
        }

        RemoveDuplicateExpectedEdges(result);

        return result;
    }

    private void AddEntryEdge(List<ExpectedEdge> result)
    {
        // The entry node may be named with or without the Node_ prefix; it links to the apex Top
        // node at row 0, column 0.
        CapTrackNode entryNode = FindNodeByNames("Node_Entry", "Entry");
        CapTrackNode topNode = FindTopNode(0, 0);

        AddExpected(result, entryNode, topNode, "ENTRY");
    }

    /// <summary>
    /// Each Top node in every row except the last reaches both Top nodes below it through a helper
    /// node. Left: Top(r,c) -&gt; TopRight(r,c-1) -&gt; Top(r+1,c); right: Top(r,c) -&gt;
    /// TopLeft(r,c+1) -&gt; Top(r+1,c+1). Example r=2, c=1: Top_2_1 -&gt; Top-right_2_0 -&gt;
    /// Top_3_1 and Top_2_1 -&gt; Top-left_2_2 -&gt; Top_3_2. Column 0 has no left pair and column r
    /// has no right pair, so the apex at row 0 contributes none.
    /// </summary>
    private void AddInternalDownEdges(List<ExpectedEdge> result)
    {
        for (int sourceRow = 0; sourceRow < rowCount - 1; sourceRow++)
        {
            for (int sourceColumn = 0; sourceColumn <= sourceRow; sourceColumn++)
            {
                CapTrackNode source = FindTopNode(sourceRow, sourceColumn);

                if (source == null)
                {
                    continue;
                }

                // На следующей строке у source всегда есть Node_Top_{row+1}_{column}.
                if (sourceColumn > 0)
                {
                    CapTrackNode sourceLeftHelper =
                        FindTopRightNode(sourceRow, sourceColumn - 1);

                    CapTrackNode targetTop =
                        FindTopNode(sourceRow + 1, sourceColumn);

                    AddExpected(
                        result,
                        source,
                        sourceLeftHelper,
                        "DOWN_INTERNAL_LEFT_1");

                    AddExpected(
                        result,
                        sourceLeftHelper,
                        targetTop,
                        "DOWN_INTERNAL_LEFT_2");
                }

                // На следующей строке у source всегда есть Node_Top_{row+1}_{column + 1}.
                if (sourceColumn < sourceRow)
                {
                    CapTrackNode sourceRightHelper =
                        FindTopLeftNode(sourceRow, sourceColumn + 1);

                    CapTrackNode targetTop =
                        FindTopNode(sourceRow + 1, sourceColumn + 1);

                    AddExpected(
                        result,
                        source,
                        sourceRightHelper,
                        "DOWN_INTERNAL_RIGHT_1");

                    AddExpected(
                        result,
                        sourceRightHelper,
                        targetTop,
                        "DOWN_INTERNAL_RIGHT_2");
                }
            }
        }
    }

    /// <summary>
    /// Applies the same helper pattern to the last row but ends at exit nodes. With rowCount 5 and
    /// offset 0, column 2 gives Top_4_2 -&gt; Top-right_4_1 -&gt; Exit_2 and Top_4_2 -&gt;
    /// Top-left_4_3 -&gt; Exit_3. Column 0 only goes right, so Exit_0 is never a target here.
    /// </summary>
    private void AddBottomExitEdges(List<ExpectedEdge> result)
    {
        // A rowCount of 0 or less makes lastRow negative and the loop body never runs.
        int lastRow = rowCount - 1;

        for (int column = 0; column <= lastRow; column++)
        {
            CapTrackNode source = FindTopNode(lastRow, column);

            if (source == null)
            {
                continue;
            }

            if (column > 0)
            {
                CapTrackNode sourceLeftHelper =
                    FindTopRightNode(lastRow, column - 1);

                CapTrackNode target =
                    FindExitNode(column + exitIndexOffset);

                AddExpected(
                    result,
                    source,
                    sourceLeftHelper,
                    "BOTTOM_LEFT_1");

                AddExpected(
                    result,
                    sourceLeftHelper,
                    target,
                    "BOTTOM_LEFT_2");
            }

            if (column < lastRow)
            {
                CapTrackNode sourceRightHelper =
                    FindTopLeftNode(lastRow, column + 1);

                CapTrackNode target =
                    FindExitNode(column + 1 + exitIndexOffset);

                AddExpected(
                    result,
                    source,
                    sourceRightHelper,
                    "BOTTOM_RIGHT_1");

                AddExpected(
                    result,
                    sourceRightHelper,
                    target,
                    "BOTTOM_RIGHT_2");
            }
        }
    }

    private void AddSideEdges(List<ExpectedEdge> result)
    {
        AddLeftSideEdges(result);
        AddRightSideEdges(result);
    }

    /// <summary>
    /// For each cell from row 1 onward, links five of its nodes to nodes of the row above. Some
    /// targets sit in column c-1 and some in column c. When that column falls outside the previous
    /// row, the lookup returns null and AddExpected drops the pair. Example row 1, column 0: the
    /// c-1 lookups use column -1, so only BottomRight_1_0 -&gt; Bottom_0_0 and Bottom_1_0 -&gt;
    /// BottomLeft_0_0 can be added.
    /// </summary>
    private void AddLeftSideEdges(List<ExpectedEdge> result)
    {
        for (int row = 1; row < rowCount; row++)
        {
            for (int column = 0; column <= row; column++)
            {
                CapTrackNode topRight = FindTopRightNode(row, column);

                CapTrackNode previousBottomRight =
                    FindBottomRightNode(row - 1, column - 1);

                CapTrackNode bottomRight = FindBottomRightNode(row, column);
                CapTrackNode previousBottom = FindBottomNode(row - 1, column);

                CapTrackNode bottom = FindBottomNode(row, column);
                CapTrackNode previousBottomLeft = FindBottomLeftNode(row - 1, column);

                CapTrackNode bottomLeft = FindBottomLeftNode(row, column);
                CapTrackNode previousTopLeft = FindTopLeftNode(row - 1, column - 1);

                CapTrackNode topLeft = FindTopLeftNode(row, column);
                CapTrackNode previousTop = FindTopNode(row - 1, column - 1);

                AddExpected(
                    result,
                    topRight,
                    previousBottomRight,
                    "SIDE_LEFT_TOP_RIGHT");

                AddExpected(
                    result,
                    bottomRight,
                    previousBottom,
                    "SIDE_LEFT_BOTTOM_RIGHT");

                AddExpected(
                    result,
                    bottom,
                    previousBottomLeft,
                    "SIDE_LEFT_BOTTOM");

                AddExpected(
                    result,
                    bottomLeft,
                    previousTopLeft,
                    "SIDE_LEFT_BOTTOM_LEFT");

                AddExpected(
                    result,
                    topLeft,
                    previousTop,
                    "SIDE_LEFT_TOP_LEFT");
            }
        }
    }

    /// <summary>
    /// Mirror of AddLeftSideEdges with the column offsets swapped. Example row 1, column 1: the
    /// row-0 column-1 lookups find no node, so only BottomLeft_1_1 -&gt; Bottom_0_0 and Bottom_1_1
    /// -&gt; BottomRight_0_0 can be added.
    /// </summary>
    private void AddRightSideEdges(List<ExpectedEdge> result)
    {
        for (int row = 1; row < rowCount; row++)
        {
            for (int column = 0; column <= row; column++)
            {
                CapTrackNode topLeft = FindTopLeftNode(row, column);
                CapTrackNode previousBottomLeft = FindBottomLeftNode(row - 1, column);

                CapTrackNode bottomLeft = FindBottomLeftNode(row, column);
                CapTrackNode previousBottom =
                    FindBottomNode(row - 1, column - 1);

                CapTrackNode bottom = FindBottomNode(row, column);
                CapTrackNode previousBottomRight =
                    FindBottomRightNode(row - 1, column - 1);

                CapTrackNode bottomRight = FindBottomRightNode(row, column);
                CapTrackNode previousTopRight = FindTopRightNode(row - 1, column);

                CapTrackNode topRight = FindTopRightNode(row, column);
                CapTrackNode previousTop = FindTopNode(row - 1, column);

                AddExpected(
                    result,
                    topLeft,
                    previousBottomLeft,
                    "SIDE_RIGHT_TOP_LEFT");

                AddExpected(
                    result,
                    bottomLeft,
                    previousBottom,
                    "SIDE_RIGHT_BOTTOM_LEFT");

                AddExpected(
                    result,
                    bottom,
                    previousBottomRight,
                    "SIDE_RIGHT_BOTTOM");

                AddExpected(
                    result,
                    bottomRight,
                    previousTopRight,
                    "SIDE_RIGHT_BOTTOM_RIGHT");

                AddExpected(
                    result,
                    topRight,
                    previousTop,
                    "SIDE_RIGHT_TOP_RIGHT");
            }
        }
    }

    /// <summary>
    /// Reverses are gathered in a separate list so the loop never visits its own additions. Links
    /// that end at a node with IsExit set get no reverse.
    /// </summary>
    private void AddReverseEdges(List<ExpectedEdge> expectedEdges)
    {
        List<ExpectedEdge> reverseEdges = new List<ExpectedEdge>();

        for (int i = 0; i < expectedEdges.Count; i++)
        {
            ExpectedEdge edge = expectedEdges[i];

            if (edge.from == null || edge.to == null)
            {
                continue;
            }

            if (edge.to.IsExit)
            {
                continue;
            }

            string reverseName = BuildEdgeName(edge.to, edge.from);

            reverseEdges.Add(new ExpectedEdge(
                reverseName,
                edge.to,
                edge.from,
                "UP_REVERSE_OF_" + edge.category));
        }

        // If a reverse pair equals a pair already in the list, the dedup keeps the appended
        // reverse copy, so that link is reported under its UP_REVERSE_OF_ category.
        expectedEdges.AddRange(reverseEdges);

        RemoveDuplicateExpectedEdges(expectedEdges);
    }

    /// <summary>
    /// Pairs with a null node are discarded here. A node absent from the scene therefore shrinks
    /// the expected count instead of producing MISSING lines.
    /// </summary>
    private void AddExpected(
        List<ExpectedEdge> result,
        CapTrackNode from,
        CapTrackNode to,
        string category)
    {
        if (from == null || to == null)
        {
            return;
        }

        string expectedName = BuildEdgeName(from, to);

        result.Add(
            new ExpectedEdge(
                expectedName,
                from,
                to,
                category));
    }

    /// <summary>
    /// Uses the nodes' actual names, so alias spellings carry through. Example: Node_Top_2_1 to
    /// Node_Top-right_2_0 gives Edge_Top_2_1_To_Top-right_2_0.
    /// </summary>
    private string BuildEdgeName(CapTrackNode from, CapTrackNode to)
    {
        return $"Edge_{CleanNodeName(from.name)}_To_{CleanNodeName(to.name)}";
    }

    /// <summary>
    /// Blank names become NULL. Otherwise only one leading Node_ is stripped, and the check is
    /// case-sensitive.
    /// </summary>
    private string CleanNodeName(string nodeName)
    {
        if (string.IsNullOrWhiteSpace(nodeName))
        {
            return "NULL";
        }

        if (nodeName.StartsWith("Node_"))
        {
            return nodeName.Substring("Node_".Length);
        }

        return nodeName;
    }

    /// <summary>
    /// Linear scan over the cached edges, comparing both endpoint references; the first edge in
    /// hierarchy order wins if several link the same pair.
    /// </summary>
    private CapTrackEdge FindEdgeByNodes(CapTrackNode from, CapTrackNode to)
    {
        for (int i = 0; i < sceneEdges.Count; i++)
        {
            CapTrackEdge edge = sceneEdges[i];

            if (edge == null)
            {
                continue;
            }

            if (edge.FromNode == from && edge.ToNode == to)
            {
                return edge;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks backwards so RemoveAt never shifts entries not yet visited. The key uses instance IDs,
    /// so pairs count as duplicates by node identity, not by name. The last occurrence of each pair
    /// survives, and entries with a null end are removed.
    /// </summary>
    private void RemoveDuplicateExpectedEdges(List<ExpectedEdge> edges)
    {
        HashSet<string> usedPairs = new HashSet<string>();

        for (int i = edges.Count - 1; i >= 0; i--)
        {
            ExpectedEdge edge = edges[i];

            if (edge.from == null || edge.to == null)
            {
                edges.RemoveAt(i);
                continue;
            }

            string pairKey =
                $"{edge.from.GetInstanceID()}->{edge.to.GetInstanceID()}";

            if (usedPairs.Contains(pairKey))
            {
                edges.RemoveAt(i);
                continue;
            }

            usedPairs.Add(pairKey);
        }
    }

    /// <summary>
    /// Alternative spellings are tried in order and the first cached name wins. Unlike the diagonal
    /// helpers below, Top also accepts a name without the Node_ prefix.
    /// </summary>
    private CapTrackNode FindTopNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top_{row}_{column}",
            $"Node_Top-{row}_{column}",
            $"Top_{row}_{column}");
    }

    private CapTrackNode FindTopLeftNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top-left_{row}_{column}",
            $"Node_Top-Left_{row}_{column}",
            $"Node_TopLeft_{row}_{column}",
            $"Node_Top_Left_{row}_{column}");
    }

    private CapTrackNode FindTopRightNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Top-right_{row}_{column}",
            $"Node_Top-Right_{row}_{column}",
            $"Node_TopRight_{row}_{column}",
            $"Node_Top_Right_{row}_{column}");
    }

    private CapTrackNode FindBottomLeftNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom-left_{row}_{column}",
            $"Node_Bottom-Left_{row}_{column}",
            $"Node_BottomLeft_{row}_{column}",
            $"Node_Bottom_Left_{row}_{column}");
    }

    private CapTrackNode FindBottomRightNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom-right_{row}_{column}",
            $"Node_Bottom-Right_{row}_{column}",
            $"Node_BottomRight_{row}_{column}",
            $"Node_Bottom_Right_{row}_{column}");
    }

    private CapTrackNode FindBottomNode(int row, int column)
    {
        return FindNodeByNames(
            $"Node_Bottom_{row}_{column}",
            $"Node_Bottom-{row}_{column}",
            $"Bottom_{row}_{column}");
    }

    /// <summary>
    /// Accepts the index with or without the Node_ prefix; the index already includes
    /// exitIndexOffset.
    /// </summary>
    private CapTrackNode FindExitNode(int index)
    {
        return FindNodeByNames(
            $"Node_Exit_{index}",
            $"Exit_{index}");
    }

    /// <summary>
    /// Exact, case-sensitive dictionary lookups against the cache; returns null when no spelling
    /// matches, which callers treat as an absent node.
    /// </summary>
    private CapTrackNode FindNodeByNames(params string[] possibleNames)
    {
        for (int i = 0; i < possibleNames.Length; i++)
        {
            string possibleName = possibleNames[i];

            if (nodesByName.TryGetValue(possibleName, out CapTrackNode node))
            {
                return node;
            }
        }

        return null;
    }
}
