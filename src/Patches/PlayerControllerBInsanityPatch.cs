using GameNetcodeStuff;
using HarmonyLib;
using QuantumLocked.Eyes;
using QuantumLocked.Network;

namespace QuantumLocked.Patches;

/// <summary>
/// Drains Insanity a little faster while a player's eyes are shut, on top of whatever the base
/// game did.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
public class PlayerControllerBInsanityPatch
{
    /// <summary>
    /// Runs after the game's own sanity update on every call, so the extra drain scales by that
    /// frame's deltaTime.
    /// </summary>
    [HarmonyPatch("SetPlayerSanityLevel")]
    [HarmonyPostfix]
    private static void DrainWhileEyesShut(PlayerControllerB __instance)
    {
        __instance.insanityLevel = InsanityDrain.Apply(
            BlinkStates.KindOf(__instance),
            __instance.insanityLevel,
            EffectiveSettings.Current.EyesShutInsanityDrain,
            UnityEngine.Time.deltaTime);
    }
}
