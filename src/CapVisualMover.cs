/*
 * Animates a cap visual along the route of a finished run and plays feedback at each node. PlayRun
 * is a coroutine that spawns one visual at the first path point. For each route step it plays
 * sounds and popups and pauses, then moves through that step's path points; at the end it destroys
 * the visual. Move duration shrinks with the step index and with the cap's place in a series of
 * runs, and the series resets after an idle gap. The spin angle is carried in a field across
 * segments, so rotation continues smoothly through a whole run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapVisualMover : MonoBehaviour
{
    [Header("Visual")]
    [SerializeField] private GameObject capVisualPrefab;

    [Header("Visual Orientation")]
    [SerializeField] private Vector3 capVisualEulerRotation = new Vector3(90f, 0f, 0f);
    [SerializeField] private bool spinWhileMoving = true;
    [SerializeField] private Vector3 localSpinAxis = Vector3.right;
    /// <summary>
    /// Degrees turned between each pair of consecutive path points, not per route step. A step
    /// whose path has four points turns three times this amount.
    /// </summary>
    [SerializeField] private float spinDegreesPerSegment = 180f;

    [Header("Timing")]
    [SerializeField] private float moveDurationPerSegment = 0.14f;
    /// <summary>
    /// Lower bound applied last, after both multipliers.
    /// </summary>
    [SerializeField] private float minMoveDurationPerSegment = 0.045f;

    [SerializeField, Range(0.5f, 1f)]
    private float accelerationMultiplierPerStep = 0.92f;

    [SerializeField] private float hitPause = 0.045f;
    /// <summary>
    /// Wait after the last move and before the visual is destroyed. The idle timer is started
    /// before this pause.
    /// </summary>
    [SerializeField] private float finishPause = 0.12f;

    [Header("Cap Sequence Acceleration")]
    [Tooltip("Если включено, каждая следующая крышка в серии стартует быстрее предыдущей.")]
    [SerializeField] private bool accelerateEachNextCap = true;

    [Tooltip("Множитель скорости для каждой следующей крышки. 0.9 значит: каждая следующая крышка примерно на 10% быстрее.")]
    [SerializeField, Range(0.5f, 1f)]
    private float accelerationMultiplierPerCap = 0.88f;

    [Tooltip("Минимальный множитель длительности для стартовой скорости крышки. Не даёт крышкам стать слишком быстрыми.")]
    [SerializeField, Range(0.05f, 1f)]
    private float minCapSequenceDurationMultiplier = 0.35f;

    [Tooltip("Если между крышками прошло больше этого времени, серия сбрасывается. Нужно, чтобы новый запуск машины не начинался сразу на максимальной скорости.")]
    [SerializeField] private float resetSequenceAfterIdleSeconds = 2f;

    [Header("Animation")]
    [SerializeField] private AnimationCurve moveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Popup")]
    [SerializeField] private CapTrackHitPopupSpawner popupSpawner;

    [SerializeField] private Vector3 bentPopupOffset = new Vector3(0f, 0.16f, 0f);
    [SerializeField] private bool invertSpinDirection;

    private GameObject spawnedCapVisual;
    /// <summary>
    /// Number of caps started in the current series. PlayRun reads it before incrementing, so the
    /// first cap gets index 0.
    /// </summary>
    private int playedCapsInCurrentSequence;
    /// <summary>
    /// The value -999 makes the idle check pass on the first run after startup or after a reset.
    /// </summary>
    private float lastRunFinishTime = -999f;
    /// <summary>
    /// Running spin total for the current run. Every MoveVisual call adds to it, and PlayRun sets
    /// it back to zero at the start of each run.
    /// </summary>
    private float currentRunSpinDegrees;

    private void Awake()
    {
        // Falls back to the first spawner found in the scene. If there is none, ShowPopup simply
        // does nothing.
        if (popupSpawner == null)
            popupSpawner = FindFirstObjectByType<CapTrackHitPopupSpawner>();
    }

    /// <summary>
    /// Returns the series to its starting state, so the next run plays at the full base duration.
    /// </summary>
    public void ResetCapSequenceSpeedRamp()
    {
        playedCapsInCurrentSequence = 0;
        lastRunFinishTime = -999f;
    }

    public IEnumerator PlayRun(CapRunResult result)
    {
        if (result == null || result.routeSteps == null || result.routeSteps.Count == 0)
            yield break;

        if (capVisualPrefab == null)
        {
            Debug.LogWarning("CapVisualMover: не назначен CapVisualPrefab.", this);
            yield break;
        }

        // Example with the default 2 seconds: a run started 1.5 s after the last one finished
        // continues the series, while one started 3 s later restarts at index 0.
        if (Time.time - lastRunFinishTime > resetSequenceAfterIdleSeconds)
            playedCapsInCurrentSequence = 0;

        int capSequenceIndex = playedCapsInCurrentSequence;

        // When acceleration is off, the counter is left unchanged, and GetMoveDurationForStep
        // ignores it anyway.
        if (accelerateEachNextCap)
            playedCapsInCurrentSequence++;

        currentRunSpinDegrees = 0f;

        // The field holds only one visual, so any visual left by an earlier run is dropped before
        // a new one is spawned.
        ClearVisual();

        List<Vector3> firstStepPath = result.routeSteps[0].pathWorldPoints;

        // This exit happens after the series counter has already advanced, so a run with an empty
        // first path still counts toward acceleration.
        if (firstStepPath == null || firstStepPath.Count == 0)
            yield break;

        Quaternion baseRotation = Quaternion.Euler(capVisualEulerRotation);

        spawnedCapVisual = Instantiate(
            capVisualPrefab,
            firstStepPath[0],
            baseRotation
        );

        CapVisualObject visualObject = spawnedCapVisual.GetComponent<CapVisualObject>();

        if (visualObject != null)
            visualObject.Initialize(result.cap, true);

        for (int i = 0; i < result.routeSteps.Count; i++)
        {
            CapRouteStep step = result.routeSteps[i];

            /*
             * ВАЖНО:
             *
             * Пауза и вспышка происходят на той же вершине,
             * которую только что прошла крышка.
             *
             * Никакого анимированного перехода к этой вершине нет.
             */
            PlayStepFeedback(step);

            yield return new WaitForSeconds(hitPause);

            // Computed per step, so later steps of one run move faster, as do later caps in a
            // series.
            float segmentDuration = GetMoveDurationForStep(i, capSequenceIndex);

            /*
             * Сегмент маршрута:
             *
             * current node -> next node
             */
            yield return MoveAlongPath(
                step.pathWorldPoints,
                baseRotation,
                segmentDuration
            );
        }

        // Recorded after the last move but before finishPause. A run that exits early or is
        // stopped leaves the previous time in place.
        lastRunFinishTime = Time.time;

        yield return new WaitForSeconds(finishPause);

        ClearVisual();
    }

    private void PlayStepFeedback(CapRouteStep step)
    {
        if (step == null)
            return;

        // Read once per step and passed to GetPopupWorldPosition for both popups.
        Camera camera = Camera.main;

        if (step.node != null)
        {
            // Hit feedback needs both the flag and a module reference.
            if (step.moduleActivated && step.activatedModule != null)
            {
                step.node.PlayHitFeedback();
                GameAudioManager.PlaySfx(SfxId.Cap_HitModule, 0.75f);
            }

            if (step.showFloatingText)
            {
                Vector3 textPosition =
                    step.node.GetPopupWorldPosition(camera);

                ShowPopup(
                    step.floatingText,
                    textPosition
                );
            }

            if (step.capBentThisStep)
            {
                // Uses the same anchor as the floating text, raised by bentPopupOffset so the two
                // popups are not placed at one point when both appear in the same step.
                Vector3 bentPosition =
                    step.node.GetPopupWorldPosition(camera) +
                    bentPopupOffset;

                ShowPopup(
                    step.capBentText,
                    bentPosition
                );
                GameAudioManager.PlaySfx(SfxId.Cap_Bent, 1f);
            }
        }
    }

    private void ShowPopup(string text, Vector3 position)
    {
        if (popupSpawner == null)
            return;

        popupSpawner.ShowPopup(text, position);
    }

    /// <summary>
    /// Example with defaults, step 3 of the third cap in a series (index 2): 0.14 × 0.92^3 × 0.88^2
    /// = 0.14 × 0.7787 × 0.7744 ≈ 0.084 s, which is above the 0.045 floor. The cap factor stops
    /// falling at 0.35, which 0.88 reaches from index 9 (0.88^9 ≈ 0.317). Negative indices are
    /// treated as 0.
    /// </summary>
    private float GetMoveDurationForStep(int stepIndex, int capSequenceIndex)
    {
        float stepMultiplier =
            Mathf.Pow(
                accelerationMultiplierPerStep,
                Mathf.Max(0, stepIndex)
            );

        float capSequenceMultiplier = 1f;

        if (accelerateEachNextCap)
        {
            /*
             * 0-я крышка в серии:
             * x^0 = 1
             *
             * 1-я крышка:
             * 0.88
             *
             * 2-я крышка:
             * 0.88 * 0.88 = 0.7744
             *
             * И так далее.
             */
            capSequenceMultiplier =
                Mathf.Pow(
                    accelerationMultiplierPerCap,
                    Mathf.Max(0, capSequenceIndex)
                );

            capSequenceMultiplier = Mathf.Max(
                minCapSequenceDurationMultiplier,
                capSequenceMultiplier
            );
        }

        float duration =
            moveDurationPerSegment *
            stepMultiplier *
            capSequenceMultiplier;

        return Mathf.Max(
            minMoveDurationPerSegment,
            duration
        );
    }

    private IEnumerator MoveAlongPath(
        List<Vector3> path,
        Quaternion baseRotation,
        float segmentDuration
    )
    {
        if (spawnedCapVisual == null)
            yield break;

        // A path with fewer than two points has nothing to move between, so the step ends without
        // any wait.
        if (path == null || path.Count < 2)
            yield break;

        // Each pair of neighbouring points is its own segment with the full segmentDuration, so a
        // step's total time grows with its point count.
        for (int i = 0; i < path.Count - 1; i++)
        {
            yield return MoveVisual(
                from: path[i],
                to: path[i + 1],
                baseRotation: baseRotation,
                segmentDuration: segmentDuration
            );
        }
    }

    private IEnumerator MoveVisual(
        Vector3 from,
        Vector3 to,
        Quaternion baseRotation,
        float segmentDuration
    )
    {
        if (spawnedCapVisual == null)
            yield break;

        float timer = 0f;
        // Spin for this segment starts from the run's running total, so each segment continues
        // where the previous one stopped.
        float startSpinDegrees = currentRunSpinDegrees;
        float spinDirection = invertSpinDirection ? -1f : 1f;

        // When segmentDuration is zero or less, the loop never runs and the code after it places
        // the visual immediately.
        while (timer < segmentDuration)
        {
            timer += Time.deltaTime;

            // Time.deltaTime can push timer past segmentDuration; the clamp keeps the last frame
            // at normalized time 1.
            float normalizedTime =
                Mathf.Clamp01(timer / segmentDuration);

            float curveTime =
                moveCurve != null
                    ? moveCurve.Evaluate(normalizedTime)
                    : normalizedTime;

            // Vector3.Lerp clamps its t to 0..1, so a curve that overshoots affects the spin but
            // not the position.
            spawnedCapVisual.transform.position =
                Vector3.Lerp(from, to, curveTime);

            if (spinWhileMoving)
            {
                float currentSegmentSpinDegrees =
                    startSpinDegrees +
                    (spinDirection * spinDegreesPerSegment * curveTime);

                // Multiplying the base rotation by the spin turns the visual about localSpinAxis
                // in the base orientation's own frame.
                spawnedCapVisual.transform.rotation =
                    baseRotation *
                    GetSpinRotation(currentSegmentSpinDegrees);
            }
            else
            {
                spawnedCapVisual.transform.rotation = baseRotation;
            }

            yield return null;
        }

        // Set from the exact per-segment amount rather than the last frame's value, so frame
        // timing adds no drift. With 180 degrees per segment, three segments always total exactly
        // 540.
        currentRunSpinDegrees =
            startSpinDegrees +
            (spinDirection * spinDegreesPerSegment);

        spawnedCapVisual.transform.position = to;

        if (spinWhileMoving)
        {
            spawnedCapVisual.transform.rotation =
                baseRotation *
                GetSpinRotation(currentRunSpinDegrees);
        }
        else
        {
            spawnedCapVisual.transform.rotation = baseRotation;
        }
    }

    private Quaternion GetSpinRotation(float spinDegrees)
    {
        Vector3 axis = localSpinAxis;

        // A near-zero axis cannot be normalized, so it falls back to Vector3.right.
        if (axis.sqrMagnitude <= 0.0001f)
            axis = Vector3.right;

        axis.Normalize();

        return Quaternion.AngleAxis(
            spinDegrees,
            axis
        );
    }

    private void ClearVisual()
    {
        if (spawnedCapVisual != null)
            Destroy(spawnedCapVisual);

        // Set to null even when the object was already gone, so the null checks in MoveAlongPath
        // and MoveVisual stop any further movement.
        spawnedCapVisual = null;
    }
}
