using GameNetcodeStuff;
using HarmonyLib;
using QuantumLocked.Network;
using UnityEngine;

namespace QuantumLocked.Patches;

/// <summary>
/// Makes a player whose eyes are shut blind to the game's own sight checks.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
public class PlayerControllerBPatch
{
    /// The game's own "no line of sight" answer.
    private const float NoLineOfSightAngle = -361f;

    /// <summary>
    /// True only inside HasLineOfSightThroughBlinks. The finally resets it even if the check
    /// throws, so later checks are blinded again.
    /// </summary>
    private static bool _seeingThroughBlinks;

    /// Sight through the Blinking, for the Coil Head's own line of sight to a frozen Blinking player.
    internal static bool HasLineOfSightThroughBlinks(PlayerControllerB player, Vector3 position, float width)
    {
        _seeingThroughBlinks = true;
        try
        {
            return player.HasLineOfSightToPosition(position, width, 60, -1f, -1);
        }
        finally
        {
            _seeingThroughBlinks = false;
        }
    }

    /// <summary>
    /// The real check keeps deciding distance and walls; a Blinking player just sees nothing.
    /// </summary>
    [HarmonyPatch(nameof(PlayerControllerB.HasLineOfSightToPosition))]
    [HarmonyPostfix]
    private static void BlindWhileBlinking(PlayerControllerB __instance, ref bool __result)
    {
        // HasLineOfSightThroughBlinks asks for sight through the eyelids.
        if (__result && !_seeingThroughBlinks && BlinkStates.IsBlinking(__instance))
        {
            __result = false;
        }
    }

    /// <summary>
    /// The same for the angle check, which answers <see cref="NoLineOfSightAngle"/> when nothing's seen.
    /// </summary>
    [HarmonyPatch(nameof(PlayerControllerB.LineOfSightToPositionAngle))]
    [HarmonyPostfix]
    private static void BlindWhileBlinking(PlayerControllerB __instance, ref float __result)
    {
        // This check doesn't honour _seeingThroughBlinks, so sight through the eyelids must go
        // through HasLineOfSightToPosition.
        if (__result != NoLineOfSightAngle && BlinkStates.IsBlinking(__instance))
        {
            __result = NoLineOfSightAngle;
        }
    }
}
