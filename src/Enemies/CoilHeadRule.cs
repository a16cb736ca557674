/*
 * Decides a coil head's movement from the players' sights: any open-eyed watcher freezes it,
 * watchers who are all blinking give BlinkMoving, and no watcher (or no sights) gives
 * VanillaMoving.
 */
using System.Collections.Generic;

namespace QuantumLocked.Enemies;

internal static class CoilHeadRule
{
    public static CoilHeadMovement Decide(IEnumerable<PlayerSight> sights)
    {
        var seen = false;
        foreach (var sight in sights)
        {
            if (sight.HasLineOfSight && !sight.IsBlinking)
            {
                return CoilHeadMovement.Frozen;
            }
            seen |= sight.HasLineOfSight;
        }
        return seen ? CoilHeadMovement.BlinkMoving : CoilHeadMovement.VanillaMoving;
    }
}
