/*
 * Interactable that starts the day's machine run. Both the prompt and availability come from
 * DayManager.CanStartMachine, and its reason text becomes the prompt when a start is refused.
 * Interact asks DayManager to begin the run, then starts a coroutine. The coroutine takes every
 * loaded cap from the loader and, for each cap, simulates it on the board, waits for its animation
 * and bottles it. It then shows all results and tells DayManager the run has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// The machine's lever: starts the day's run, sends every loaded cap through the board one after
/// another with its animation, bottles each result and shows them all at the end.
/// </summary>
public class HexMachineLever : MonoBehaviour, IInteractable
{
    [Header("References")]
    [SerializeField] private DayManager dayManager;
    [SerializeField] private CapLoader capLoader;
    [SerializeField] private CapTrackBoard board;
    [SerializeField] private CapVisualMover visualMover;
    [SerializeField] private BottlingMachine bottlingMachine;
    [SerializeField] private MachineResultUI resultUI;

    private void Awake()
    {
        if (dayManager == null)
            dayManager = FindFirstObjectByType<DayManager>();

        if (capLoader == null)
            capLoader = FindFirstObjectByType<CapLoader>();

        if (board == null)
            board = FindFirstObjectByType<CapTrackBoard>();

        if (visualMover == null)
            visualMover = FindFirstObjectByType<CapVisualMover>();

        if (bottlingMachine == null)
            bottlingMachine = FindFirstObjectByType<BottlingMachine>();

        if (resultUI == null)
            resultUI = FindFirstObjectByType<MachineResultUI>();
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (dayManager == null)
            return "Не назначен DayManager";

        // The same check feeds GetPrompt and CanInteract, so the prompt always explains why E does
        // nothing.
        if (dayManager.CanStartMachine(capLoader, out string reason))
            return "E — запустить машину";

        return reason;
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return dayManager != null && dayManager.CanStartMachine(capLoader, out _);
    }

    public void Interact(PlayerInteractor interactor)
    {
        // BeginMachineRun is checked again here rather than trusting CanInteract. dayManager is
        // used without a null check; PlayerInteractor only calls Interact after CanInteract, which
        // requires it.
        if (!dayManager.BeginMachineRun(capLoader, out string reason))
        {
            Debug.LogWarning($"Машина не запущена: {reason}", this);
            return;
        }

        TutorialManager.NotifyMachineStarted();
        StartCoroutine(RunMachine());
    }

    private IEnumerator RunMachine()
    {
        // The loader hands over all its caps at once, so caps loaded during the run are not part
        // of this list.
        List<CapInstance> caps = capLoader.TakeAllCapsForMachineRun();
        List<CapRunResult> results = new List<CapRunResult>();

        Debug.Log($"Машина запущена: крышек {caps.Count}", this);

        foreach (CapInstance cap in caps)
        {
            // The result is computed before anything animates, and the visual only replays that
            // finished result.
            CapRunResult result = CapSimulator.Simulate(cap, board);
            results.Add(result);

            // Yielding on what PlayRun returns makes the coroutine wait for it, so caps animate
            // one after another and each is bottled only after its animation.
            if (visualMover != null)
                yield return visualMover.PlayRun(result);

            if (bottlingMachine != null)
                bottlingMachine.CreateAndSendBottle(cap, result.finalPotionState);
        }

        if (resultUI != null)
            resultUI.ShowResults(results);

        // This is reached only after every cap and the results screen, so the run stays in
        // progress for the whole animation.
        dayManager.FinishMachineRun();
    }
}
