/*
 * Shows one of two curtain objects according to the shop phase reported by a DayManager. The
 * manager comes from the inspector or is found in the scene, and its PhaseChanged event is
 * subscribed only while the component is enabled. Each phase change, each enable and Start call
 * RefreshVisuals, which activates the closed object and hides the open one, or the reverse.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

// BarCurtainVisual
// Только включает и выключает объекты занавески.
public class BarCurtainVisual : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private DayManager dayManager;

    [Header("Curtain Visuals")]
    [SerializeField] private GameObject closedCurtainVisual;
    [SerializeField] private GameObject openCurtainVisual;

    [Header("Settings")]
    [SerializeField] private bool openOnlyDuringShopOpen = true;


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
        if (dayManager == null)
        {
            return;
        }

        // With the flag off, the curtain also stays open during day wrap-up; with it on, it is
        // open only while the shop is open.
        bool shouldBeOpen = openOnlyDuringShopOpen
            ? dayManager.IsShopOpen
            : dayManager.IsShopOpen || dayManager.IsDayWrapUp;

        if (closedCurtainVisual != null)
        {
            closedCurtainVisual.SetActive(!shouldBeOpen);
        }

        if (openCurtainVisual != null)
        {
            openCurtainVisual.SetActive(shouldBeOpen);
        }
    }
}
