/*
 * Turns a finished potion state into a bottle item and hands it to the rail manager.
 * CreateBottleFromCap clamps the state and, when a cap is given, writes it into the cap's memory.
 * It then derives name, description and base value from the state plus a source id, logs the
 * result, may play a sound and notifies the tutorial. SendBottleToRailOrQueue forwards a bottle to
 * the rail manager, which Awake finds by scene search if the inspector left it empty, and
 * CreateAndSendBottle runs the two in that order.
 */
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Машина розлива.
/// Принимает состояние напитка, создаёт имя и описание,
/// и отправляет флакон к PotionRailManager.
/// </summary>
public class BottlingMachine : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PotionRailManager railManager;

    [Header("Audio")]
    [SerializeField] private bool playBottleCreateSfx = true;
    [SerializeField] private SfxId bottleCreateSfx = SfxId.Bottle_Create;

    private void Awake()
    {
        // The scene search runs only when the inspector field is empty; if no manager exists the
        // field stays null and every later send logs an error instead.
        if (railManager == null)
        {
            railManager = FindFirstObjectByType<PotionRailManager>();
        }
    }

    public PotionBottleItem CreateBottleFromCap(CapInstance cap, PotionState state)
    {
        // Clamping first means the cap memory, the name generator and the bottle all receive the
        // same bounded values.
        state.ClampValues();

        // Важно: само состояние теперь сохраняется в крышку.
        // Крышки нельзя переиспользовать, поэтому запись в "колоду"
        // делается в момент розлива напитка.
        if (cap != null)
        {
            cap.RecordPotionStateMemory(state);
            cap.storedState = state;
        }

        // Without a cap the current frame number becomes the source id, so two capless bottles
        // made in one frame share the same id for name and description generation.
        string sourceId = cap != null
            ? cap.id
            : Time.frameCount.ToString();

        string potionName =
            PotionNameGenerator.GenerateName(state, sourceId);

        string description =
            PotionNameGenerator.GenerateDescription(state, sourceId);

        int baseValue =
            PotionNameGenerator.GetBaseValue(state);

        PotionBottleItem bottle = new PotionBottleItem(
            cap,
            state,
            potionName,
            description,
            baseValue
        );

        Debug.Log(
            $"Создан флакон: {bottle.potionName} / цена {bottle.baseValue}\n" +
            $"{bottle.description}",
            this
        );

        // The sound plays only when the flag is on and an actual id is chosen.
        if (playBottleCreateSfx && bottleCreateSfx != SfxId.None)
            GameAudioManager.PlaySfx(bottleCreateSfx, 1f);

        TutorialManager.NotifyBottleCreated();

        return bottle;
    }

    public void SendBottleToRailOrQueue(PotionBottleItem bottle)
    {
        if (bottle == null)
        {
            return;
        }

        // The bottle is already built and the cap already recorded at this point, so a missing
        // manager leaves the bottle unplaced rather than undoing anything.
        if (railManager == null)
        {
            Debug.LogError(
                "BottlingMachine: не назначен PotionRailManager.",
                this
            );
            return;
        }

        railManager.AddBottleOrQueue(bottle);
    }

    // Удобный метод, если хотите сразу получать флакон и ставить его на рельсу / в очередь.
    public PotionBottleItem CreateAndSendBottle(CapInstance cap, PotionState state)
    {
        // CreateBottleFromCap always constructs a bottle, so the null guard in
        // SendBottleToRailOrQueue matters only for direct callers.
        PotionBottleItem bottle = CreateBottleFromCap(cap, state);
        SendBottleToRailOrQueue(bottle);
        return bottle;
    }
}
