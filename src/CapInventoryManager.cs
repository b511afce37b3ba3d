/*
 * Keeps an ordered list of caps as the working box, fills it with default caps on Awake, and lets
 * other code add, remove, take caps from either end, or return bent caps. Each change updates the
 * cap's location and raises Changed after the list is updated. Batch fills go through a silent
 * add, so a whole batch raises the event only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapInventoryManager : MonoBehaviour
{
    [Header("Starting Caps")]
    [SerializeField] private CapData defaultCapData;
    [SerializeField] private int initialCapCount = 8;
    [SerializeField] private bool createInitialCapsOnAwake = true;

    [Header("Debug")]
    [SerializeField] private bool logChanges = true;

    public event Action Changed;

    /// <summary>
    /// The order is the insertion order: TryTakeFirstCap removes the oldest cap at index 0, and
    /// TryTakeLastCap removes the newest.
    /// </summary>
    private readonly List<CapInstance> inventoryCaps = new List<CapInstance>();

    public IReadOnlyList<CapInstance> InventoryCaps => inventoryCaps;
    public int Count => inventoryCaps.Count;
    public bool HasCaps => inventoryCaps.Count > 0;
    public CapData DefaultCapData => defaultCapData;

    private void Awake()
    {
        if (createInitialCapsOnAwake)
        {
            CreateInitialCaps();
        }
    }

    private void CreateInitialCaps()
    {
        // Clearing first means the box ends with exactly initialCapCount caps. A count of zero or
        // less leaves it empty, but Changed is still raised.
        inventoryCaps.Clear();

        for (int i = 0; i < initialCapCount; i++)
        {
            CapInstance cap = CreateDefaultCap();
            AddCapWithoutNotify(cap);
        }

        if (logChanges)
        {
            Debug.Log($"Созданы стартовые крышки: {initialCapCount}. Всего в ящике: {inventoryCaps.Count}", this);
        }

        NotifyChanged();
    }

    /// <summary>
    /// With no CapData assigned, the cap is built from a name string instead.
    /// </summary>
    public CapInstance CreateDefaultCap()
    {
        if (defaultCapData != null)
        {
            return new CapInstance(defaultCapData);
        }

        return new CapInstance("Обычная крышка");
    }

    public int AddDefaultCaps(int amount)
    {
        // A negative amount becomes 0 and returns 0 with no event. For example, AddDefaultCaps(3)
        // on a box of 8 gives 11 caps and returns 3.
        amount = Mathf.Max(0, amount);

        if (amount <= 0)
        {
            return 0;
        }

        for (int i = 0; i < amount; i++)
        {
            CapInstance cap = CreateDefaultCap();
            AddCapWithoutNotify(cap);
        }

        if (logChanges)
        {
            Debug.Log($"В рабочий ящик добавлены крышки: +{amount}. Всего в ящике: {inventoryCaps.Count}", this);
        }

        NotifyChanged();

        return amount;
    }

    public void AddCap(CapInstance cap)
    {
        if (cap == null)
        {
            return;
        }

        // A cap already in the list is ignored without raising Changed or logging.
        if (inventoryCaps.Contains(cap))
        {
            return;
        }

        AddCapWithoutNotify(cap);
        NotifyChanged();

        if (logChanges)
        {
            Debug.Log($"Крышка добавлена в рабочий ящик: {cap}. Всего: {inventoryCaps.Count}", this);
        }
    }

    private void AddCapWithoutNotify(CapInstance cap)
    {
        cap.location = CapLocation.Inventory;
        inventoryCaps.Add(cap);
    }

    public bool RemoveCap(CapInstance cap)
    {
        if (cap == null)
        {
            return false;
        }

        // Removal leaves cap.location as it was; only the take methods set it to InHand.
        bool removed = inventoryCaps.Remove(cap);

        if (removed)
        {
            NotifyChanged();

            if (logChanges)
            {
                Debug.Log($"Крышка удалена из рабочего ящика: {cap}. Осталось: {inventoryCaps.Count}", this);
            }
        }

        return removed;
    }

    public bool TryTakeFirstCap(out CapInstance cap)
    {
        cap = null;

        if (inventoryCaps.Count <= 0)
        {
            return false;
        }

        cap = inventoryCaps[0];
        inventoryCaps.RemoveAt(0);
        cap.location = CapLocation.InHand;

        NotifyChanged();

        return true;
    }

    public bool TryTakeLastCap(out CapInstance cap)
    {
        cap = null;

        if (inventoryCaps.Count <= 0)
        {
            return false;
        }

        // With 5 caps, index is 4, so the most recently added cap is taken.
        int index = inventoryCaps.Count - 1;
        cap = inventoryCaps[index];
        inventoryCaps.RemoveAt(index);
        cap.location = CapLocation.InHand;

        NotifyChanged();

        return true;
    }

    public void ReturnBentCap(CapInstance cap)
    {
        if (cap == null)
        {
            return;
        }

        // The bent flag is set even when the cap is already in the box; AddCap then ignores it and
        // no event fires.
        cap.isBent = true;
        AddCap(cap);
    }

    public void DebugPrintInventory()
    {
        Debug.Log($"Крышек в рабочем ящике: {inventoryCaps.Count}", this);
    }

    private void NotifyChanged()
    {
        Changed?.Invoke();
    }
}
