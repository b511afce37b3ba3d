/*
 * Shows or hides the audio settings panel on Esc and forwards slider changes to the audio manager.
 * Esc is ignored while a dialogue is open or was closed this frame. Opening sets both the instance
 * flag and the static AnyMenuOpen, shows the root, and copies the manager's current volumes into
 * the sliders. Listeners are added in OnEnable and removed in OnDisable, and disabling an open
 * menu closes it first. Reset restores the manager's starting volumes and then re-reads them into
 * the sliders.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// The Esc settings menu: master, music and SFX volume sliders and a reset to the starting volumes.
/// </summary>
public class AudioSettingsMenuUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameAudioManager audioManager;
    [SerializeField] private GameObject menuRoot;

    [Header("Controls")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private Button resetButton;

    /// <summary>
    /// Shared by all instances; only Open and Close write it, so other scripts can test for an open
    /// menu without holding a reference.
    /// </summary>
    public static bool AnyMenuOpen { get; private set; }

    private bool isOpen;

    public bool IsOpen => isOpen;

    private void Awake()
    {
        // Without a manager in the scene, the volume handlers and RefreshSliders do nothing, but
        // the open, close and click sounds still go through the static PlaySfx.
        if (audioManager == null)
            audioManager = FindFirstObjectByType<GameAudioManager>();

        // The panel starts hidden whatever its scene state, which matches isOpen starting false.
        if (menuRoot != null)
            menuRoot.SetActive(false);
    }

    private void OnEnable()
    {
        if (masterSlider != null)
            masterSlider.onValueChanged.AddListener(HandleMasterChanged);

        if (musicSlider != null)
            musicSlider.onValueChanged.AddListener(HandleMusicChanged);

        if (sfxSlider != null)
            sfxSlider.onValueChanged.AddListener(HandleSfxChanged);

        if (resetButton != null)
            resetButton.onClick.AddListener(HandleResetClicked);
    }

    private void OnDisable()
    {
        if (masterSlider != null)
            masterSlider.onValueChanged.RemoveListener(HandleMasterChanged);

        if (musicSlider != null)
            musicSlider.onValueChanged.RemoveListener(HandleMusicChanged);

        if (sfxSlider != null)
            sfxSlider.onValueChanged.RemoveListener(HandleSfxChanged);

        if (resetButton != null)
            resetButton.onClick.RemoveListener(HandleResetClicked);

        // Closing here keeps AnyMenuOpen from staying true after this component stops updating; it
        // also plays the close sound.
        if (isOpen)
            Close();
    }

    private void Update()
    {
        // Esc belongs to an open dialogue, and the press that closed one must not open the menu.
        if (SimpleDialogueManager.AnyDialogueOpen || SimpleDialogueManager.WasDialogueClosedThisFrame)
            return;

        if (Keyboard.current == null || !Keyboard.current.escapeKey.wasPressedThisFrame)
            return;

        // The same key toggles the menu, so one press per frame either opens or closes it.
        if (isOpen)
            Close();
        else
            Open();
    }

    public void Open()
    {
        isOpen = true;
        AnyMenuOpen = true;

        if (menuRoot != null)
            menuRoot.SetActive(true);

        RefreshSliders();
        GameAudioManager.PlaySfx(SfxId.Menu_Open);
        Debug.Log("Открыто меню настроек.", this);
    }

    public void Close()
    {
        isOpen = false;
        AnyMenuOpen = false;

        if (menuRoot != null)
            menuRoot.SetActive(false);

        GameAudioManager.PlaySfx(SfxId.Menu_Close);
    }

    /// <summary>
    /// SetValueWithoutNotify keeps syncing from calling the Handle*Changed listeners, which would
    /// otherwise write the same values straight back to the manager.
    /// </summary>
    private void RefreshSliders()
    {
        if (audioManager == null)
            return;

        if (masterSlider != null)
            masterSlider.SetValueWithoutNotify(audioManager.MasterVolume);

        if (musicSlider != null)
            musicSlider.SetValueWithoutNotify(audioManager.MusicVolume);

        if (sfxSlider != null)
            sfxSlider.SetValueWithoutNotify(audioManager.SfxVolume);
    }

    private void HandleMasterChanged(float value)
    {
        if (audioManager != null)
            audioManager.SetMasterVolume(value);
    }

    private void HandleMusicChanged(float value)
    {
        if (audioManager != null)
            audioManager.SetMusicVolume(value);
    }

    private void HandleSfxChanged(float value)
    {
        if (audioManager != null)
            audioManager.SetSfxVolume(value);
    }

    private void HandleResetClicked()
    {
        // The click sound plays before the manager check, so it is heard even when there is
        // nothing to reset.
        GameAudioManager.PlaySfx(SfxId.UI_Click);

        if (audioManager == null)
            return;

        audioManager.ResetToStartingVolumes();
        // The sliders are re-read after the reset so they show the restored volumes.
        RefreshSliders();
        Debug.Log("Громкость сброшена к стартовой.", this);
    }
}
