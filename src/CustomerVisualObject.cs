/*
 * Names a customer's visual object and shows the customer name on an optional text label, with
 * Initialize storing the data and then refreshing.
 */
using UnityEngine;
using TMPro;

public class CustomerVisualObject : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Renderer targetRenderer;
    [SerializeField] private TMP_Text nameLabel;

    private CustomerData data;

    private void Awake()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponentInChildren<Renderer>();
        }
    }

    /// <summary>
    /// Null data leaves the object name and label unchanged, since RefreshVisual also returns
    /// early.
    /// </summary>
    public void Initialize(CustomerData customerData)
    {
        data = customerData;

        if (data != null)
        {
            gameObject.name = "CustomerVisual_" + data.CustomerName;
        }

        RefreshVisual();
    }

    private void RefreshVisual()
    {
        if (data == null)
        {
            return;
        }

        if (nameLabel != null)
        {
            nameLabel.text = data.CustomerName;
        }
    }
}
