using UnityEngine;

/// <summary>
/// Visual of one module, on module prefabs in sockets, track nodes, the hand and the shop.
/// </summary>
public class ModuleVisualObject : MonoBehaviour
{
    private ModuleData data;

    public ModuleData Data => data;

    public void Initialize(ModuleInstance module)
    {
        Initialize(module != null ? module.data : null);
    }

    public void Initialize(ModuleData moduleData)
    {
        data = moduleData;

        if (data != null)
        {
            // The object name carries the module title so spawned visuals can be told apart in the
            // hierarchy.
            gameObject.name = $"ModuleVisual_{data.Title}";
        }
    }
}
