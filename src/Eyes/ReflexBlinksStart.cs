namespace QuantumLocked.Eyes;

/// When Reflex Blinks start on each landing.
internal enum ReflexBlinksStart
{
    Always,
    AfterSeeingCoilHead
}
