using System;

namespace QuantumLocked.Eyes;

internal static class InsanityDrain
{
    /// Eyes Shut lowers Insanity by drainPerSecond over deltaTime, not below 0; other kinds leave it.
    public static float Apply(BlinkKind kind, float insanity, float drainPerSecond, float deltaTime) =>
        kind == BlinkKind.EyesShut ? Math.Max(0f, insanity - drainPerSecond * deltaTime) : insanity;
}
