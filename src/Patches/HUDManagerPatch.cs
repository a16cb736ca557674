using HarmonyLib;

namespace QuantumLocked.Patches;

[HarmonyPatch(typeof(HUDManager))]
public class HUDManagerPatch
{
    /// Adds the eyelids and the world blur once the HUD exists.
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    private static void AddLocalEyes(HUDManager __instance)
    {
        // One LocalEyes per HUD, destroyed along with the HUD's object.
        __instance.gameObject.AddComponent<LocalEyes>();
    }
}
