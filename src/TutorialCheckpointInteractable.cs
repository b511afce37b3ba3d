/*
 * Lets the player mark one configured tutorial step as reached through the shared interaction
 * interface, offering the interaction only while a tutorial manager instance exists.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public class TutorialCheckpointInteractable : MonoBehaviour, IInteractable
{
    [SerializeField] private TutorialStepId stepToComplete = TutorialStepId.CheckDemandForecast;
    [SerializeField] private string promptText = "E — посмотреть";
    [TextArea(2, 6)][SerializeField] private string extraPromptText;

    public string GetPrompt(PlayerInteractor interactor)
    {
        // The extra text is appended on its own line only when it has visible characters, so an
        // empty or whitespace-only field leaves the prompt as the single base line.
        return string.IsNullOrWhiteSpace(extraPromptText) ? promptText : promptText + "\n" + extraPromptText;
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return TutorialManager.Instance != null;
    }

    public void Interact(PlayerInteractor interactor)
    {
        TutorialManager.NotifyCheckpoint(stepToComplete);
    }
}
