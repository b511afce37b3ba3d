/*
 * Shows the coin count in a text label. It listens to CurrencyManager.CoinsChanged while enabled
 * and writes the current value once in Start.
 */
using TMPro;
using UnityEngine;

public class CurrencyUI : MonoBehaviour
{
    [SerializeField] private CurrencyManager currencyManager;
    [SerializeField] private TMP_Text label;

    private void Awake()
    {
        if (label == null)
            label = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        if (currencyManager != null)
            currencyManager.CoinsChanged += Refresh;
    }

    private void Start()
    {
        // OnEnable runs before Start, so the subscription is already live here. Start runs only
        // once, so after a later re-enable the label changes only on the next CoinsChanged.
        if (currencyManager != null)
            Refresh(currencyManager.Coins);
    }

    private void OnDisable()
    {
        if (currencyManager != null)
            currencyManager.CoinsChanged -= Refresh;
    }

    private void Refresh(int coins)
    {
        if (label == null)
            return;

        label.text = $"Монеты: {coins}";
    }
}
