namespace QuantumLocked.Enemies;

internal enum CoilHeadMovement
{
    /// Someone sees it with open eyes.
    Frozen,
    /// Nobody could see it.
    VanillaMoving,
    /// Everyone who could see it is Blinking.
    BlinkMoving
}
