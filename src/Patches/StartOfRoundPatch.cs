using HarmonyLib;
using QuantumLocked.Network;

namespace QuantumLocked.Patches;

[HarmonyPatch(typeof(StartOfRound))]
public class StartOfRoundPatch
{
    /// Without this a player that leaves would keep their last kind.
    [HarmonyPatch(nameof(StartOfRound.OnPlayerDC))]
    [HarmonyPostfix]
    private static void ForgetDisconnectedPlayersBlink(int playerObjectNumber)
    {
        // Slot numbers are taken again by later joiners, so the slot's Blink state is cleared when
        // its player leaves.
        BlinkStates.Clear(playerObjectNumber);
    }
}
