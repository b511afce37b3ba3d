/*
 * Shows a short world-space text popup that rises, fades and then destroys its own GameObject.
 * Initialize sets the text, records the start point and starts the lifetime coroutine. Each frame
 * that coroutine moves the transform up from the start point and sets the CanvasGroup alpha.
 * LateUpdate separately turns the object toward the camera after that motion.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CapTrackFloatingPopup : MonoBehaviour
{
    [Header("Motion")]
    [SerializeField] private float lifetime = 0.75f;
    [SerializeField] private float moveUpDistance = 0.18f;
    /// <summary>
    /// Sampled with time normalized to 0..1; the default curve takes alpha from 1 down to 0.
    /// </summary>
    [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Header("References")]
    [SerializeField] private TMP_Text label;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Camera targetCamera;

    [Header("Billboard")]
    [SerializeField] private bool faceCamera = true;

    private Vector3 startPosition;
    private Coroutine routine;

    private void Awake()
    {
        if (label == null)
            label = GetComponentInChildren<TMP_Text>();

        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        if (targetCamera == null)
            targetCamera = Camera.main;
    }

    public void Initialize(string text)
    {
        if (label != null)
            label.text = text;

        startPosition = transform.position;

        if (canvasGroup != null)
            canvasGroup.alpha = 1f;

        // Calling Initialize again restarts the rise and fade from the current position, so two
        // coroutines never drive one transform.
        if (routine != null)
            StopCoroutine(routine);

        routine = StartCoroutine(LifetimeRoutine());
    }

    private void LateUpdate()
    {
        if (!faceCamera)
            return;

        if (targetCamera == null)
            targetCamera = Camera.main;

        if (targetCamera == null)
            return;

        Vector3 direction = transform.position - targetCamera.transform.position;

        if (direction.sqrMagnitude <= 0.0001f)
            return;

        // Points the popup's forward axis along the ray from the camera to the popup. The check
        // above skips this when the two positions coincide and the direction would be zero.
        transform.rotation = Quaternion.LookRotation(direction);
    }

    private IEnumerator LifetimeRoutine()
    {
        float timer = 0f;

        // Uses scaled time, so the popup holds still while Time.timeScale is 0. If lifetime is 0
        // or less, the loop never runs and the object is destroyed on the first step.
        while (timer < lifetime)
        {
            timer += Time.deltaTime;
            // Example: lifetime 0.75, moveUpDistance 0.18 and timer 0.375 give normalized 0.5, a
            // rise of 0.09 and, with the default curve, alpha 0.5.
            float normalized = Mathf.Clamp01(timer / lifetime);

            transform.position = startPosition + Vector3.up * (moveUpDistance * normalized);

            if (canvasGroup != null)
            {
                float fade = fadeCurve != null ? fadeCurve.Evaluate(normalized) : 1f - normalized;
                canvasGroup.alpha = fade;
            }

            yield return null;
        }

        Destroy(gameObject);
    }
}
