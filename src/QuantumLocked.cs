/*
 * BepInEx entry point for the mod. Awake wires up the shared statics in a fixed order: the logger
 * first, then the config and the Blink key input, then the settings and Blink state stores, and
 * only then the Harmony patches. Patch and Unpatch apply or remove every Harmony patch in this
 * assembly through a single Harmony instance.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using LethalCompanyInputUtils.Api;
using LethalCompanyInputUtils.BindingPathEnums;
using QuantumLocked.Network;
using UnityEngine.InputSystem;

namespace QuantumLocked
{
    /// <summary>
    /// LethalCompanyInputUtils builds the action from the InputAction attribute. LocalEyes polls
    /// BlinkKey each frame for presses and releases.
    /// </summary>
    public class QuantumLockedInputs : LcInputActions
    {
        /// The default binding; players can rebind it.
        [InputAction(KeyboardControl.L, Name = "Blink")]
        public InputAction BlinkKey { get; set; }
    }

    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency("com.rune580.LethalCompanyInputUtils", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("LethalNetworkAPI", "3.4.0")]
    public class QuantumLocked : BaseUnityPlugin
    {
        public static QuantumLocked Instance { get; private set; }
        /// <summary>
        /// Declared with new so it hides BaseUnityPlugin's instance Logger behind a static that
        /// patches and other static code can reach.
        /// </summary>
        internal static new ManualLogSource Logger { get; private set; }
        internal static Harmony Harmony { get; set; }
        internal static QuantumLockedConfig Configuration { get; private set; }
        internal static QuantumLockedInputs Inputs { get; private set; }

        private void Awake()
        {
            // Set first because Patch and the other statics log through it.
            Logger = base.Logger;
            Instance = this;

            Configuration = new QuantumLockedConfig(Config);
            Inputs = new QuantumLockedInputs();

            // Needs Configuration to exist already, and runs before Patch because the patched
            // methods read EffectiveSettings.Current.
            EffectiveSettings.Init(Configuration);
            BlinkStates.Init();
            Patch();

            Logger.LogInfo($"{MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!");
        }

        internal static void Patch()
        {
            // The ??= lets a Patch after Unpatch reuse the same Harmony instance and its id.
            Harmony ??= new Harmony(MyPluginInfo.PLUGIN_GUID);

            Logger.LogDebug("Patching...");

            Harmony.PatchAll();

            Logger.LogDebug("Finished patching!");
        }

        internal static void Unpatch()
        {
            Logger.LogDebug("Unpatching...");

            // The null check means an Unpatch that runs before any Patch does nothing.
            Harmony?.UnpatchSelf();

            Logger.LogDebug("Finished unpatching!");
        }
    }
}
