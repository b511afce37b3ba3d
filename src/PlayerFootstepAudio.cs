/*
 * Plays a footstep sound while the object moves horizontally, measuring speed from the change in
 * its position between frames. Each Update drops the vertical part of the movement. A step plays
 * only above a minimum speed, only while grounded if that is required, and only once the scheduled
 * step time has passed. Faster movement shortens the gap to the next step.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Добавь этот компонент на игрока.
/// Он автоматически проигрывает SFX шага, пока игрок реально движется по земле.
///
/// Важно: он ничего не меняет в движении/камере и не требует изменений в других скриптах.
/// Основан на изменении позиции и CharacterController.isGrounded.
/// </summary>
public class PlayerFootstepAudio : MonoBehaviour
{
    [Header("SFX")]
    [SerializeField] private SfxId footstepSfx = SfxId.Footstep;
    [SerializeField, Range(0f, 2f)] private float volumeScale = 0.75f;

    [Header("References")]
    [SerializeField] private CharacterController characterController;

    [Header("Movement Detection")]
    [SerializeField] private bool requireGrounded = true;
    [SerializeField, Min(0f)] private float minimumHorizontalSpeed = 0.08f;
    [SerializeField, Min(0.05f)] private float stepInterval = 0.42f;

    [SerializeField, Min(0.1f)] private float referenceSpeed = 4f;
    [SerializeField, Range(0.2f, 2f)] private float minIntervalMultiplier = 0.65f;
    [SerializeField, Range(0.2f, 2f)] private float maxIntervalMultiplier = 1.35f;

    [Header("Debug")]
    [SerializeField] private bool drawDebug = false;

    private Vector3 previousPosition;
    private float nextStepTime;

    private void Awake()
    {
        if (characterController == null)
            characterController = GetComponent<CharacterController>();

        previousPosition = transform.position;
    }

    private void OnEnable()
    {
        // Resetting the stored position stops movement made while the component was disabled from
        // counting as one large step. The first step also waits 0.1 s.
        previousPosition = transform.position;
        nextStepTime = Time.time + 0.1f;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // A zero frame time, as when time is paused, would make the speed division meaningless, so
        // such a frame only refreshes the stored position.
        if (dt <= 0f)
        {
            previousPosition = transform.position;
            return;
        }

        Vector3 currentPosition = transform.position;
        Vector3 moveDelta = currentPosition - previousPosition;
        previousPosition = currentPosition;

        moveDelta.y = 0f;
        float horizontalSpeed = moveDelta.magnitude / dt;

        if (drawDebug)
            Debug.DrawRay(transform.position, moveDelta.normalized, Color.yellow);

        if (horizontalSpeed < minimumHorizontalSpeed)
            return;

        // Without a CharacterController the grounded check is skipped instead of blocking steps.
        if (requireGrounded && characterController != null && !characterController.isGrounded)
            return;

        if (Time.time < nextStepTime)
            return;

        GameAudioManager.PlaySfx(footstepSfx, volumeScale);

        float speedRatio = referenceSpeed > 0f
            ? Mathf.Clamp(horizontalSpeed / referenceSpeed, 0.25f, 2f)
            : 1f;

        // Example with referenceSpeed 4 and stepInterval 0.42: at speed 2 the ratio is 0.5 and its
        // inverse 2 clamps to 1.35, giving 0.567 s. At speed 8 the inverse 0.5 clamps to 0.65,
        // giving 0.273 s.
        float intervalMultiplier = Mathf.Clamp(
            1f / speedRatio,
            minIntervalMultiplier,
            maxIntervalMultiplier
        );

        nextStepTime = Time.time + stepInterval * intervalMultiplier;
    }
}
