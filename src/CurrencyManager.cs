/*
 * Holds the player's coin balance, set from startingCoins in Awake and changed only through Spend
 * and AddCoins. Both clamp a negative amount to zero, play a sound only for a nonzero amount, and
 * raise CoinsChanged with the new balance even when the amount was zero.
 */
using System;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CurrencyManager : MonoBehaviour
{
    [Header("Coins")]
    [SerializeField, Min(0f)] private int startingCoins = 10;

    [Header("Debug")]
    [SerializeField] private bool logChanges = true;

    /// <summary>
    /// Raised with the new balance after every change.
    /// </summary>
    public event Action<int> CoinsChanged;

    private int coins;

    public int Coins => coins;

    private void Awake()
    {
        // This is clamped again because the Min attribute only limits what the Inspector accepts.
        coins = Mathf.Max(0, startingCoins);
    }

    public bool CanAfford(int amount)
    {
        return coins >= Mathf.Max(0, amount);
    }

    /// <summary>
    /// Returns false and changes nothing when the balance is short.
    /// </summary>
    public bool Spend(int amount)
    {
        // For example, Spend(-5) becomes Spend(0): it is always affordable and succeeds without
        // changing the balance, but it still logs and raises CoinsChanged.
        amount = Mathf.Max(0, amount);

        if (!CanAfford(amount))
        {
            return false;
        }

        coins -= amount;

        if (amount > 0)
        {
            GameAudioManager.PlaySfx(SfxId.Coins_Spend);
        }

        if (logChanges)
        {
            Debug.Log($"Потрачено монет: {amount}. Осталось: {coins}", this);
        }

        // Listeners get the balance after the change, not the amount spent.
        CoinsChanged?.Invoke(coins);
        return true;
    }

    public void AddCoins(int amount)
    {
        amount = Mathf.Max(0, amount);
        coins += amount;

        if (amount > 0)
        {
            GameAudioManager.PlaySfx(SfxId.Coins_Gain);
        }

        if (logChanges)
        {
            Debug.Log($"Получено монет: {amount}. Всего: {coins}", this);
        }

        CoinsChanged?.Invoke(coins);
    }
}
