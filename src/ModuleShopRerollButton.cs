/*
 * Lets the player reroll the shop offers by interacting. It finds its ModuleShopManager among its
 * parents if none is assigned, shows either the discounted reroll price or the reason from
 * CanReroll as its prompt, and calls TryReroll, which runs the checks again before charging.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class ModuleShopRerollButton : MonoBehaviour, IInteractable
{
    [SerializeField] private ModuleShopManager shopManager;

    private void Awake()
    {
        if (shopManager == null)
        {
            shopManager = GetComponentInParent<ModuleShopManager>();
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (shopManager == null)
        {
            return "Не назначен ModuleShopManager";
        }

        if (shopManager.CanReroll(out string reason))
        {
            return $"E — обновить магазин\nЦена: {shopManager.EffectiveRerollCost}";
        }

        return reason;
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (shopManager == null)
        {
            return false;
        }

        // Interaction is allowed under the same rules that build the prompt.
        return shopManager.CanReroll(out _);
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (shopManager == null)
        {
            return;
        }

        shopManager.TryReroll();
    }
}
