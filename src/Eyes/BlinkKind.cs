namespace QuantumLocked.Eyes;

/// What a player shares of their eyes.
internal enum BlinkKind
{
    None,
    /// During a Reflex or a Manual Blink.
    Blink,
    /// While the Blink key holds the eyes shut.
    EyesShut
}
