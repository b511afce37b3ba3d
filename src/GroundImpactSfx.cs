using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Короткий звук ударения предмета о любую поверхность.
/// Самый простой вариант для физических объектов.
///
/// Как использовать:
/// 1. Повесить на Rigidbody-объект вроде бутылки или предмета.
/// 2. Назначить SFX удара или оставить fallback на Item_Drop.
/// 3. Нужен Collider на этом же объекте.
/// </summary>
[RequireComponent(typeof(Collider))]
public class GroundImpactSfx : MonoBehaviour
{
    [Header("SFX")]
    [SerializeField] private SfxId impactSfx = SfxId.Item_Impact;
    [SerializeField] private SfxId fallbackSfx = SfxId.Item_Drop;
    [SerializeField, Range(0f, 2f)] private float volumeScale = 0.85f;

    [Header("Impact")]
    [SerializeField, Min(0f)] private float minimumRelativeVelocity = 1.2f;
    [SerializeField, Min(0f)] private float cooldown = 0.15f;
    [SerializeField] private bool playAtPosition = true;

    [Header("Optional Ground Filter")]
    [SerializeField] private bool useLayerFilter = false;
    [SerializeField] private LayerMask allowedLayers = ~0;

    /// <summary>
    /// Starting far in the past lets the very first impact play at once.
    /// </summary>
    private float lastPlayTime = -100f;

    void OnCollisionEnter(Collision collision)
    {
        if (collision == null) return;
        // The cooldown is measured from the last sound that actually played. Rejected hits do not
        // restart it.
        if (Time.time < lastPlayTime + cooldown) return;

        if (useLayerFilter && !IsLayerAllowed(collision.gameObject.layer)) return;

        float speed = collision.relativeVelocity.magnitude;
        if (speed < minimumRelativeVelocity) return;

        // Volume grows linearly up to three times the threshold speed and is capped there. With
        // the default 1.2 threshold, an impact at 1.8 gives 1.8/3.6 = 0.5 of volumeScale, and any
        // impact at 3.6 or more gives the full volumeScale.
        float finalVolume = volumeScale * Mathf.Clamp01(speed / Mathf.Max(0.01f, minimumRelativeVelocity * 3f));
        // If the collision reports no contacts, the object's own position is used so there is
        // still a point to play at.
        Vector3 point = collision.contactCount > 0
            ? collision.GetContact(0).point
            : transform.position;

        if (playAtPosition)
            GameAudioManager.PlaySfxAtPositionWithFallback(impactSfx, fallbackSfx, point, finalVolume);
        else
            GameAudioManager.PlaySfxWithFallback(impactSfx, fallbackSfx, finalVolume);

        lastPlayTime = Time.time;
    }

    private bool IsLayerAllowed(int layer)
    {
        // This tests the layer's bit in the mask. With the default ~0 every layer passes.
        return (allowedLayers.value & (1 << layer)) != 0;
    }
}
