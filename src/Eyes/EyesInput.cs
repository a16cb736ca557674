namespace QuantumLocked.Eyes;

/// What the eyes are told of one frame.
internal struct EyesInput
{
    public float DeltaTime;
    public float Insanity;
    public float MaxInsanity;
    public bool ReflexBlinksAllowed;
    public ReflexBlinksStart ReflexBlinksStart;
    public bool OnMoon;
    public bool WatchingCoilHead;
    /// The Blink shows, but isn't shared.
    public bool Cosmetic;
    public BlinkSettings Settings;
    public float FadeProportion;
}
