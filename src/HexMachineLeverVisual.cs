/*
 * Shows either an idle or a pulled lever object, based on the DayManager's machine state, and
 * refreshes on every phase change. The subscription is added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class HexMachineLeverVisual : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayManager dayManager;

    [Header("Lever Visuals")]
    [SerializeField] private GameObject idleLeverVisual;
    [SerializeField] private GameObject pulledLeverVisual;

    [Header("Settings")]
    [SerializeField] private bool stayPulledAfterMachineRun = true;

    private void Awake()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }
    }

    private void OnEnable()
    {
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }

        if (dayManager != null)
        {
            dayManager.PhaseChanged += HandlePhaseChanged;
        }

        RefreshVisuals();
    }

    private void Start()
    {
        RefreshVisuals();
    }

    private void OnDisable()
    {
        if (dayManager != null)
        {
            dayManager.PhaseChanged -= HandlePhaseChanged;
        }
    }

    private void HandlePhaseChanged(DayPhase phase)
    {
        RefreshVisuals();
    }

    public void RefreshVisuals()
    {
        // Without a DayManager, both visuals keep their current active state.
        if (dayManager == null)
        {
            return;
        }

        bool pulled = dayManager.MachineRunning;

        // When enabled, the lever also stays pulled for the rest of the day after a run.
        if (stayPulledAfterMachineRun)
        {
            pulled = dayManager.MachineRunning || dayManager.HasMachineRunToday;
        }

        if (idleLeverVisual != null)
        {
            idleLeverVisual.SetActive(!pulled);
        }

        if (pulledLeverVisual != null)
        {
            pulledLeverVisual.SetActive(pulled);
        }
    }
}
