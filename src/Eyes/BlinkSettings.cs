namespace QuantumLocked.Eyes;

/// <summary>
/// The Blink timings, in seconds. The initializers are the config's defaults.
/// </summary>
internal sealed class BlinkSettings
{
    public float BlinkLength = 0.4f;
    public float CalmIntervalMin = 6f;
    public float CalmIntervalMax = 12f;
    public float MaxInsanityIntervalMin = 1.5f;
    public float MaxInsanityIntervalMax = 4f;
}
