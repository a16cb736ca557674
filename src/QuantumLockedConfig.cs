/*
 * Binds the mod's BepInEx config entries in two sections. The Gameplay entries are copied into a
 * GameplaySettings snapshot, LocalGameplay, which is rebuilt whenever any Gameplay entry changes,
 * and LocalGameplayChanged is raised after each rebuild. The Visuals entries stay as live
 * ConfigEntry objects that LocalEyes reads every frame. The Blink timing defaults come from a new
 * BlinkSettings, so the file's defaults match the model's own.
 */
using BepInEx.Configuration;
using QuantumLocked.Eyes;

namespace QuantumLocked;

internal sealed class QuantumLockedConfig
{
    private const string Gameplay = "Gameplay";
    private const string Visuals = "Visuals";

    private readonly ConfigEntry<float> _blinkLength;
    private readonly ConfigEntry<float> _calmIntervalMin;
    private readonly ConfigEntry<float> _calmIntervalMax;
    private readonly ConfigEntry<float> _maxInsanityIntervalMin;
    private readonly ConfigEntry<float> _maxInsanityIntervalMax;
    private readonly ConfigEntry<float> _eyesShutInsanityDrain;
    private readonly ConfigEntry<float> _coilHeadBlinkSpeedMultiplier;
    private readonly ConfigEntry<bool> _reflexBlinksAtTerminal;
    private readonly ConfigEntry<ReflexBlinksStart> _reflexBlinksStart;

    public QuantumLockedConfig(ConfigFile file)
    {
        // Only the five Blink timing entries take their default from here. The Insanity drain and
        // speed multiplier have their defaults written inline.
        var defaults = new BlinkSettings();

        _blinkLength = file.Bind(Gameplay, "Blink length", defaults.BlinkLength,
            new ConfigDescription(
                "How long a Reflex Blink or a Manual Blink keeps the eyes closed, in seconds.",
                new AcceptableValueRange<float>(0.05f, 5f)));
        _calmIntervalMin = file.Bind(Gameplay, "Calm Blink Interval min", defaults.CalmIntervalMin,
            new ConfigDescription(
                "The shortest time between Reflex Blinks at zero Insanity, in seconds.",
                new AcceptableValueRange<float>(0.5f, 120f)));
        _calmIntervalMax = file.Bind(Gameplay, "Calm Blink Interval max", defaults.CalmIntervalMax,
            new ConfigDescription(
                "The longest time between Reflex Blinks at zero Insanity, in seconds.",
                new AcceptableValueRange<float>(0.5f, 120f)));
        _maxInsanityIntervalMin = file.Bind(Gameplay, "Maximum Insanity Blink Interval min", defaults.MaxInsanityIntervalMin,
            new ConfigDescription(
                "The shortest time between Reflex Blinks at maximum Insanity, in seconds.",
                new AcceptableValueRange<float>(0.5f, 120f)));
        _maxInsanityIntervalMax = file.Bind(Gameplay, "Maximum Insanity Blink Interval max", defaults.MaxInsanityIntervalMax,
            new ConfigDescription(
                "The longest time between Reflex Blinks at maximum Insanity, in seconds.",
                new AcceptableValueRange<float>(0.5f, 120f)));
        _eyesShutInsanityDrain = file.Bind(Gameplay, "Eyes Shut Insanity drain", 1.0f,
            new ConfigDescription(
                "How much Insanity per second Eyes Shut removes, on top of the game's own change.",
                new AcceptableValueRange<float>(0f, 50f)));
        // SpringManAIPatch multiplies the game's chase speed by this only in the BlinkMoving case.
        // For example, 2 doubles that speed and 0 stops the Coil Head. At exactly 1 the game's own
        // speed is always restored.
        _coilHeadBlinkSpeedMultiplier = file.Bind(Gameplay, "Coil Head Blink speed multiplier", 1.0f,
            new ConfigDescription(
                "Scales a Coil Head's speed while it moves only because everyone who could see it is Blinking.",
                new AcceptableValueRange<float>(0f, 10f)));
        _reflexBlinksAtTerminal = file.Bind(Gameplay, "Reflex Blinks at the terminal", true,
            "Whether Reflex Blinks happen while using the terminal.");
        _reflexBlinksStart = file.Bind(Gameplay, "Reflex Blinks start", ReflexBlinksStart.Always,
            "When Reflex Blinks start on each landing: Always, from the moment you land, or AfterSeeingCoilHead, "
            + "from the first time on that landing you are Watching a Coil Head.");

        // With the 0.5 cap, the closing and opening shares together never exceed the Blink length.
        // For example, a 1-second Blink at 0.2 spends 0.2 s closing and 0.2 s opening.
        FadeProportion = file.Bind(Visuals, "Eyelid fade proportion", 0.2f,
            new ConfigDescription(
                "The share of the Blink length that closing, and separately opening, the eyelids takes.",
                new AcceptableValueRange<float>(0f, 0.5f)));
        BlurStrength = file.Bind(Visuals, "Blink blur strength", 0.7f,
            new ConfigDescription(
                "How out of focus the world gets while the eyelids close and open, and as the eyes refocus. 0 turns the blur off.",
                new AcceptableValueRange<float>(0f, 1f)));

        // SettingChanged fires for an entry in any section. Visuals changes are ignored because
        // they are read live. A Gameplay change rebuilds the whole snapshot, since
        // GameplaySettings caches its BlinkSettings the first time it is read, and mutating the
        // old object would leave that cache stale.
        file.SettingChanged += (_, args) =>
        {
            if (args.ChangedSetting.Definition.Section != Gameplay)
            {
                return;
            }
            LocalGameplay = ReadGameplaySettings();
            LocalGameplayChanged?.Invoke();
        };

        // Taken once at construction so LocalGameplay is never null before the first in-game
        // change.
        LocalGameplay = ReadGameplaySettings();
    }

    /// <summary>
    /// Each change swaps in a new object, so holders of an old reference keep the values they had.
    /// </summary>
    public GameplaySettings LocalGameplay { get; private set; }

    /// Raised after a Gameplay setting changes in-game, so the sync can push it to the host.
    public event System.Action LocalGameplayChanged;

    /// <summary>
    /// These Visuals entries are not part of GameplaySettings. Each player keeps their own values
    /// for them, whatever the host uses.
    /// </summary>
    public ConfigEntry<float> FadeProportion { get; }
    public ConfigEntry<float> BlurStrength { get; }

    /// <summary>
    /// Builds a new object on every call, so its BlinkSettings cache starts empty.
    /// </summary>
    private GameplaySettings ReadGameplaySettings() => new GameplaySettings
    {
        BlinkLength = _blinkLength.Value,
        CalmIntervalMin = _calmIntervalMin.Value,
        CalmIntervalMax = _calmIntervalMax.Value,
        MaxInsanityIntervalMin = _maxInsanityIntervalMin.Value,
        MaxInsanityIntervalMax = _maxInsanityIntervalMax.Value,
        EyesShutInsanityDrain = _eyesShutInsanityDrain.Value,
        CoilHeadBlinkSpeedMultiplier = _coilHeadBlinkSpeedMultiplier.Value,
        ReflexBlinksAtTerminal = _reflexBlinksAtTerminal.Value,
        ReflexBlinksStart = _reflexBlinksStart.Value
    };
}
