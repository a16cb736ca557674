namespace QuantumLocked.Enemies;

/// <summary>
/// One targetable player's view of a Coil Head: line of sight with the eyelids ignored, and whether
/// they're Blinking.
/// </summary>
internal readonly record struct PlayerSight(bool HasLineOfSight, bool IsBlinking);
