/*
 * Spawns a floating text popup from a prefab at a world position and hands it the text.
 */
using UnityEngine;

public class CapTrackHitPopupSpawner : MonoBehaviour
{
    [SerializeField] private GameObject popupPrefab;

    public void ShowPopup(string text, Vector3 position)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;

        if (popupPrefab == null)
        {
            Debug.LogWarning("CapTrackHitPopupSpawner: popupPrefab не назначен.", this);
            return;
        }

        GameObject popup = Instantiate(popupPrefab, position, Quaternion.identity);
        // If the prefab lacks CapTrackFloatingPopup, the instance stays as spawned, with no text
        // set and no timed removal.
        CapTrackFloatingPopup popupView = popup.GetComponent<CapTrackFloatingPopup>();

        if (popupView != null)
            popupView.Initialize(text);
    }
}
