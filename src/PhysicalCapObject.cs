/*
 * World pickup holding one cap. The prompt and CanInteract both require a hand with room for
 * another cap. Interact moves the cap into the hand, notifies the tutorial, plays a sound and
 * destroys the object. Before Initialize the cap is null, so the prompt is empty and interaction
 * is refused.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// A cap lying in the world, such as one a customer returned. E puts it into the hand.
/// </summary>
public class PhysicalCapObject : MonoBehaviour, IInteractable
{
    private CapInstance cap;

    public CapInstance Cap => cap;

    public void Initialize(CapInstance capInstance)
    {
        cap = capInstance;

        if (cap != null)
        {
            gameObject.name = $"CapPickup_{cap.displayName}";
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (cap == null)
        {
            return string.Empty;
        }

        if (interactor == null || interactor.Hand == null || !interactor.Hand.CanTakeMoreCaps())
        {
            return "Руки заняты";
        }

        return $"E — подобрать {cap.displayName}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return cap != null
               && interactor != null
               && interactor.Hand != null
               && interactor.Hand.CanTakeMoreCaps();
    }

    public void Interact(PlayerInteractor interactor)
    {
        // If the hand refuses, the object stays in the world still holding its cap.
        if (!interactor.Hand.TryAddCap(cap))
        {
            return;
        }

        TutorialManager.NotifyReturnedCapPickedUp(cap);
        GameAudioManager.PlaySfx(SfxId.Cap_Pickup);
        Debug.Log($"Подобрана крышка: {cap}", this);

        // Clearing the reference makes CanInteract false for the rest of this frame, since Destroy
        // only removes the object at the end of the frame.
        cap = null;
        Destroy(gameObject);
    }
}
