/*
 * Each frame this casts a ray forward from the camera and looks for three optional roles on the
 * hit object or its parents. It refreshes the prompt and the item panel, then handles E, the right
 * mouse button and the wheel. The targets are cleared before every cast, so nothing left from an
 * earlier frame is acted on. Prompt and panel keep refreshing while a dialogue is open; only input
 * is blocked.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Aims from the camera each frame, shows the target's prompt and item info, and sends E, the
/// right mouse button and the mouse wheel to the target and the hand.
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera playerCamera;
    [SerializeField] private PlayerHand hand;
    [SerializeField] private InteractionPromptUI promptUI;
    [SerializeField] private ItemInfoPanelUI itemInfoPanel;

    [Header("Raycast")]
    [SerializeField, Min(0f)] private float interactDistance = 3f;
    /// <summary>
    /// ~0 sets every bit, so by default the ray hits all layers.
    /// </summary>
    [SerializeField] private LayerMask interactMask = ~0;

    /// <summary>
    /// Holds meaningful data only while HasHit is true.
    /// </summary>
    private RaycastHit currentHit;
    private IInteractable currentInteractable;
    private ISecondaryInteractable currentSecondary;
    private IItemInfoProvider currentInfoProvider;

    public PlayerHand Hand => hand;
    public bool HasHit { get; private set; }
    public RaycastHit CurrentHit => currentHit;

    private void Awake()
    {
        if (playerCamera == null)
            playerCamera = Camera.main;

        // The hand on this object is preferred, and the first one in the scene is used only as a
        // fallback.
        if (hand == null)
            hand = GetComponent<PlayerHand>();

        if (hand == null)
            hand = FindFirstObjectByType<PlayerHand>();

        if (promptUI == null)
            promptUI = FindFirstObjectByType<InteractionPromptUI>();

        if (itemInfoPanel == null)
            itemInfoPanel = FindFirstObjectByType<ItemInfoPanelUI>();
    }

    private void Update()
    {
        UpdateTarget();
        RefreshPrompt();
        RefreshItemInfo();

        // A dialogue takes the keys while open, and the key that closed it must not reach the
        // world in the same frame.
        if (SimpleDialogueManager.AnyDialogueOpen || SimpleDialogueManager.WasDialogueClosedThisFrame)
            return;

        HandleInput();
    }

    private void OnDisable()
    {
        if (promptUI != null)
            promptUI.Hide();

        if (itemInfoPanel != null)
            itemInfoPanel.Hide();
    }

    private void UpdateTarget()
    {
        // Without a camera, the ray starts from this object's own position and facing.
        Transform origin = playerCamera != null ? playerCamera.transform : transform;

        HasHit = Physics.Raycast(origin.position, origin.forward, out currentHit, interactDistance, interactMask);

        currentInteractable = null;
        currentSecondary = null;
        currentInfoProvider = null;

        if (!HasHit)
            return;

        // GetComponentInParent also checks the hit object itself. The three lookups are
        // independent, so one object can fill every role, or the roles can come from different
        // parents.
        currentInteractable = currentHit.transform.GetComponentInParent<IInteractable>();
        currentSecondary = currentHit.transform.GetComponentInParent<ISecondaryInteractable>();
        currentInfoProvider = currentHit.transform.GetComponentInParent<IItemInfoProvider>();
    }

    private void RefreshPrompt()
    {
        if (promptUI == null)
            return;

        // The primary prompt shows even when CanInteract is false, since it carries the reason.
        string prompt = currentInteractable != null ? currentInteractable.GetPrompt(this) : string.Empty;
        string secondary = currentSecondary != null ? currentSecondary.GetSecondaryPrompt(this) : string.Empty;

        // When both texts exist they are joined by a newline, primary first; with no primary, only
        // the secondary text shows.
        if (!string.IsNullOrEmpty(secondary))
            prompt = string.IsNullOrEmpty(prompt) ? secondary : prompt + "\n" + secondary;

        if (string.IsNullOrEmpty(prompt))
            promptUI.Hide();
        else
            promptUI.Show(prompt);
    }

    private void RefreshItemInfo()
    {
        if (itemInfoPanel == null)
            return;

        // A provider that returns false hides the panel just as having no provider does.
        if (currentInfoProvider != null && currentInfoProvider.TryGetItemInfo(this, out string title, out string body))
            itemInfoPanel.Show(title, body);
        else
            itemInfoPanel.Hide();
    }

    private void HandleInput()
    {
        // Interact is reached only when CanInteract is true, so implementations rely on its
        // checks; PhysicalCapObject, for example, uses interactor.Hand without a null check.
        if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame
            && currentInteractable != null && currentInteractable.CanInteract(this))
        {
            currentInteractable.Interact(this);
        }

        if (Mouse.current == null)
            return;

        if (Mouse.current.rightButton.wasPressedThisFrame
            && currentSecondary != null && currentSecondary.CanSecondaryInteract(this))
        {
            currentSecondary.SecondaryInteract(this);
        }

        // Only the sign of the wheel counts: any upward scroll steps +1 and any downward scroll
        // steps -1, whatever its size, so there is at most one step per frame.
        float scroll = Mouse.current.scroll.ReadValue().y;

        if (hand != null && scroll != 0f)
            hand.CycleActiveHeldItem(scroll > 0f ? 1 : -1);
    }
}
