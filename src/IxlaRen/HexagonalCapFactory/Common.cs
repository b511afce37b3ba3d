using UnityEngine;

namespace IxlaRen.HexagonalCapFactory
{
    /// <summary>
    /// Primary aim action; secondary actions and snapping use separate interfaces.
    /// </summary>
    public interface IInteractable
    {
        string GetPrompt(PlayerInteractor interactor);
        bool CanInteract(PlayerInteractor interactor);
        void Interact(PlayerInteractor interactor);
    }

    public interface IItemInfoProvider
    {
        /// <summary>
        /// Returns false when there is nothing to show; title and body are out parameters, so they
        /// must be set even then.
        /// </summary>
        bool TryGetItemInfo(PlayerInteractor interactor, out string title, out string body);
    }

    // Generic aim target for secondary actions. Objects like module sockets,
    // rails and shelves can also implement this when right-click behavior differs
    // from the standard primary interaction.
    public interface ISecondaryInteractable
    {
        string GetSecondaryPrompt(PlayerInteractor interactor);
        bool CanSecondaryInteract(PlayerInteractor interactor);
        void SecondaryInteract(PlayerInteractor interactor);
    }

    // Generic aim target for objects that the held item can be snapped to.
    // It is intentionally not Cap-specific, so later modules can be placed into sockets.
    public interface ISnapTarget
    {
        string GetSnapPrompt(PlayerInteractor interactor);
        /// <summary>
        /// Takes the hand rather than the interactor, since acceptance depends on the held item.
        /// </summary>
        bool CanAccept(PlayerHand hand);
        void Accept(PlayerHand hand);
    }
}
