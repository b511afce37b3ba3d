/*
 * Pickup on the shop tray holding one bought module. The prompt and CanInteract both require a
 * hand with room for another module. Interact moves the module into the hand, notifies the
 * tutorial, plays a sound and destroys the object. Before Initialize the module is null, so the
 * prompt is empty and interaction is refused.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// A bought module lying on the shop tray. E puts it into the hand.
/// </summary>
public class PhysicalModuleObject : MonoBehaviour, IInteractable
{
    private ModuleInstance module;

    public ModuleInstance Module => module;

    public void Initialize(ModuleInstance moduleInstance)
    {
        module = moduleInstance;

        if (module != null)
        {
            gameObject.name = $"ModulePickup_{module.displayName}";
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (module == null)
        {
            return string.Empty;
        }

        if (interactor == null || interactor.Hand == null || !interactor.Hand.CanTakeMoreModules())
        {
            return "Руки заняты";
        }

        return $"E — взять насадку {module.displayName}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return module != null
               && interactor != null
               && interactor.Hand != null
               && interactor.Hand.CanTakeMoreModules();
    }

    public void Interact(PlayerInteractor interactor)
    {
        // A refused add leaves the module on the tray, so it can be picked up later.
        if (!interactor.Hand.TryAddModule(module))
        {
            return;
        }

        TutorialManager.NotifyModulePickedUp();
        GameAudioManager.PlaySfx(SfxId.Module_Pickup);
        Debug.Log($"Взята насадка: {module.displayName}", this);

        // Clearing the reference stops a second pickup this frame; Destroy only takes effect at
        // the end of the frame.
        module = null;
        Destroy(gameObject);
    }
}
