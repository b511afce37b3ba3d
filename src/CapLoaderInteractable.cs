/*
 * Routes the player's actions on a CapLoader: the primary action pulls the last loaded cap back
 * into the hand, and the secondary action loads the hand's active cap. Each prompt and Can method
 * checks DayManager.CanLoadCaps, so both directions are locked while it returns false. Both
 * transfers put the cap back where it came from if the receiving side refuses it.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class CapLoaderInteractable : MonoBehaviour, IInteractable, ISecondaryInteractable
{
    [SerializeField] private CapLoader loader;
    [SerializeField] private DayManager dayManager;

    private void Awake()
    {
        // Falls back to a CapLoader on this object and to any DayManager in the scene; if no
        // DayManager is found, the day lock is skipped.
        if (loader == null)
        {
            loader = GetComponent<CapLoader>();
        }
        
        if (dayManager == null)
        {
            dayManager = FindFirstObjectByType<DayManager>();
        }
    }

    public string GetPrompt(PlayerInteractor interactor)
    {
        if (loader == null)
        {
            return "Не назначен CapLoader";
        }
        
        if (dayManager != null && !dayManager.CanLoadCaps())
        {
            return "Загрузчик заблокирован до следующего утра";
        }

        if (interactor == null || interactor.Hand == null)
        {
            return "Нет PlayerHand";
        }

        PlayerHand hand = interactor.Hand;

        // The empty-loader check comes before the busy-hand check, so an empty loader shows its
        // count even when the hand holds something else.
        if (!loader.HasCaps)
        {
            return $"Загрузчик пуст\nВ загрузчике: {loader.Count}/{loader.MaxLoadedCaps}";
        }
        
        if (!hand.IsEmpty && !hand.HasCaps)
        {
            return "Рука занята";
        }

        if (!hand.CanTakeMoreCaps())
        {
            return $"Горсть полная: {hand.HeldCaps.Count}/{hand.MaxHeldCaps}";
        }

        return $"E — вынуть последнюю крышку\nВ загрузчике: {loader.Count}/{loader.MaxLoadedCaps}";
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (loader == null)
        {
            return false;
        }
        
        if (dayManager != null && !dayManager.CanLoadCaps())
        {
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return false;
        }

        PlayerHand hand = interactor.Hand;

        if (!loader.HasCaps)
        {
            return false;
        }

        if (!hand.IsEmpty && !hand.HasCaps)
        {
            return false;
        }

        return hand.CanTakeMoreCaps();
    }

    public void Interact(PlayerInteractor interactor)
    {
        TakeLastCapBackToHand(interactor.Hand);
    }

    public string GetSecondaryPrompt(PlayerInteractor interactor)
    {
        if (loader == null)
        {
            return string.Empty;
        }
        
        if (dayManager != null && !dayManager.CanLoadCaps())
        {
            return string.Empty;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return string.Empty;
        }

        PlayerHand hand = interactor.Hand;

        if (!hand.HasCaps)
        {
            return string.Empty;
        }

        if (loader.IsFull)
        {
            return "Загрузчик полон";
        }

        CapInstance activeCap = hand.GetActiveCap();
        string capName = activeCap != null ? activeCap.displayName : "крышку";

        return $"RMB — загрузить {capName}\nВ загрузчике: {loader.Count}/{loader.MaxLoadedCaps}";
    }

    public bool CanSecondaryInteract(PlayerInteractor interactor)
    {
        if (loader == null)
        {
            return false;
        }
        
        if (dayManager != null && !dayManager.CanLoadCaps())
        {
            return false;
        }

        if (interactor == null || interactor.Hand == null)
        {
            return false;
        }

        // Loading needs only a hand holding caps and a loader that is not full.
        return interactor.Hand.HasCaps && !loader.IsFull;
    }

    public void SecondaryInteract(PlayerInteractor interactor)
    {
        LoadActiveCapFromHand(interactor.Hand);
    }

    private void LoadActiveCapFromHand(PlayerHand hand)
    {
        // The active cap is checked against the loader before it is removed, so a full loader or a
        // missing cap leaves the hand unchanged.
        CapInstance cap = hand.GetActiveCap();

        if (!loader.CanAddCap(cap))
        {
            return;
        }

        CapInstance removedCap = hand.RemoveActiveCap();

        if (removedCap == null)
        {
            return;
        }

        if (!loader.TryAddCap(removedCap))
        {
            // If loading fails after removal, the cap is put back into the hand.
            hand.TryAddCap(removedCap);
            return;
        }
        
        GameAudioManager.PlaySfx(SfxId.Cap_Load);
    }

    private void TakeLastCapBackToHand(PlayerHand hand)
    {
        if (!loader.TryRemoveLastCap(out CapInstance cap))
        {
            return;
        }

        if (!hand.TryAddCap(cap))
        {
            // Re-adding through TryAddCap resets the cap's location to InLoader, undoing the
            // InHand set by TryRemoveLastCap.
            loader.TryAddCap(cap);
            return;
        }
        
        GameAudioManager.PlaySfx(SfxId.Cap_Unload);
    }
}
