/*
 * Runs one cap through a track board's node graph and records every step for playback and
 * debugging. Simulate starts at the board's entry node. At each node it applies the placed module,
 * which changes the potion state, picks a steering action, or is only marked used. It then spends
 * durability, asks the board for the next edge and stores a CapRouteStep with that edge's world
 * path. The loop ends at an exit node, on a missing route or at the board's step limit. The final
 * state is then written back to the cap, and CapRunResult carries the steps plus summary and debug
 * text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// One recorded move from node to nextNode. State and durability are taken after this node's module
/// and durability cost were applied, and pathWorldPoints is the polyline to animate.
/// </summary>
[Serializable]
public class CapRouteStep
{
    public CapTrackNode node;
    public CapTrackNode nextNode;
    public CapTrackEdge edge;

    public ModuleInstance activatedModule;

    public PotionState potionStateAfterStep;

    public int durabilityAfterStep;

    public CapSteeringAction steeringActionAtStep;

    public string floatingText;
    public bool showFloatingText;

    public bool moduleActivated;

    public bool wasOverloadedAtStep;

    public bool capBentThisStep;
    public string capBentText;

    public HexExitReason exitReasonAtStep;

    public List<Vector3> pathWorldPoints = new List<Vector3>();

    /// <summary>
    /// Numbering is 1-based, so index 0 prints as "1.". The target shows EXIT whenever nextNode is
    /// null, which also covers steps that ended on a missing route.
    /// </summary>
    public string GetDebugLine(int stepIndex)
    {
        string fromName = node != null ? node.name : "No Node";
        string toName = nextNode != null ? nextNode.name : "EXIT";
        string edgeName = edge != null ? edge.name : "No Edge";
        string moduleName = activatedModule != null ? activatedModule.displayName : "нет насадки";
        string activatedText = moduleActivated ? "сработала" : "не сработала";
        string bentText = capBentThisStep ? " / КРЫШКА ПОГНУЛАСЬ" : string.Empty;

        return
            $"{stepIndex + 1}. " +
            $"{fromName} → {toName} / Edge: {edgeName} / " +
            $"{moduleName} ({activatedText}) / " +
            $"Steer: {steeringActionAtStep} / " +
            $"Durability: {durabilityAfterStep} / " +
            $"State: {potionStateAfterStep}" +
            bentText;
    }
}

[Serializable]
public class CapRunResult
{
    public CapInstance cap;

    public List<CapRouteStep> routeSteps = new List<CapRouteStep>();

    public PotionState finalPotionState;

    public bool wasOverloaded;

    /// <summary>
    /// Holds the exit node's ExitIndex only when the run ended at an exit, and
    /// MissingRouteExitIndex otherwise.
    /// </summary>
    public int exitIndex;

    public int startingDurability;
    /// <summary>
    /// Can be negative: after the cap bends, later durability-consuming nodes keep decrementing it.
    /// </summary>
    public int remainingDurability;

    public HexExitReason exitReason;

    public string GetSummary()
    {
        string capName = cap != null ? cap.displayName : "No Cap";
        string overloaded = wasOverloaded ? "ДА" : "нет";

        return
            $"{capName} → {finalPotionState} / " +
            $"Осталось прочности: {remainingDurability}/{startingDurability} / " +
            $"Перегруз: {overloaded} / Выход: {exitReason} #{exitIndex}";
    }

    /// <summary>
    /// Prints the summary line first, then one line per route step in order.
    /// </summary>
    public string GetFullDebugText()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        builder.AppendLine("=== CAP TRACK RUN RESULT ===");
        builder.AppendLine(GetSummary());
        builder.AppendLine("--- Route ---");

        for (int i = 0; i < routeSteps.Count; i++)
        {
            builder.AppendLine(routeSteps[i].GetDebugLine(i));
        }

        return builder.ToString();
    }
}

public static class CapSimulator
{
    /// <summary>
    /// Sentinel exit index for runs that did not finish at an exit node; it is also the starting
    /// value.
    /// </summary>
    private const int MissingRouteExitIndex = -999;

    public static CapRunResult Simulate(CapInstance cap, CapTrackBoard board)
    {
        CapRunResult result = new CapRunResult
        {
            cap = cap,
            exitIndex = MissingRouteExitIndex,
            exitReason = HexExitReason.None
        };

        // Early failures return before any step is recorded. A null cap leaves finalPotionState at
        // its default, while the other two cases report the cap's current stored state.
        if (cap == null)
        {
            Debug.LogError("CapSimulator получил null cap.");
            result.exitReason = HexExitReason.NoValidWall;
            return result;
        }

        if (board == null)
        {
            Debug.LogError("CapSimulator получил null CapTrackBoard.");
            result.finalPotionState = cap.storedState;
            result.exitReason = HexExitReason.NoValidWall;
            return result;
        }

        if (!board.HasValidBoard())
        {
            Debug.LogWarning("CapTrackBoard не имеет EntryNode.");
            result.finalPotionState = cap.storedState;
            result.exitReason = HexExitReason.NoEntrySocket;
            return result;
        }

        CapTrackNode currentNode = board.EntryNode;
        CapTrackEdge incomingEdge = null;

        // Called before the stored state and durability are read.
        cap.StraightenForMachineRun();

        PotionState state = cap.storedState;
        state.wasOverloaded = false;
        state.ClampValues();

        // Durability is at least 1. For example, baseDurability 0 becomes 1, so the first
        // durability-consuming node bends the cap.
        int durability = Mathf.Max(1, cap.baseDurability);
        result.startingDurability = durability;

        bool overloaded = false;
        bool skipModulesAfterBentNeck = false;

        for (int step = 0; step < board.MaxStepsPerCap; step++)
        {
            if (currentNode == null)
            {
                result.exitReason = HexExitReason.MissingRoute;
                result.exitIndex = MissingRouteExitIndex;
                break;
            }

            // If the entry node is itself an exit, the run ends with no recorded steps.
            if (currentNode.IsExit)
            {
                result.exitReason = HexExitReason.ExitedMachine;
                result.exitIndex = currentNode.ExitIndex;
                break;
            }

            // A module counts only on nodes that can hold one.
            ModuleInstance activatedModule =
                currentNode.CanHoldModule
                    ? currentNode.PlacedModule
                    : null;

            bool moduleActivated = false;
            bool showFloatingText = false;
            bool capBentThisStep = false;

            string floatingText = string.Empty;
            string capBentText = string.Empty;

            CapSteeringAction steeringActionAtStep = CapSteeringAction.Keep;

            // Potion-changing modules take priority over steering modules, and any other module is
            // only marked used. A module with null data still counts as activated and pops up its
            // displayName.
            if (!skipModulesAfterBentNeck && activatedModule != null)
            {
                if (activatedModule.data != null)
                {
                    if (activatedModule.data.ChangesPotionState())
                    {
                        state = activatedModule.ApplyTo(state);
                    }
                    else if (activatedModule.data.ChoosesDirection())
                    {
                        steeringActionAtStep = activatedModule.GetSteeringActionForState(state);
                    }
                    else
                    {
                        activatedModule.MarkUsed();
                    }
                }

                moduleActivated = true;
                showFloatingText = true;

                floatingText = BuildModulePopupText(activatedModule);
            }
            else if (skipModulesAfterBentNeck && activatedModule != null)
            {
                moduleActivated = false;
                showFloatingText = true;
                floatingText = "Не сработало\nкрышка погнута";
            }

            if (currentNode.ConsumesDurabilityOnHit)
            {
                durability--;
            }

            // The cap bends only once, and only when at least one more step remains. Durability is
            // forced to 0 at that point. The module on the bending node has already been applied,
            // so only later modules are skipped. Example: durability 2 with consuming hits at
            // steps 0 and 1 bends at step 1. A third hit leaves -1.
            if (!overloaded && durability <= 0 && step < board.MaxStepsPerCap - 1)
            {
                overloaded = true;
                skipModulesAfterBentNeck = true;
                state.wasOverloaded = true;
                durability = 0;

                cap.MarkBent();

                capBentThisStep = true;
                capBentText = "Крышка погнулась!";
            }

            // The incoming edge and this step's steering action let the node choose among its
            // outgoing edges.
            bool hasNextEdge = board.TryChooseNextEdge(
                currentNode,
                incomingEdge,
                steeringActionAtStep,
                out CapTrackEdge nextEdge);

            CapTrackNode nextNode =
                hasNextEdge && nextEdge != null
                    ? nextEdge.ToNode
                    : null;

            // Without an edge, the step animates a short fallback drop from the node instead.
            List<Vector3> stepPath =
                hasNextEdge && nextEdge != null
                    ? nextEdge.BuildWorldPath()
                    : BuildEmergencyPath(currentNode, board);

            HexExitReason stepExitReason = HexExitReason.None;

            // An edge with a null ToNode leaves this step's reason as None, but the check below
            // still ends the run as MissingRoute.
            if (!hasNextEdge || nextEdge == null)
            {
                stepExitReason = HexExitReason.MissingRoute;
            }
            else if (nextNode != null && nextNode.IsExit)
            {
                stepExitReason = HexExitReason.ExitedMachine;
            }

            CapRouteStep routeStep = new CapRouteStep
            {
                node = currentNode,
                nextNode = nextNode,
                edge = nextEdge,
                activatedModule = activatedModule,
                potionStateAfterStep = state,
                durabilityAfterStep = durability,
                steeringActionAtStep = steeringActionAtStep,
                pathWorldPoints = stepPath,
                floatingText = floatingText,
                showFloatingText = showFloatingText,
                moduleActivated = moduleActivated,
                wasOverloadedAtStep = overloaded,
                capBentThisStep = capBentThisStep,
                capBentText = capBentText,
                exitReasonAtStep = stepExitReason
            };

            result.routeSteps.Add(routeStep);

            if (!hasNextEdge || nextNode == null)
            {
                result.exitReason = HexExitReason.MissingRoute;
                result.exitIndex = MissingRouteExitIndex;
                break;
            }

            if (nextNode.IsExit)
            {
                result.exitReason = HexExitReason.ExitedMachine;
                result.exitIndex = nextNode.ExitIndex;
                break;
            }

            incomingEdge = nextEdge;
            currentNode = nextNode;

            // Reaching the last allowed step without exiting marks the run as step-limited.
            if (step == board.MaxStepsPerCap - 1)
            {
                result.exitReason = HexExitReason.MaxStepsReached;
            }
        }

        // Fallback so a finished run never reports None.
        if (result.exitReason == HexExitReason.None)
        {
            result.exitReason = HexExitReason.MaxStepsReached;
        }

        // Modules may have moved values during the run, so they are clamped again before being
        // stored.
        state.ClampValues();

        result.wasOverloaded = overloaded;
        result.remainingDurability = durability;
        result.finalPotionState = state;

        // The outcome becomes the cap's stored state and is also recorded in its memory.
        cap.storedState = state;
        cap.RecordPotionStateMemory(state);

        return result;
    }

    /// <summary>
    /// Builds a two-point path from the node's hit position to the board's emergency exit point. It
    /// returns an empty list if either argument is null.
    /// </summary>
    private static List<Vector3> BuildEmergencyPath(
        CapTrackNode currentNode,
        CapTrackBoard board)
    {
        List<Vector3> points = new List<Vector3>();

        if (currentNode == null || board == null)
        {
            return points;
        }

        points.Add(currentNode.HitWorldPosition);
        points.Add(board.GetEmergencyExitPosition(currentNode));

        return points;
    }

    /// <summary>
    /// Returns an empty string for no module, the display name when the module has no data, and
    /// otherwise the data's short effect text.
    /// </summary>
    private static string BuildModulePopupText(ModuleInstance module)
    {
        if (module == null) return string.Empty;
        if (module.data == null) return module.displayName;

        return module.data.GetShortEffectText();
    }
}
