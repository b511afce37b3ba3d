/*
 * Keeps a row of rail slots where finished potion bottles wait. Each new bottle goes to the
 * lowest-index free slot among the first activeRailSlots slots, or to a BottlingQueue when all are
 * full. Any action that frees a slot or unlocks more slots calls TrySpawnNextBottleFromQueue, so
 * queued bottles move onto the rail as soon as room appears. Taking a bottle into the player's
 * hand leaves its slot reserved rather than empty; the slot is freed through FinalizeBottleRemoval
 * or refilled when the bottle is returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class PotionRailManager : MonoBehaviour
{
    [Header("Slots")]
    [SerializeField] private List<PotionRailSlot> slots = new List<PotionRailSlot>();
    /// <summary>
    /// Slots with an index below this count are unlocked and the rest are locked; the count is
    /// clamped to 0..slots.Count.
    /// </summary>
    [SerializeField] private int activeRailSlots = 3;

    [Header("Queue")]
    [SerializeField] private BottlingQueue bottlingQueue;

    [Header("Visuals")]
    [SerializeField] private GameObject bottleVisualPrefab;

    public IReadOnlyList<PotionRailSlot> Slots => slots;
    public BottlingQueue Queue => bottlingQueue;

    public int ActiveRailSlots => activeRailSlots;
    public int MaxRailSlots => slots == null ? 0 : slots.Count;

    /// <summary>
    /// Order matters: slots must be collected before the count is clamped against them, and
    /// initialized before unlock state is applied.
    /// </summary>
    private void Awake()
    {
        AutoCollectSlots();

        if (bottlingQueue == null)
        {
            bottlingQueue = GetComponent<BottlingQueue>();
        }

        ClampActiveRailSlots();
        InitializeSlots();
        ApplyActiveSlotState();
    }

    /// <summary>
    /// Runs in the editor when values change, keeping the auto-collected list and the clamped count
    /// in step with the hierarchy.
    /// </summary>
    private void OnValidate()
    {
        AutoCollectSlots();
        ClampActiveRailSlots();
    }

    /// <summary>
    /// Counts only occupied slots in the active range; a slot reserved by a held bottle is not
    /// counted.
    /// </summary>
    public int CountBottlesOnRail()
    {
        int count = 0;

        for (int i = 0; i < slots.Count; i++)
        {
            if (!IsSlotIndexActive(i))
            {
                continue;
            }

            if (slots[i] == null)
            {
                continue;
            }

            if (slots[i].HasBottle)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Only occupied slots are emptied, so a slot whose bottle is in the player's hand stays
    /// reserved. The removed bottles are not handed back to the caller.
    /// </summary>
    public int RemoveAllBottlesFromRail()
    {
        int removed = 0;

        for (int i = 0; i < slots.Count; i++)
        {
            if (!IsSlotIndexActive(i))
            {
                continue;
            }

            if (slots[i] == null)
            {
                continue;
            }

            if (slots[i].TryRemoveBottleForWholesaler(out _))
            {
                removed++;
            }
        }

        // Freed slots are refilled from the queue straight away.
        if (removed > 0)
        {
            TrySpawnNextBottleFromQueue();
        }

        return removed;
    }

    public void AddBottleOrQueue(PotionBottleItem bottle)
    {
        if (bottle == null)
        {
            return;
        }

        PotionRailSlot emptySlot = FindEmptySlot();

        if (emptySlot != null)
        {
            emptySlot.PlaceBottle(bottle, bottleVisualPrefab);
            return;
        }

        if (bottlingQueue != null)
        {
            bottlingQueue.Enqueue(bottle);
            return;
        }

        // With no free slot and no queue, the bottle is only logged and is not kept anywhere.
        Debug.LogWarning("Некуда поставить флакон и нет очереди: " + bottle.potionName, this);
    }

    /// <summary>
    /// Succeeds only if the slot is unlocked and occupied and the hand is empty. The slot moves to
    /// reserved before the hand accepts the bottle.
    /// </summary>
    public bool TakeBottleFromSlot(PotionRailSlot slot, PlayerHand hand)
    {
        if (slot == null || hand == null)
        {
            return false;
        }

        if (slot.IsUnlocked == false)
        {
            return false;
        }

        if (slot.IsOccupied == false || hand.IsEmpty == false)
        {
            return false;
        }

        PotionBottleItem bottle = slot.ReserveAndTakeBottle();

        if (bottle == null)
        {
            return false;
        }

        // If the hand refuses the bottle, the slot goes back to occupied so the bottle is not
        // lost.
        if (hand.TrySetBottle(bottle, slot) == false)
        {
            slot.ReturnReservedBottle(bottle);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The hand must be holding a bottle that was taken from this very slot. The hand is cleared
    /// before the bottle is placed back.
    /// </summary>
    public bool ReturnHeldBottleToReservedSlot(PotionRailSlot slot, PlayerHand hand)
    {
        if (slot == null || hand == null)
        {
            return false;
        }

        if (slot.IsUnlocked == false)
        {
            return false;
        }

        if (hand.HasBottle == false)
        {
            return false;
        }

        if (hand.ReservedRailSlot != slot)
        {
            return false;
        }

        PotionBottleItem bottle = hand.ClearBottle();

        if (bottle == null)
        {
            return false;
        }

        slot.ReturnReservedBottle(bottle);
        return true;
    }

    /// <summary>
    /// Called when a held bottle leaves for good: it frees the slot the bottle reserved, then
    /// refills from the queue.
    /// </summary>
    public void FinalizeBottleRemoval(PotionBottleItem bottle)
    {
        if (bottle == null)
        {
            return;
        }

        PotionRailSlot slot = bottle.reservedSlot;

        if (slot != null)
        {
            slot.ClearFinal();
        }

        bottle.reservedSlot = null;

        TrySpawnNextBottleFromQueue();
    }

    public void TrySpawnNextBottleFromQueue()
    {
        if (bottlingQueue == null)
        {
            return;
        }

        // Fills as many empty slots as the queue allows, stopping as soon as either runs out.
        while (bottlingQueue.HasItems)
        {
            PotionRailSlot emptySlot = FindEmptySlot();

            if (emptySlot == null)
            {
                return;
            }

            PotionBottleItem queuedBottle;

            if (bottlingQueue.TryDequeue(out queuedBottle) == false)
            {
                return;
            }

            emptySlot.PlaceBottle(queuedBottle, bottleVisualPrefab);
        }
    }

    /// <summary>
    /// Only checks that at least one locked slot remains, not that the whole amount fits; the
    /// increase itself clamps.
    /// </summary>
    public bool CanIncreaseActiveRailSlots(int amount)
    {
        amount = Mathf.Max(0, amount);

        if (amount <= 0)
        {
            return false;
        }

        if (slots == null || slots.Count == 0)
        {
            return false;
        }

        return activeRailSlots < slots.Count;
    }

    public void SetActiveRailSlots(int value)
    {
        if (slots == null || slots.Count == 0)
        {
            activeRailSlots = 0;
            return;
        }

        // Lowering the count locks the slots past it, and locking a slot discards any bottle it
        // held.
        activeRailSlots = Mathf.Clamp(value, 0, slots.Count);

        ApplyActiveSlotState();
        TrySpawnNextBottleFromQueue();
    }

    /// <summary>
    /// Example: with 3 of 5 slots active and amount 4, this asks for 7, which SetActiveRailSlots
    /// clamps to 5.
    /// </summary>
    public void IncreaseActiveRailSlots(int amount)
    {
        amount = Mathf.Max(0, amount);

        if (amount <= 0)
        {
            return;
        }

        SetActiveRailSlots(activeRailSlots + amount);
    }

    /// <summary>
    /// Scans by index, so bottles always fill the leftmost free active slot first.
    /// </summary>
    private PotionRailSlot FindEmptySlot()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (!IsSlotIndexActive(i))
            {
                continue;
            }

            if (slots[i] == null)
            {
                continue;
            }

            if (slots[i].CanPlaceBottle())
            {
                return slots[i];
            }
        }

        return null;
    }

    private bool IsSlotIndexActive(int index)
    {
        return index >= 0 && index < activeRailSlots;
    }

    private void InitializeSlots()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] != null)
            {
                slots[i].Initialize(this, bottleVisualPrefab);
            }
        }
    }

    private void ApplyActiveSlotState()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] == null)
            {
                continue;
            }

            slots[i].SetUnlocked(i < activeRailSlots);
        }
    }

    private void ClampActiveRailSlots()
    {
        if (slots == null || slots.Count == 0)
        {
            activeRailSlots = 0;
            return;
        }

        activeRailSlots = Mathf.Clamp(activeRailSlots, 0, slots.Count);
    }

    /// <summary>
    /// Only fills an empty list, so a list set in the Inspector is kept as it is. Inactive children
    /// are included in the search.
    /// </summary>
    private void AutoCollectSlots()
    {
        if (slots == null)
        {
            slots = new List<PotionRailSlot>();
        }

        if (slots.Count > 0)
        {
            return;
        }

        GetComponentsInChildren(true, slots);
    }
}
