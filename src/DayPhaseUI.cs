/*
 * Shows the DayManager's current day number and phase name in a text label, rewriting the whole
 * label whenever the manager raises PhaseChanged or DayChanged. The label and manager are found
 * automatically if not assigned, and the first text is written in Start.
 */
using UnityEngine;
using TMPro;
using IxlaRen.HexagonalCapFactory;

public class DayPhaseUI : MonoBehaviour
{
    [SerializeField] private DayManager dayManager;
    [SerializeField] private TMP_Text label;

    private void Awake()
    {
        if (label == null)
        {
            label = GetComponent<TMP_Text>();
        }

        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }
    }

    /// <summary>
    /// Subscribes only if Awake found a manager; unlike the lever, this method does not look it up
    /// again.
    /// </summary>
    private void OnEnable()
    {
        if (dayManager != null)
        {
            dayManager.PhaseChanged += RefreshPhase;
            dayManager.DayChanged += RefreshDay;
        }
    }

    private void Start()
    {
        RefreshAll();
    }

    private void OnDisable()
    {
        if (dayManager != null)
        {
            dayManager.PhaseChanged -= RefreshPhase;
            dayManager.DayChanged -= RefreshDay;
        }
    }

    /// <summary>
    /// Both event handlers ignore their argument and rebuild the label from the manager's current
    /// properties.
    /// </summary>
    private void RefreshPhase(DayPhase phase)
    {
        RefreshAll();
    }

    private void RefreshDay(int day)
    {
        RefreshAll();
    }

    private void RefreshAll()
    {
        if (label == null || dayManager == null)
            return;

        // Produces two lines; for example, day 3 in ShopOpen gives a day line with 3 and a phase
        // line with the shop-open name.
        label.text = $"День: {dayManager.DayNumber}\nФаза: {GetPhaseName(dayManager.CurrentPhase)}";
    }

    private string GetPhaseName(DayPhase phase)
    {
        switch (phase)
        {
            case DayPhase.MorningPrep:
                return "Утро / подготовка";
            case DayPhase.MachineRunning:
                return "Машина работает";
            case DayPhase.ReadyToOpen:
                return "Готово к открытию";
            case DayPhase.ShopOpen:
                return "Мастерская открыта";
            case DayPhase.DayWrapUp:
                return "Конец дня";
            // A phase with no translated name falls back to its enum name.
            default:
                return phase.ToString();
        }
    }
}
