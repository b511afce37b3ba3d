/*
 * Routes all game audio through one persistent component: two music sources that swap roles during
 * crossfades, one ambience source, one shared one-shot SFX source, temporary 3D sources for
 * positioned sounds, and one looping source per SFX ID that is created on first use. Inspector
 * entry lists are copied into ID-keyed dictionaries in Awake. Each play call looks up its entry,
 * picks a clip, and sets the source volume to the entry volume times master and channel volume.
 * Static wrappers forward to the single Instance and do nothing while it is null. Fades are
 * coroutines on unscaled time with one tracked handle per channel, so a new play or stop call
 * cancels the running fade before starting its own. Volume setters clamp, reapply to every live
 * source and can persist to PlayerPrefs, while the mixer option holds sources at scale 1 and
 * drives exposed mixer parameters in decibels instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using IxlaRen.HexagonalCapFactory;

/// <summary>
/// Global Audio Manager for Hexcaps.
///
/// Назначение:
/// - одна точка управления музыкой, ambience и SFX;
/// - загрузка, общая, музыкальная и SFX-громкости с прошлого запуска при желании;
/// - простые статические методы для вызова звуков из любого места игры;
/// - один SFX одним ID, а не отдельные AudioSource на каждом объекте.
/// </summary>
[DefaultExecutionOrder(-200)]
public class GameAudioManager : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs keys for the three user volumes. They are read only when loadSavedVolumes is on
    /// and written on every volume change when saveVolumesToPlayerPrefs is on. The two flags are
    /// independent, so with loading off and saving on, values are still stored but ignored on the
    /// next launch.
    /// </summary>
    private const string MasterVolumeKey = "HexCaps_MasterVolume";
    private const string MusicVolumeKey = "HexCaps_MusicVolume";
    private const string SfxVolumeKey = "HexCaps_SfxVolume";

    /// <summary>
    /// Set by the first manager to run Awake; any later copy destroys its own GameObject, so this
    /// keeps pointing at the original.
    /// </summary>
    public static GameAudioManager Instance { get; private set; }

    [Header("Audio Sources")]
    [SerializeField] private AudioSource musicSource;
    /// <summary>
    /// Second half of the crossfade pair. After a completed crossfade the active and inactive roles
    /// swap, so either this or musicSource may be the one currently audible.
    /// </summary>
    [SerializeField] private AudioSource secondaryMusicSource;
    [SerializeField] private AudioSource ambienceSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Optional Audio Mixer")]
    [SerializeField] private bool useAudioMixerParameters = false;
    /// <summary>
    /// Used only together with useAudioMixerParameters; if either is off, volume is applied by
    /// multiplying source volumes instead.
    /// </summary>
    [SerializeField] private AudioMixer audioMixer;
    /// <summary>
    /// Names of exposed mixer parameters; SetMixerVolume skips a parameter whose name is empty or
    /// whitespace.
    /// </summary>
    [SerializeField] private string masterVolumeParameter = "MasterVolume";
    [SerializeField] private string musicVolumeParameter = "MusicVolume";
    [SerializeField] private string sfxVolumeParameter = "SfxVolume";

    [Header("Starting Volumes")]
    [Tooltip("Главная стартовая громкость, если Load Saved Volumes выключен или сохранений ещё нет.")]
    [SerializeField, Range(0f, 1f)] private float startingMasterVolume = 0.85f;
    [Tooltip("Стартовая громкость музыки, если Load Saved Volumes выключен или сохранений ещё нет.")]
    [SerializeField, Range(0f, 1f)] private float startingMusicVolume = 0.65f;
    [Tooltip("Стартовая громкость звуков, если Load Saved Volumes выключен или сохранений ещё нет.")]
    [SerializeField, Range(0f, 1f)] private float startingSfxVolume = 0.85f;

    [Header("Saving")]
    [Tooltip("Если включено, громкость берётся из PlayerPrefs. Если выключено, каждый запуск начинается со стартовых значений выше.")]
    [SerializeField] private bool loadSavedVolumes = false;
    [SerializeField] private bool saveVolumesToPlayerPrefs = true;

    [Header("Music")]
    [SerializeField] private bool playMusicOnStart = true;
    [SerializeField] private MusicId startMusic = MusicId.MainTheme;
    /// <summary>
    /// Used by the static overloads without a duration and whenever an instance method receives a
    /// negative duration.
    /// </summary>
    [SerializeField, Min(0f)] private float defaultMusicFadeDuration = 2f;
    /// <summary>
    /// Entries with a null value or the None ID are skipped when lookups are built; if two entries
    /// share an ID, the later one in the list wins.
    /// </summary>
    [SerializeField] private List<MusicEntry> musicTracks = new List<MusicEntry>();

    [Header("Ambience")]
    [SerializeField, Min(0f)] private float defaultAmbienceFadeDuration = 1f;
    [SerializeField] private List<AmbienceEntry> ambienceClips = new List<AmbienceEntry>();

    [Header("SFX")]
    [SerializeField] private List<SfxEntry> sfxClips = new List<SfxEntry>();

    [Header("Debug")]
    [SerializeField] private bool logMissingClips = true;

    /// <summary>
    /// Filled from the inspector lists once in Awake, so list edits made later are not seen until
    /// BuildLookups runs again.
    /// </summary>
    private readonly Dictionary<SfxId, SfxEntry> sfxLookup = new Dictionary<SfxId, SfxEntry>();
    private readonly Dictionary<MusicId, MusicEntry> musicLookup = new Dictionary<MusicId, MusicEntry>();
    private readonly Dictionary<AmbienceId, AmbienceEntry> ambienceLookup = new Dictionary<AmbienceId, AmbienceEntry>();
    /// <summary>
    /// One dedicated 2D source per looping ID, kept for the manager's lifetime; stopping a loop
    /// only stops the source and clears its clip, never removes it.
    /// </summary>
    private readonly Dictionary<SfxId, AudioSource> loopingSfxSources = new Dictionary<SfxId, AudioSource>();
    /// <summary>
    /// Entry and caller scale of each running loop, kept so ApplyVolumes can recompute the loop's
    /// volume when the user changes a slider. Both are removed when the loop stops.
    /// </summary>
    private readonly Dictionary<SfxId, SfxEntry> activeLoopingSfxEntries = new Dictionary<SfxId, SfxEntry>();
    private readonly Dictionary<SfxId, float> activeLoopingSfxVolumeScales = new Dictionary<SfxId, float>();
    /// <summary>
    /// Running fade per looping ID, so a new play or stop for that ID can cancel it before its
    /// completion callback fires.
    /// </summary>
    private readonly Dictionary<SfxId, Coroutine> loopingSfxFadeCoroutines = new Dictionary<SfxId, Coroutine>();

    /// <summary>
    /// Changes only when playback starts immediately or a crossfade finishes, so during a crossfade
    /// it still names the outgoing track.
    /// </summary>
    private MusicId currentMusic = MusicId.None;
    private AmbienceId currentAmbience = AmbienceId.None;
    /// <summary>
    /// Aliases of musicSource and secondaryMusicSource; CrossfadeMusic exchanges them when it
    /// finishes.
    /// </summary>
    private AudioSource activeMusicSource;
    private AudioSource inactiveMusicSource;
    /// <summary>
    /// Entry of the playing track, used by ApplyVolumes to re-derive the music volume; null means
    /// no track is selected.
    /// </summary>
    private MusicEntry activeMusicEntry;
    private AmbienceEntry activeAmbienceEntry;
    /// <summary>
    /// One handle per channel; a new music or ambience call stops the old coroutine through these
    /// before starting its own.
    /// </summary>
    private Coroutine musicFadeCoroutine;
    private Coroutine ambienceFadeCoroutine;

    private float masterVolume;
    private float musicVolume;
    private float sfxVolume;

    public float MasterVolume => masterVolume;
    public float MusicVolume => musicVolume;
    public float SfxVolume => sfxVolume;
    public MusicId CurrentMusic => currentMusic;
    public AmbienceId CurrentAmbience => currentAmbience;

    private void Awake()
    {
        // Singleton guard: a second manager, for example one placed in another scene, removes
        // itself before doing any setup.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // The manager and its child sources survive scene loads, so music and loops carry on
        // across scenes.
        DontDestroyOnLoad(gameObject);

        // Sources must exist before LoadOrApplyStartingVolumes writes their volumes, and lookups
        // must exist before Start plays the first track.
        EnsureAudioSources();
        BuildLookups();
        LoadOrApplyStartingVolumes();
    }

    private void Start()
    {
        if (playMusicOnStart && startMusic != MusicId.None)
        {
            // Restart is forced and the fade is zero, so the start track begins at once at its
            // full target volume.
            PlayMusicInstance(startMusic, true, 0f);
        }
    }

    private void OnValidate()
    {
        // Keeps inspector values in range even when they arrive from serialized data that bypassed
        // the Range and Min attributes.
        startingMasterVolume = Mathf.Clamp01(startingMasterVolume);
        startingMusicVolume = Mathf.Clamp01(startingMusicVolume);
        startingSfxVolume = Mathf.Clamp01(startingSfxVolume);
        defaultMusicFadeDuration = Mathf.Max(0f, defaultMusicFadeDuration);
        defaultAmbienceFadeDuration = Mathf.Max(0f, defaultAmbienceFadeDuration);
    }

    // ==========================================================
    // STATIC API
    // ==========================================================

    public static void PlaySfx(SfxId id, float volumeScale = 1f)
    {
        // Every static wrapper returns silently when no manager has run Awake, so calls made
        // before it exists or after it is destroyed are dropped.
        if (Instance == null)
            return;

        Instance.PlaySfxInstance(id, volumeScale);
    }

    /// <summary>
    /// Использует preferredId, если для него назначен реальный clip.
    /// Если основной clip пустой, спокойно играет fallbackId.
    /// </summary>
    public static void PlaySfxWithFallback(SfxId preferredId, SfxId fallbackId, float volumeScale = 1f)
    {
        if (Instance == null)
            return;

        // The check does not randomize and calls no random function; only the play call below
        // picks a variant. The fallback is played unchecked, so a missing fallback logs the usual
        // missing-clip warning.
        if (Instance.HasUsableSfxClip(preferredId))
        {
            Instance.PlaySfxInstance(preferredId, volumeScale);
            return;
        }

        Instance.PlaySfxInstance(fallbackId, volumeScale);
    }

    public static void PlaySfxAtPosition(SfxId id, Vector3 position, float volumeScale = 1f)
    {
        if (Instance == null)
            return;

        Instance.PlaySfxAtPositionInstance(id, position, volumeScale);
    }

    /// <summary>
    /// Позиционный вариант с fallback на другой SFX.
    /// </summary>
    public static void PlaySfxAtPositionWithFallback(SfxId preferredId, SfxId fallbackId, Vector3 position, float volumeScale = 1f)
    {
        if (Instance == null)
            return;

        // Same choice as PlaySfxWithFallback, but the chosen sound is played at a world position.
        if (Instance.HasUsableSfxClip(preferredId))
        {
            Instance.PlaySfxAtPositionInstance(preferredId, position, volumeScale);
            return;
        }

        Instance.PlaySfxAtPositionInstance(fallbackId, position, volumeScale);
    }

    public static void PlayLoopingSfx(SfxId id, bool restartIfSame = false, float fadeDuration = 0.25f, float volumeScale = 1f)
    {
        if (Instance == null)
            return;

        Instance.PlayLoopingSfxInstance(id, restartIfSame, fadeDuration, volumeScale);
    }

    public static void StopLoopingSfx(SfxId id, float fadeDuration = 0.25f)
    {
        if (Instance == null)
            return;

        Instance.StopLoopingSfxInstance(id, fadeDuration);
    }

    public static void StopAllLoopingSfx(float fadeDuration = 0.25f)
    {
        if (Instance == null)
            return;

        Instance.StopAllLoopingSfxInstance(fadeDuration);
    }

    public static void PlayMusic(MusicId id, bool restartIfSame = false)
    {
        if (Instance == null)
            return;

        // Uses the inspector default fade; the overload below lets the caller pass its own, where
        // a negative value also means the default.
        Instance.PlayMusicInstance(id, restartIfSame, Instance.defaultMusicFadeDuration);
    }

    public static void PlayMusic(MusicId id, bool restartIfSame, float fadeDuration)
    {
        if (Instance == null)
            return;

        Instance.PlayMusicInstance(id, restartIfSame, fadeDuration);
    }

    public static void StopMusic()
    {
        if (Instance == null)
            return;

        Instance.StopMusicInstance(Instance.defaultMusicFadeDuration);
    }

    public static void StopMusic(float fadeDuration)
    {
        if (Instance == null)
            return;

        Instance.StopMusicInstance(fadeDuration);
    }

    public static void PlayAmbience(AmbienceId id, bool restartIfSame = false)
    {
        if (Instance == null)
            return;

        Instance.PlayAmbienceInstance(id, restartIfSame, Instance.defaultAmbienceFadeDuration);
    }

    public static void PlayAmbience(AmbienceId id, bool restartIfSame, float fadeDuration)
    {
        if (Instance == null)
            return;

        Instance.PlayAmbienceInstance(id, restartIfSame, fadeDuration);
    }

    public static void StopAmbience()
    {
        if (Instance == null)
            return;

        Instance.StopAmbienceInstance(Instance.defaultAmbienceFadeDuration);
    }

    public static void StopAmbience(float fadeDuration)
    {
        if (Instance == null)
            return;

        Instance.StopAmbienceInstance(fadeDuration);
    }

    // ==========================================================
    // VOLUME API
    // ==========================================================

    public void SetMasterVolume(float value)
    {
        // Each setter clamps to 0..1, pushes the new value to all live sources and the mixer, then
        // saves if saving is enabled.
        masterVolume = Mathf.Clamp01(value);
        ApplyVolumes();
        SaveVolumesIfNeeded();
    }

    public void SetMusicVolume(float value)
    {
        musicVolume = Mathf.Clamp01(value);
        ApplyVolumes();
        SaveVolumesIfNeeded();
    }

    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        ApplyVolumes();
        SaveVolumesIfNeeded();
    }

    public void ResetToStartingVolumes()
    {
        // Saving is applied here too, so with saving on this overwrites any stored preferences
        // with the starting values.
        masterVolume = Mathf.Clamp01(startingMasterVolume);
        musicVolume = Mathf.Clamp01(startingMusicVolume);
        sfxVolume = Mathf.Clamp01(startingSfxVolume);
        ApplyVolumes();
        SaveVolumesIfNeeded();
    }

    public bool HasUsableSfxClip(SfxId id)
    {
        // True when the entry has a primary clip or any non-null clip in its variants list; the
        // None ID and unknown IDs give false.
        if (id == SfxId.None)
            return false;

        if (!sfxLookup.TryGetValue(id, out SfxEntry entry) || entry == null)
            return false;

        return ChooseClip(entry.clip, entry.clips, false) != null;
    }

    // ==========================================================
    // INSTANCE PLAYBACK
    // ==========================================================

    public void PlaySfxInstance(SfxId id, float volumeScale = 1f)
    {
        if (id == SfxId.None)
            return;

        // Recreates the shared source if it was destroyed, since all one-shots depend on it.
        if (sfxSource == null)
            EnsureAudioSources();

        if (!sfxLookup.TryGetValue(id, out SfxEntry entry) || entry == null)
        {
            LogMissingSfx(id);
            return;
        }

        AudioClip selectedClip = ChooseClip(entry.clip, entry.clips, true);
        if (selectedClip == null)
        {
            LogMissingSfx(id);
            return;
        }

        // Pitch is per entry but the source is shared, so it is set just for this call and then
        // restored, leaving the source's own pitch unchanged between calls.
        float oldPitch = sfxSource.pitch;
        sfxSource.pitch = GetPitch(entry);
        // All one-shots share this one source, so they can overlap. The source volume from
        // ApplyVolumes already carries master and SFX volume, so only the entry and caller scales
        // are passed here.
        sfxSource.PlayOneShot(selectedClip, Mathf.Max(0f, entry.volume * volumeScale));
        sfxSource.pitch = oldPitch;
    }

    public void PlaySfxAtPositionInstance(SfxId id, Vector3 position, float volumeScale = 1f)
    {
        // Unlike PlaySfxInstance, this path needs no shared source because it builds its own.
        if (id == SfxId.None)
            return;

        if (!sfxLookup.TryGetValue(id, out SfxEntry entry) || entry == null)
        {
            LogMissingSfx(id);
            return;
        }

        AudioClip selectedClip = ChooseClip(entry.clip, entry.clips, true);
        if (selectedClip == null)
        {
            LogMissingSfx(id);
            return;
        }

        // Throwaway object at the world position; naming it after the ID makes live sounds easy to
        // spot in the hierarchy.
        GameObject go = new GameObject($"SFX_{id}");
        go.transform.position = position;

        AudioSource tempSource = go.AddComponent<AudioSource>();
        tempSource.clip = selectedClip;
        // Its volume already includes master and SFX volume, because this source is not covered by
        // ApplyVolumes.
        tempSource.volume = GetSfxEntryVolume(entry, volumeScale);
        tempSource.pitch = GetPitch(entry);
        // Fully 3D, so loudness and panning depend on the distance and direction from the
        // listener.
        tempSource.spatialBlend = 1f;
        tempSource.Play();

        // Lifetime is clip length divided by playback speed plus a margin. For example a 2 s clip
        // at pitch 0.5 lives 2 / 0.5 + 0.1 = 4.1 s. The 0.1 floor keeps the divisor positive.
        Destroy(go, selectedClip.length / Mathf.Max(0.1f, Mathf.Abs(tempSource.pitch)) + 0.1f);
    }

    public void PlayLoopingSfxInstance(SfxId id, bool restartIfSame = false, float fadeDuration = 0.25f, float volumeScale = 1f)
    {
        if (id == SfxId.None)
            return;

        if (!sfxLookup.TryGetValue(id, out SfxEntry entry) || entry == null)
        {
            LogMissingSfx(id);
            return;
        }

        AudioClip selectedClip = ChooseClip(entry.clip, entry.clips, true);
        if (selectedClip == null)
        {
            LogMissingSfx(id);
            return;
        }

        // Reuses the ID's dedicated source, creating it on first use, so the same looping sound
        // never stacks on two sources.
        AudioSource source = GetOrCreateLoopingSfxSource(id);
        if (source == null)
            return;

        fadeDuration = Mathf.Max(0f, fadeDuration);
        volumeScale = Mathf.Max(0f, volumeScale);

        // Cancels a fade-out still in progress first; otherwise its completion callback would
        // later stop the source and delete the state set below.
        StopLoopingSfxFadeIfRunning(id);

        // Recorded before playback so ApplyVolumes can rescale this loop while it runs.
        activeLoopingSfxEntries[id] = entry;
        activeLoopingSfxVolumeScales[id] = volumeScale;

        float targetVolume = GetSfxEntryVolume(entry, volumeScale);

        // The same clip already looping is only brought to the new volume, fading from its current
        // level. With several variants the random pick can differ from the playing clip, and then
        // the source restarts with the new pick.
        if (source.isPlaying && source.clip == selectedClip && !restartIfSame)
        {
            if (fadeDuration <= 0f)
            {
                source.volume = targetVolume;
                return;
            }

            loopingSfxFadeCoroutines[id] = StartCoroutine(FadeLoopingSfxSource(id, source, source.volume, targetVolume, fadeDuration));
            return;
        }

        source.clip = selectedClip;
        source.loop = true;
        source.pitch = GetPitch(entry);
        // This source is reused, so its pitch and clip are set again on every restart.
        source.spatialBlend = 0f; // 2D: звук всегда слышен одинаково, независимо от позиции.

        if (fadeDuration <= 0f)
        {
            source.volume = targetVolume;
            source.Play();
            return;
        }

        // A fresh start fades in from silence; the fade coroutine raises it to the target.
        source.volume = 0f;
        source.Play();
        loopingSfxFadeCoroutines[id] = StartCoroutine(FadeLoopingSfxSource(id, source, 0f, targetVolume, fadeDuration));
    }

    public void StopLoopingSfxInstance(SfxId id, float fadeDuration = 0.25f)
    {
        if (id == SfxId.None)
            return;

        // Only IDs that have played before have a source; any other ID is ignored without a
        // warning.
        if (!loopingSfxSources.TryGetValue(id, out AudioSource source) || source == null)
            return;

        StopLoopingSfxFadeIfRunning(id);
        fadeDuration = Mathf.Max(0f, fadeDuration);

        // Nothing to fade when the source is already silent or no fade is asked for, so the loop
        // is stopped and its state dropped at once.
        if (!source.isPlaying || fadeDuration <= 0f)
        {
            source.Stop();
            source.clip = null;
            activeLoopingSfxEntries.Remove(id);
            activeLoopingSfxVolumeScales.Remove(id);
            return;
        }

        // The cleanup runs only if the fade finishes. If PlayLoopingSfxInstance cancels the fade
        // to restart the loop, the source keeps playing and the new state stays in place.
        loopingSfxFadeCoroutines[id] = StartCoroutine(FadeLoopingSfxSource(id, source, source.volume, 0f, fadeDuration, () =>
        {
            if (source != null)
            {
                source.Stop();
                source.clip = null;
            }

            activeLoopingSfxEntries.Remove(id);
            activeLoopingSfxVolumeScales.Remove(id);
        }));
    }

    public void StopAllLoopingSfxInstance(float fadeDuration = 0.25f)
    {
        // Works on a copy of the keys, so each known looping ID gets the same fade, including ones
        // already stopped, which go through the immediate-stop branch.
        List<SfxId> ids = new List<SfxId>(loopingSfxSources.Keys);
        for (int i = 0; i < ids.Count; i++)
        {
            StopLoopingSfxInstance(ids[i], fadeDuration);
        }
    }

    public void PlayMusicInstance(MusicId id, bool restartIfSame = false, float fadeDuration = -1f)
    {
        // Asking for None is treated as a request to stop, using the given fade.
        if (id == MusicId.None)
        {
            StopMusicInstance(fadeDuration);
            return;
        }

        if (activeMusicSource == null || inactiveMusicSource == null)
            EnsureAudioSources();

        // The same track already audible is left alone unless a restart is requested. A looped-off
        // track that has ended is no longer playing, so calling it again restarts it.
        if (currentMusic == id && activeMusicSource != null && activeMusicSource.isPlaying && !restartIfSame)
            return;

        if (!musicLookup.TryGetValue(id, out MusicEntry entry) || entry == null || entry.clip == null)
        {
            if (logMissingClips)
                Debug.LogWarning($"GameAudioManager: не назначен music clip для {id}.", this);
            return;
        }

        // A negative fade, the default argument, selects the inspector default; other values are
        // floored at zero.
        fadeDuration = fadeDuration < 0f ? defaultMusicFadeDuration : Mathf.Max(0f, fadeDuration);

        if (musicFadeCoroutine != null)
            StopCoroutine(musicFadeCoroutine);

        // With no fade, or nothing audible on the active source, there is nothing to crossfade
        // from, so the new clip starts at once at its target volume.
        if (fadeDuration <= 0f || activeMusicSource == null || !activeMusicSource.isPlaying)
        {
            if (activeMusicSource == null)
                EnsureAudioSources();

            activeMusicSource.clip = entry.clip;
            activeMusicSource.loop = entry.loop;
            activeMusicSource.volume = GetMusicEntryVolume(entry);
            activeMusicSource.Play();
            // Silences the other source, which may still hold the incoming track of a cancelled
            // crossfade.
            if (inactiveMusicSource != null)
                inactiveMusicSource.Stop();
            currentMusic = id;
            activeMusicEntry = entry;
            return;
        }

        musicFadeCoroutine = StartCoroutine(CrossfadeMusic(id, entry, fadeDuration));
    }

    public void StopMusicInstance(float fadeDuration = -1f)
    {
        // Negative means use the default music fade, as in PlayMusicInstance.
        fadeDuration = fadeDuration < 0f ? defaultMusicFadeDuration : Mathf.Max(0f, fadeDuration);

        if (musicFadeCoroutine != null)
            StopCoroutine(musicFadeCoroutine);

        // Stops both sources at once when there is no fade or nothing playing, and clears the
        // current track.
        if (activeMusicSource == null || !activeMusicSource.isPlaying || fadeDuration <= 0f)
        {
            if (activeMusicSource != null)
                activeMusicSource.Stop();

            if (inactiveMusicSource != null)
                inactiveMusicSource.Stop();

            currentMusic = MusicId.None;
            activeMusicEntry = null;
            return;
        }

        musicFadeCoroutine = StartCoroutine(FadeOutAndStopMusic(fadeDuration));
    }

    public void PlayAmbienceInstance(AmbienceId id, bool restartIfSame = false, float fadeDuration = -1f)
    {
        if (id == AmbienceId.None)
        {
            StopAmbienceInstance(fadeDuration);
            return;
        }

        if (ambienceSource == null)
            EnsureAudioSources();

        // The check uses currentAmbience, which is set when playback starts, so a repeated request
        // during a fade-in is ignored.
        if (currentAmbience == id && ambienceSource != null && ambienceSource.isPlaying && !restartIfSame)
            return;

        if (!ambienceLookup.TryGetValue(id, out AmbienceEntry entry) || entry == null)
        {
            LogMissingAmbience(id);
            return;
        }

        // A random variant is picked on each start; the choice is not remembered, so a restart can
        // switch clips.
        AudioClip selectedClip = ChooseClip(entry.clip, entry.clips, true);
        if (selectedClip == null)
        {
            LogMissingAmbience(id);
            return;
        }

        fadeDuration = fadeDuration < 0f ? defaultAmbienceFadeDuration : Mathf.Max(0f, fadeDuration);

        if (ambienceFadeCoroutine != null)
            StopCoroutine(ambienceFadeCoroutine);

        // Ambience has a single source, so the old clip is replaced directly rather than
        // crossfaded, and the new one fades in from silence.
        currentAmbience = id;
        activeAmbienceEntry = entry;
        ambienceSource.clip = selectedClip;
        ambienceSource.loop = entry.loop;

        float targetVolume = GetAmbienceEntryVolume(entry);

        if (fadeDuration <= 0f)
        {
            ambienceSource.volume = targetVolume;
            ambienceSource.Play();
            return;
        }

        ambienceSource.volume = 0f;
        ambienceSource.Play();
        ambienceFadeCoroutine = StartCoroutine(FadeAmbienceSource(ambienceSource, 0f, targetVolume, fadeDuration));
    }

    public void StopAmbienceInstance(float fadeDuration = -1f)
    {
        fadeDuration = fadeDuration < 0f ? defaultAmbienceFadeDuration : Mathf.Max(0f, fadeDuration);

        if (ambienceFadeCoroutine != null)
            StopCoroutine(ambienceFadeCoroutine);

        if (ambienceSource == null || !ambienceSource.isPlaying || fadeDuration <= 0f)
        {
            if (ambienceSource != null)
                ambienceSource.Stop();

            currentAmbience = AmbienceId.None;
            activeAmbienceEntry = null;
            return;
        }

        float startVolume = ambienceSource.volume;
        // The lambda captures the field, not a local, so it stops whatever source the field holds
        // when the fade ends.
        ambienceFadeCoroutine = StartCoroutine(FadeAmbienceSource(ambienceSource, startVolume, 0f, fadeDuration, () =>
        {
            ambienceSource.Stop();
            currentAmbience = AmbienceId.None;
            activeAmbienceEntry = null;
        }));
    }

    // ==========================================================
    // FADES
    // ==========================================================

    private IEnumerator CrossfadeMusic(MusicId newMusicId, MusicEntry newEntry, float fadeDuration)
    {
        // Roles are captured at the start. The incoming track plays on the inactive source while
        // the outgoing one fades on the active source, and the roles swap only at the end.
        AudioSource oldSource = activeMusicSource;
        AudioSource newSource = inactiveMusicSource;

        newSource.clip = newEntry.clip;
        newSource.loop = newEntry.loop;
        newSource.volume = 0f;
        newSource.Play();

        float oldStartVolume = oldSource != null ? oldSource.volume : 0f;
        float newTargetVolume = GetMusicEntryVolume(newEntry);
        float elapsed = 0f;

        // Linear fade on unscaled time, so it also runs while Time.timeScale is 0. For a 2 s fade
        // at 0.5 s, t = 0.25: the old track is at 75 percent of its start volume and the new one
        // at 25 percent of its target.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);

            if (oldSource != null)
                oldSource.volume = Mathf.Lerp(oldStartVolume, 0f, t);

            newSource.volume = Mathf.Lerp(0f, newTargetVolume, t);
            yield return null;
        }

        // The outgoing source is stopped and zeroed so ApplyVolumes sees it as idle.
        if (oldSource != null)
        {
            oldSource.Stop();
            oldSource.volume = 0f;
        }

        newSource.volume = newTargetVolume;
        // After the swap the next crossfade starts from the track that just faded in.
        activeMusicSource = newSource;
        inactiveMusicSource = oldSource;
        currentMusic = newMusicId;
        activeMusicEntry = newEntry;
        musicFadeCoroutine = null;
    }

    /// <summary>
    /// Fades the active source and the inactive one together from their current volumes to zero,
    /// then clears the current track.
    /// </summary>
    private IEnumerator FadeOutAndStopMusic(float fadeDuration)
    {
        AudioSource source = activeMusicSource;
        // A crossfade cut short leaves its new track on the inactive source, so that fades out too.
        AudioSource incomingSource = inactiveMusicSource;
        float startVolume = source != null ? source.volume : 0f;
        float incomingStartVolume = incomingSource != null ? incomingSource.volume : 0f;
        float elapsed = 0f;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);

            if (source != null)
                source.volume = Mathf.Lerp(startVolume, 0f, t);

            if (incomingSource != null)
                incomingSource.volume = Mathf.Lerp(incomingStartVolume, 0f, t);

            yield return null;
        }

        if (source != null)
            source.Stop();

        if (incomingSource != null)
            incomingSource.Stop();

        currentMusic = MusicId.None;
        activeMusicEntry = null;
        musicFadeCoroutine = null;
    }

    private IEnumerator FadeAmbienceSource(AudioSource source, float from, float to, float duration, System.Action onComplete = null)
    {
        // With a zero duration the loop is skipped and the volume jumps straight to the target.
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            if (source != null)
                source.volume = Mathf.Lerp(from, to, t);

            yield return null;
        }

        // Snaps to the exact target, then runs the optional callback before clearing the shared
        // ambience handle.
        if (source != null)
            source.volume = to;

        onComplete?.Invoke();
        ambienceFadeCoroutine = null;
    }

    private IEnumerator FadeLoopingSfxSource(SfxId id, AudioSource source, float from, float to, float duration, System.Action onComplete = null)
    {
        // Same linear, unscaled-time fade as the ambience one, but its handle is removed from the
        // per-ID dictionary when it ends.
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            if (source != null)
                source.volume = Mathf.Lerp(from, to, t);

            yield return null;
        }

        if (source != null)
            source.volume = to;

        onComplete?.Invoke();
        loopingSfxFadeCoroutines.Remove(id);
    }

    // ==========================================================
    // HELPERS
    // ==========================================================

    private void EnsureAudioSources()
    {
        // Creates only the missing sources, as children of the manager so they persist with it.
        // Play methods call this again if a source has been destroyed.
        if (musicSource == null)
        {
            GameObject a = new GameObject("MusicSource_A");
            a.transform.SetParent(transform);
            musicSource = a.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
        }

        if (secondaryMusicSource == null)
        {
            GameObject b = new GameObject("MusicSource_B");
            b.transform.SetParent(transform);
            secondaryMusicSource = b.AddComponent<AudioSource>();
            secondaryMusicSource.loop = true;
            secondaryMusicSource.playOnAwake = false;
        }

        if (ambienceSource == null)
        {
            GameObject go = new GameObject("AmbienceSource");
            go.transform.SetParent(transform);
            ambienceSource = go.AddComponent<AudioSource>();
            ambienceSource.loop = true;
            ambienceSource.playOnAwake = false;
        }

        if (sfxSource == null)
        {
            GameObject go = new GameObject("SfxSource");
            go.transform.SetParent(transform);
            sfxSource = go.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
        }

        // Roles are filled only when empty, so a swap made by a finished crossfade is not undone
        // here.
        if (activeMusicSource == null)
            activeMusicSource = musicSource;

        if (inactiveMusicSource == null)
            inactiveMusicSource = secondaryMusicSource;
    }

    private AudioSource GetOrCreateLoopingSfxSource(SfxId id)
    {
        // Returns the stored source when it still exists; a destroyed one is replaced by a new
        // child object.
        if (loopingSfxSources.TryGetValue(id, out AudioSource existing) && existing != null)
            return existing;

        GameObject go = new GameObject($"LoopingSfxSource_{id}");
        go.transform.SetParent(transform);

        AudioSource source = go.AddComponent<AudioSource>();
        source.loop = true;
        source.playOnAwake = false;
        source.spatialBlend = 0f;

        // The dictionary entry is overwritten, so a replaced source simply takes the old one's
        // place.
        loopingSfxSources[id] = source;
        return source;
    }

    private void StopLoopingSfxFadeIfRunning(SfxId id)
    {
        // No running fade for this ID means nothing to cancel.
        if (!loopingSfxFadeCoroutines.TryGetValue(id, out Coroutine running) || running == null)
            return;

        StopCoroutine(running);
        loopingSfxFadeCoroutines.Remove(id);
    }

    private void BuildLookups()
    {
        // Clearing first lets this run again without leaving behind IDs that were removed from the
        // lists.
        sfxLookup.Clear();
        musicLookup.Clear();
        ambienceLookup.Clear();

        for (int i = 0; i < sfxClips.Count; i++)
        {
            SfxEntry entry = sfxClips[i];
            if (entry == null || entry.id == SfxId.None)
                continue;

            sfxLookup[entry.id] = entry;
        }

        for (int i = 0; i < musicTracks.Count; i++)
        {
            MusicEntry entry = musicTracks[i];
            if (entry == null || entry.id == MusicId.None)
                continue;

            musicLookup[entry.id] = entry;
        }

        for (int i = 0; i < ambienceClips.Count; i++)
        {
            AmbienceEntry entry = ambienceClips[i];
            if (entry == null || entry.id == AmbienceId.None)
                continue;

            ambienceLookup[entry.id] = entry;
        }
    }

    private void LoadOrApplyStartingVolumes()
    {
        // Each key is checked on its own, so a missing one falls back to its starting value while
        // the others still load.
        bool hasMaster = PlayerPrefs.HasKey(MasterVolumeKey);
        bool hasMusic = PlayerPrefs.HasKey(MusicVolumeKey);
        bool hasSfx = PlayerPrefs.HasKey(SfxVolumeKey);

        masterVolume = loadSavedVolumes && hasMaster ? PlayerPrefs.GetFloat(MasterVolumeKey) : startingMasterVolume;
        musicVolume = loadSavedVolumes && hasMusic ? PlayerPrefs.GetFloat(MusicVolumeKey) : startingMusicVolume;
        sfxVolume = loadSavedVolumes && hasSfx ? PlayerPrefs.GetFloat(SfxVolumeKey) : startingSfxVolume;

        // Stored values could lie outside 0..1, so they are clamped before use.
        masterVolume = Mathf.Clamp01(masterVolume);
        musicVolume = Mathf.Clamp01(musicVolume);
        sfxVolume = Mathf.Clamp01(sfxVolume);

        ApplyVolumes();
    }

    /// <summary>
    /// Recomputes every live source's volume from the current sliders and entries. Temporary
    /// positional sources are not tracked and keep the volume they started with.
    /// </summary>
    private void ApplyVolumes()
    {
        // With no selected track the active source gets the plain channel scale.
        if (activeMusicSource != null && activeMusicEntry != null)
            activeMusicSource.volume = GetMusicEntryVolume(activeMusicEntry);
        else if (activeMusicSource != null)
            activeMusicSource.volume = GetMusicSourceVolumeScale();

        // A silent inactive source is zeroed. During a crossfade it is playing, so the fade
        // coroutine keeps control of its volume.
        if (inactiveMusicSource != null && !inactiveMusicSource.isPlaying)
            inactiveMusicSource.volume = 0f;

        // Ambience is scaled by master times SFX volume, the same channel the SFX slider controls.
        if (ambienceSource != null && activeAmbienceEntry != null)
            ambienceSource.volume = GetAmbienceEntryVolume(activeAmbienceEntry);
        else if (ambienceSource != null)
            ambienceSource.volume = GetSfxSourceVolumeScale();

        if (sfxSource != null)
            sfxSource.volume = GetSfxSourceVolumeScale();

        foreach (KeyValuePair<SfxId, AudioSource> pair in loopingSfxSources)
        {
            SfxId id = pair.Key;
            AudioSource source = pair.Value;
            if (source == null)
                continue;

            // Loops without a recorded entry have been stopped and are skipped.
            if (!activeLoopingSfxEntries.TryGetValue(id, out SfxEntry entry) || entry == null)
                continue;

            // A missing scale record counts as 1.
            float scale = activeLoopingSfxVolumeScales.TryGetValue(id, out float savedScale) ? savedScale : 1f;
            source.volume = GetSfxEntryVolume(entry, scale);
        }

        // With the mixer in use, source scales are 1 and the sliders are sent to the mixer in
        // decibels instead.
        if (useAudioMixerParameters && audioMixer != null)
        {
            SetMixerVolume(masterVolumeParameter, masterVolume);
            SetMixerVolume(musicVolumeParameter, musicVolume);
            SetMixerVolume(sfxVolumeParameter, sfxVolume);
        }
    }

    private void SaveVolumesIfNeeded()
    {
        if (!saveVolumesToPlayerPrefs)
            return;

        // All three values are written on every change, then PlayerPrefs.Save writes them out
        // immediately.
        PlayerPrefs.SetFloat(MasterVolumeKey, masterVolume);
        PlayerPrefs.SetFloat(MusicVolumeKey, musicVolume);
        PlayerPrefs.SetFloat(SfxVolumeKey, sfxVolume);
        PlayerPrefs.Save();
    }

    private float GetMusicEntryVolume(MusicEntry entry)
    {
        if (entry == null)
            return GetMusicSourceVolumeScale();

        // For example, master 0.85, music 0.65 and entry volume 1 give 0.85 * 0.65 * 1 = 0.5525.
        return Mathf.Max(0f, GetMusicSourceVolumeScale() * entry.volume);
    }

    private float GetAmbienceEntryVolume(AmbienceEntry entry)
    {
        if (entry == null)
            return GetSfxSourceVolumeScale();

        // Ambience entries use the SFX channel scale, not the music one.
        return Mathf.Max(0f, GetSfxSourceVolumeScale() * entry.volume);
    }

    private float GetSfxEntryVolume(SfxEntry entry, float volumeScale)
    {
        if (entry == null)
            return 0f;

        // For example, entry 1.5, caller scale 0.5 and SFX scale 0.85 * 0.85 = 0.7225 give
        // 0.541875.
        return Mathf.Max(0f, entry.volume * volumeScale * GetSfxSourceVolumeScale());
    }

    private float GetMusicSourceVolumeScale()
    {
        // The mixer parameters apply master and channel volume, so multiplying here as well would
        // apply them twice.
        if (useAudioMixerParameters && audioMixer != null)
            return 1f;

        return masterVolume * musicVolume;
    }

    private float GetSfxSourceVolumeScale()
    {
        if (useAudioMixerParameters && audioMixer != null)
            return 1f;

        return masterVolume * sfxVolume;
    }

    private AudioClip ChooseClip(AudioClip primaryClip, List<AudioClip> additionalClips, bool randomize)
    {
        // Counts the non-null candidates, primary clip first, then every non-null entry of the
        // list.
        int valid = 0;
        if (primaryClip != null)
            valid++;

        if (additionalClips != null)
        {
            for (int i = 0; i < additionalClips.Count; i++)
            {
                if (additionalClips[i] != null)
                    valid++;
            }
        }

        if (valid <= 0)
            return null;

        // Without randomizing, or with a single candidate, the primary clip wins, otherwise the
        // first non-null variant.
        if (!randomize || valid == 1)
        {
            if (primaryClip != null)
                return primaryClip;

            // The list is non-null here: with no primary clip, valid can only be positive if the
            // list supplied a clip.
            for (int i = 0; i < additionalClips.Count; i++)
            {
                if (additionalClips[i] != null)
                    return additionalClips[i];
            }
        }

        // Picks among non-null candidates only. With primary A and list [null, B, C], valid is 3
        // and pick 2 walks A at 0, B at 1, C at 2, returning C.
        int pick = Random.Range(0, valid);
        int index = 0;

        if (primaryClip != null)
        {
            if (pick == index)
                return primaryClip;

            index++;
        }

        for (int i = 0; i < additionalClips.Count; i++)
        {
            AudioClip clip = additionalClips[i];
            if (clip == null)
                continue;

            if (pick == index)
                return clip;

            index++;
        }

        return primaryClip;
    }

    private float GetPitch(SfxEntry entry)
    {
        if (entry == null)
            return 1f;

        // The offset is uniform within plus or minus randomPitch; pitch 1 and randomPitch 0.05
        // give 0.95 to 1.05. The result is floored at 0.1.
        float random = entry.randomPitch > 0f ? Random.Range(-entry.randomPitch, entry.randomPitch) : 0f;
        return Mathf.Max(0.1f, entry.pitch + random);
    }

    private void SetMixerVolume(string parameter, float normalizedVolume)
    {
        if (string.IsNullOrWhiteSpace(parameter) || audioMixer == null)
            return;

        // The mixer parameter receives decibels rather than the 0..1 slider value.
        audioMixer.SetFloat(parameter, NormalizedToDecibels(normalizedVolume));
    }

    private float NormalizedToDecibels(float value)
    {
        // Converts amplitude to decibels: 1 gives 0 dB, 0.5 about -6.02 dB, 0.1 gives -20 dB. At
        // or below 0.0001 it returns -80, which is also what the formula gives at 0.0001, so the
        // curve has no jump.
        value = Mathf.Clamp01(value);
        if (value <= 0.0001f)
            return -80f;

        return Mathf.Log10(value) * 20f;
    }

    private void LogMissingSfx(SfxId id)
    {
        // Warnings are only printed while logMissingClips is on.
        if (!logMissingClips)
            return;

        Debug.LogWarning($"GameAudioManager: не назначен SFX clip для {id}.", this);
    }

    private void LogMissingAmbience(AmbienceId id)
    {
        // Same switch as for SFX warnings.
        if (!logMissingClips)
            return;

        Debug.LogWarning($"GameAudioManager: не назначен ambience clip для {id}.", this);
    }

    // ==========================================================
    // ENTRIES
    // ==========================================================

    [System.Serializable]
    public class SfxEntry
    {
        /// <summary>
        /// The single clip and the variants list form one pool; with more than one candidate,
        /// playback picks randomly across all of them.
        /// </summary>
        public SfxId id;
        [Tooltip("Один основной клип. Старые назначения в инспекторе можно оставить здесь.")]
        public AudioClip clip;
        [Tooltip("Дополнительные варианты. Если здесь несколько клипов, при проигрывании будет выбран случайный.")]
        public List<AudioClip> clips = new List<AudioClip>();
        /// <summary>
        /// Multiplied into the source volume together with caller and channel scales.
        /// </summary>
        [Range(0f, 2f)] public float volume = 1f;
        [Range(0.1f, 3f)] public float pitch = 1f;
        /// <summary>
        /// Half-width of the random pitch range, added around pitch on each play.
        /// </summary>
        [Range(0f, 0.5f)] public float randomPitch = 0.05f;
    }

    [System.Serializable]
    public class MusicEntry
    {
        /// <summary>
        /// Music has a single clip with no variants; with loop off the track ends on its own and
        /// the source stops.
        /// </summary>
        public MusicId id;
        public AudioClip clip;
        [Range(0f, 2f)] public float volume = 1f;
        public bool loop = true;
    }

    [System.Serializable]
    public class AmbienceEntry
    {
        /// <summary>
        /// The clip and variants are pooled and picked from each time this ambience starts.
        /// </summary>
        public AmbienceId id;
        [Tooltip("Один основной фоновый клип.")]
        public AudioClip clip;
        [Tooltip("Дополнительные варианты. При запуске ambience будет выбран случайный клип.")]
        public List<AudioClip> clips = new List<AudioClip>();
        [Range(0f, 2f)] public float volume = 1f;
        public bool loop = true;
    }
}
