using System;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// One bought module. Every purchase creates its own instance, even from the same ModuleData.
/// </summary>
[Serializable]
public class ModuleInstance
{
    public string id;
    public ModuleData data;
    public string displayName;
    public int timesUsed;

    public ModuleInstance(ModuleData data)
    {
        id = Guid.NewGuid().ToString("N");
        this.data = data;
        displayName = data != null ? data.Title : "Безымянная насадка";
    }

    /// <summary>
    /// PotionState is a struct, so this changes a copy and returns it.
    /// </summary>
    public PotionState ApplyTo(PotionState state)
    {
        PotionState result = state;

        if (data != null)
        {
            data.Apply(ref result);
        }

        MarkUsed();
        return result;
    }

    public CapSteeringAction GetSteeringActionForState(PotionState state)
    {
        MarkUsed();
        return data != null ? data.GetSteeringAction(state) : CapSteeringAction.Keep;
    }

    public void MarkUsed()
    {
        timesUsed++;
    }
}
