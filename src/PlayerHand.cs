/*
 * Tracks what the player's hand holds: a stack of caps, a stack of modules, or a single potion
 * bottle, never more than one kind at once. The state field decides which kind is live, and the
 * lists and bottle change only alongside it. Adding or setting only succeeds from Empty or from
 * the same kind, and removing the last item returns the hand to Empty. Each stack keeps an active
 * index that the cycle methods wrap and the getters clamp before reading. Each successful add,
 * remove, clear, cycle or limit change raises Changed so listeners can refresh, for example the
 * text from GetHeldItemLabel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class PlayerHand : MonoBehaviour
{
[Header("Caps")]
    [SerializeField]
    private int maxHeldCaps = 3;

    [Header("Modules")]
    [SerializeField]
    private int maxHeldModules = 3;

    private readonly List<CapInstance> heldCaps = new List<CapInstance>();
    private readonly List<ModuleInstance> heldModules = new List<ModuleInstance>();

    /// <summary>
    /// Has* properties check both this state and the matching contents, so a stale list cannot make
    /// the hand look full.
    /// </summary>
    private PlayerHandState state = PlayerHandState.Empty;
    private int activeCapIndex = 0;
    private int activeModuleIndex = 0;
    private PotionBottleItem heldBottle = null;
    /// <summary>
    /// Set only together with the bottle and cleared with it, so it is non-null only while a bottle
    /// is held.
    /// </summary>
    private PotionRailSlot reservedRailSlot = null;

    public event Action Changed;

    public PlayerHandState State => state;
    public IReadOnlyList<CapInstance> HeldCaps => heldCaps;
    public IReadOnlyList<ModuleInstance> HeldModules => heldModules;
    public int ActiveCapIndex => activeCapIndex;
    public int ActiveModuleIndex => activeModuleIndex;
    public int MaxHeldCaps => maxHeldCaps;
    public int MaxHeldModules => maxHeldModules;
    public ModuleInstance HeldModule => GetActiveModule();
    public PotionBottleItem HeldBottle => heldBottle;
    public PotionRailSlot ReservedRailSlot => reservedRailSlot;

    public bool IsEmpty => state == PlayerHandState.Empty;
    public bool HasCaps => state == PlayerHandState.HoldingCapStack && heldCaps.Count > 0;
    public bool HasModule => state == PlayerHandState.HoldingModule && heldModules.Count > 0;
    public bool HasBottle => state == PlayerHandState.HoldingPotionBottle && heldBottle != null;

    public bool CanTakeMoreCaps()
    {
        // An empty hand can always take a cap; holding modules or a bottle returns false.
        return IsEmpty || (HasCaps && heldCaps.Count < maxHeldCaps);
    }

    public bool CanTakeMoreModules()
    {
        return IsEmpty || (HasModule && heldModules.Count < maxHeldModules);
    }

    public CapInstance GetActiveCap()
    {
        if (!HasCaps) return null;
        // Clamping keeps the read in range after removals; since HasCaps ensures Count > 0, index
        // 2 with two caps becomes 1.
        activeCapIndex = Mathf.Clamp(activeCapIndex, 0, heldCaps.Count - 1);
        return heldCaps[activeCapIndex];
    }

    public ModuleInstance GetActiveModule()
    {
        if (!HasModule) return null;
        activeModuleIndex = Mathf.Clamp(activeModuleIndex, 0, heldModules.Count - 1);
        return heldModules[activeModuleIndex];
    }

    public bool TryAddCap(CapInstance cap)
    {
        if (cap == null) return false;
        if (!CanTakeMoreCaps()) return false;

        // Only the first cap switches the state; later adds keep HoldingCapStack.
        if (IsEmpty)
        {
            state = PlayerHandState.HoldingCapStack;
            activeCapIndex = 0;
        }

        heldCaps.Add(cap);
        // Caps are marked as in hand here; modules get no such marker.
        cap.location = CapLocation.InHand;
        // The newest cap becomes active, so adding a third cap selects index 2.
        activeCapIndex = heldCaps.Count - 1;
        NotifyChanged();
        return true;
    }

    public CapInstance RemoveActiveCap()
    {
        if (!HasCaps) return null;

        activeCapIndex = Mathf.Clamp(activeCapIndex, 0, heldCaps.Count - 1);
        CapInstance removed = heldCaps[activeCapIndex];
        heldCaps.RemoveAt(activeCapIndex);

        if (heldCaps.Count == 0)
        {
            activeCapIndex = 0;
            state = PlayerHandState.Empty;
        }
        else
        {
            // Removing index 2 of three leaves two caps and clamps to 1; removing index 1 leaves 1
            // pointing at the next cap.
            activeCapIndex = Mathf.Clamp(activeCapIndex, 0, heldCaps.Count - 1);
        }

        NotifyChanged();
        return removed;
    }

    public void ClearCaps()
    {
        heldCaps.Clear();
        activeCapIndex = 0;

        // The list is always emptied, but the state is reset only if caps were what the hand held;
        // Changed fires even when nothing was removed.
        if (state == PlayerHandState.HoldingCapStack)
        {
            state = PlayerHandState.Empty;
        }

        NotifyChanged();
    }

    public bool TryAddModule(ModuleInstance module)
    {
        if (module == null) return false;
        if (!CanTakeMoreModules()) return false;

        if (IsEmpty)
        {
            state = PlayerHandState.HoldingModule;
            activeModuleIndex = 0;
        }

        heldModules.Add(module);
        activeModuleIndex = heldModules.Count - 1;
        NotifyChanged();
        return true;
    }

    // Совместимость со старым API
    public bool TrySetModule(ModuleInstance module)
    {
        return TryAddModule(module);
    }

    public ModuleInstance RemoveActiveModule()
    {
        if (!HasModule) return null;

        activeModuleIndex = Mathf.Clamp(activeModuleIndex, 0, heldModules.Count - 1);
        ModuleInstance removed = heldModules[activeModuleIndex];
        heldModules.RemoveAt(activeModuleIndex);

        if (heldModules.Count == 0)
        {
            activeModuleIndex = 0;
            state = PlayerHandState.Empty;
        }
        else
        {
            activeModuleIndex = Mathf.Clamp(activeModuleIndex, 0, heldModules.Count - 1);
        }

        NotifyChanged();
        return removed;
    }

    // Совместимость со старым API
    public ModuleInstance ClearModule()
    {
        // Removes and returns only the active module, unlike ClearModules, which empties the whole
        // stack.
        return RemoveActiveModule();
    }

    public void ClearModules()
    {
        heldModules.Clear();
        activeModuleIndex = 0;

        if (state == PlayerHandState.HoldingModule)
        {
            state = PlayerHandState.Empty;
        }

        NotifyChanged();
    }

    public bool TrySetBottle(PotionBottleItem bottle, PotionRailSlot railSlot = null)
    {
        if (bottle == null) return false;
        // A bottle is only taken into an empty hand; the rail slot is optional.
        if (!IsEmpty) return false;

        heldBottle = bottle;
        reservedRailSlot = railSlot;
        state = PlayerHandState.HoldingPotionBottle;

        NotifyChanged();
        return true;
    }

    public PotionBottleItem ClearBottle()
    {
        if (!HasBottle) return null;

        PotionBottleItem bottle = heldBottle;
        heldBottle = null;
        // The reservation is dropped with the bottle, and the bottle is handed back to the caller.
        reservedRailSlot = null;
        state = PlayerHandState.Empty;

        NotifyChanged();
        return bottle;
    }

    public void CycleActiveHeldItem(int direction)
    {
        // Cycling does nothing while empty or holding a bottle.
        if (HasCaps)
        {
            CycleActiveCap(direction);
        }
        else if (HasModule)
        {
            CycleActiveModule(direction);
        }
    }

    public void CycleActiveCap(int direction)
    {
        // With zero or one cap nothing moves and Changed is not raised; a zero direction still
        // raises Changed without moving.
        if (!HasCaps || heldCaps.Count <= 1) return;

        if (direction > 0)
        {
            activeCapIndex++;
        }
        else if (direction < 0)
        {
            activeCapIndex--;
        }

        // Wraps around: index 2 of three stepping forward becomes 3, then 0; index 0 stepping back
        // becomes -1, then 2.
        if (activeCapIndex >= heldCaps.Count)
            activeCapIndex = 0;

        if (activeCapIndex < 0)
            activeCapIndex = heldCaps.Count - 1;

        NotifyChanged();
    }

    public void CycleActiveModule(int direction)
    {
        if (!HasModule || heldModules.Count <= 1) return;

        if (direction > 0)
        {
            activeModuleIndex++;
        }
        else if (direction < 0)
        {
            activeModuleIndex--;
        }

        if (activeModuleIndex >= heldModules.Count)
            activeModuleIndex = 0;

        if (activeModuleIndex < 0)
            activeModuleIndex = heldModules.Count - 1;

        NotifyChanged();
    }

    public string GetHeldItemLabel()
    {
        switch (state)
        {
            case PlayerHandState.Empty:
                return "Рука пуста";

            case PlayerHandState.HoldingCapStack:
                {
                    var cap = GetActiveCap();
                    string name = cap != null ? cap.displayName : "крышка";
                    // Shows count over limit, for example 2/3, and falls back to a generic word if
                    // the active cap has no instance.
                    return $"Крышки: {heldCaps.Count}/{maxHeldCaps}\nАктивная: {name}\nКолесо мыши — выбрать";
                }

            case PlayerHandState.HoldingModule:
                {
                    var module = GetActiveModule();
                    string name = module != null ? module.displayName : "насадка";
                    return $"Насадки: {heldModules.Count}/{maxHeldModules}\nАктивная: {name}\nКолесо мыши — выбрать";
                }

            case PlayerHandState.HoldingPotionBottle:
                // The bottle is formatted through its ToString.
                return $"Флакон: {heldBottle}";

            default:
                return "Неизвестный предмет";
        }
    }

    public void SetMaxHeldCaps(int value)
    {
        // The limit never drops below 1, so 0 becomes 1; lowering it does not drop caps already
        // held, it only makes CanTakeMoreCaps false.
        maxHeldCaps = Mathf.Max(1, value);
        NotifyChanged();
    }

    public void SetMaxHeldModules(int value)
    {
        maxHeldModules = Mathf.Max(1, value);
        NotifyChanged();
    }

    private void NotifyChanged()
    {
        // The null-conditional call lets the hand change with no subscribers.
        Changed?.Invoke();
    }
}
