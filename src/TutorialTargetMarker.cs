/*
 * Keeps a marker hovering above a tutorial target. SetTarget shows or hides markerRoot and snaps
 * the marker to the target. LateUpdate, after all Update calls of the frame, places it at the
 * target plus worldOffset with a sine bob and turns it to face the main camera.
 */
using UnityEngine;

public class TutorialTargetMarker : MonoBehaviour
{
    [Header("Visual")]
    [SerializeField] private GameObject markerRoot;
    [SerializeField] private Vector3 worldOffset = new Vector3(0f, 1.25f, 0f);
    [SerializeField] private bool followTarget = true;
    [SerializeField] private bool faceCamera = true;

    [Header("Motion")]
    [SerializeField] private float bobAmplitude = 0.08f;
    [SerializeField] private float bobSpeed = 4f;

    private Transform target;

    private void Awake()
    {
        if (markerRoot == null)
            markerRoot = gameObject;

        // Starts hidden; when markerRoot is this object, deactivating it also stops LateUpdate
        // until a target is set.
        SetTarget(null);
    }

    private void LateUpdate()
    {
        if (target == null)
            return;

        if (followTarget)
        {
            // Example: amplitude 0.08 and speed 4 swing the marker up to 0.08 above and below the
            // offset, about one cycle every 1.57 s.
            Vector3 bob = Vector3.up * (Mathf.Sin(Time.time * bobSpeed) * bobAmplitude);
            transform.position = target.position + worldOffset + bob;
        }

        if (faceCamera && Camera.main != null)
        {
            Vector3 direction = transform.position - Camera.main.transform.position;
            if (direction.sqrMagnitude > 0.001f)
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
        }
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;

        if (markerRoot != null)
            markerRoot.SetActive(target != null);

        // This is the only placement when followTarget is off; otherwise LateUpdate keeps moving
        // the marker with the target.
        if (target != null)
            transform.position = target.position + worldOffset;
    }
}
