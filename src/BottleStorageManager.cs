/*
 * Unlocks an ordered set of bottle storage slots by count. The first activeStorageSlots entries of
 * the list are unlocked and the rest are locked. On Awake the manager fills the list from its
 * children if the list is empty, clamps the count, hands itself to each slot through Initialize
 * and then pushes the lock state. Later changes go through SetActiveStorageSlots or
 * IncreaseActiveStorageSlots, which clamp the count and apply the state again. OnValidate only
 * collects and clamps.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Контроллер предопределённых ячеек хранения флаконов.
///
/// Ячейки разблокируются вручную по ходу игры.
/// Менеджер не является pickup-ячейкой и не изменяет баланс простого учёта.
/// </summary>
public class BottleStorageManager : MonoBehaviour
{
    [Header("Slots")]
    [SerializeField] private List<BottleStorageSlot> slots = new List<BottleStorageSlot>();
    [SerializeField] private int activeStorageSlots = 1;

    [Header("Visuals")]
    [SerializeField] private GameObject bottleVisualPrefab;

    public GameObject BottleVisualPrefab => bottleVisualPrefab;
    public int ActiveStorageSlots => activeStorageSlots;
    public int MaxStorageSlots => slots == null ? 0 : slots.Count;

    private void Awake()
    {
        AutoCollectSlots();
        ClampActiveStorageSlots();
        InitializeSlots();
        ApplyActiveSlotState();
    }

    private void OnValidate()
    {
        AutoCollectSlots();
        ClampActiveStorageSlots();
    }

    public bool CanIncreaseActiveStorageSlots(int amount)
    {
        amount = Mathf.Max(0, amount);
        if (amount <= 0) return false;

        if (slots == null || slots.Count == 0) return false;

        // True while at least one slot is still locked. The size of amount is not compared with
        // the free room, because SetActiveStorageSlots clamps any excess.
        return activeStorageSlots < slots.Count;
    }

    public void SetActiveStorageSlots(int value)
    {
        if (slots == null || slots.Count == 0)
        {
            activeStorageSlots = 0;
            return;
        }

        // Example: with 4 slots, a value of 7 stores 4 and a value of -2 stores 0.
        activeStorageSlots = Mathf.Clamp(value, 0, slots.Count);
        ApplyActiveSlotState();
    }

    public void IncreaseActiveStorageSlots(int amount)
    {
        amount = Mathf.Max(0, amount);
        if (amount <= 0) return;

        SetActiveStorageSlots(activeStorageSlots + amount);
    }

    private void InitializeSlots()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] != null)
                slots[i].Initialize(this);
        }
    }

    private void ApplyActiveSlotState()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] == null) continue;

            // Slot order decides unlock order. With 4 slots and a count of 2, indices 0 and 1 open
            // and indices 2 and 3 lock.
            bool unlocked = i < activeStorageSlots;
            slots[i].SetUnlocked(unlocked);
        }
    }

    private void ClampActiveStorageSlots()
    {
        if (slots == null || slots.Count == 0)
        {
            activeStorageSlots = 0;
            return;
        }

        activeStorageSlots = Mathf.Clamp(activeStorageSlots, 0, slots.Count);
    }

    private void AutoCollectSlots()
    {
        if (slots == null)
            slots = new List<BottleStorageSlot>();

        // A list filled in the inspector is kept as it is. Only an empty list is filled with the
        // slots found under this object, inactive ones included, in hierarchy order.
        if (slots.Count > 0) return;

        GetComponentsInChildren(true, slots);
    }
}
