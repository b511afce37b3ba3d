/*
 * Each frame, copies the held-item label from the assigned PlayerHand into a text component; it
 * does nothing without both.
 */
using TMPro;
using UnityEngine;

public class HeldItemUI : MonoBehaviour
{
    [SerializeField] private PlayerHand playerHand;
    [SerializeField] private TMP_Text label;

    private void Awake()
    {
        if (label == null)
        {
            label = GetComponent<TMP_Text>();
        }
    }

    private void Update()
    {
        if (playerHand == null || label == null)
            return;

        label.text = playerHand.GetHeldItemLabel();
    }
}
