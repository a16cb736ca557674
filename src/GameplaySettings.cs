using System;
using QuantumLocked.Eyes;

namespace QuantumLocked;

/// <summary>
/// Everything that changes the game's play, host to client. The host's values win, in multiplayer,
/// so two players seeing different Coil Heads would each be doing their own thing.
/// </summary>
[Serializable]
internal sealed class GameplaySettings
{
    /// Seconds a Reflex Blink or a Manual Blink keeps the eyes closed.
    public float BlinkLength;

    /// Seconds between Reflex Blinks at zero Insanity.
    public float CalmIntervalMin;
    public float CalmIntervalMax;

    /// Seconds between Reflex Blinks at maximum Insanity.
    public float MaxInsanityIntervalMin;
    public float MaxInsanityIntervalMax;

    /// Insanity per second Eyes Shut removes, on top of the game's own change.
    public float EyesShutInsanityDrain;

    /// Scales a Coil Head's speed while it's moving only because everyone who could see it is Blinking.
    public float CoilHeadBlinkSpeedMultiplier;

    /// Whether Reflex Blinks happen while using the terminal.
    public bool ReflexBlinksAtTerminal;

    /// When Reflex Blinks start on each landing, Always or AfterSeeingCoilHead.
    public ReflexBlinksStart ReflexBlinksStart;

    /// <summary>
    /// Kept out of serialization, so a received copy builds its own BlinkSettings from its own
    /// fields.
    /// </summary>
    [NonSerialized]
    private BlinkSettings _blinkSettings;

    /// <summary>
    /// Built once on first read and cached. Fields changed afterwards aren't reflected, so a
    /// changed setting needs a new GameplaySettings, as ReadGameplaySettings makes.
    /// </summary>
    public BlinkSettings BlinkSettings => _blinkSettings ??= new BlinkSettings
    {
        BlinkLength = BlinkLength,
        CalmIntervalMin = CalmIntervalMin,
        CalmIntervalMax = CalmIntervalMax,
        MaxInsanityIntervalMin = MaxInsanityIntervalMin,
        MaxInsanityIntervalMax = MaxInsanityIntervalMax
    };
}
