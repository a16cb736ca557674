using LethalNetworkAPI;
using LethalNetworkAPI.Utils;

namespace QuantumLocked.Network;

/// <summary>
/// The Gameplay settings in force: the host's, for the host and its clients alike; offline, the
/// player's own.
/// </summary>
internal static class EffectiveSettings
{
    private static LNetworkVariable<GameplaySettings> _settings;

    public static GameplaySettings Current => _settings.Value;

    public static void Init(QuantumLockedConfig config)
    {
        _settings = LNetworkVariable<GameplaySettings>.Connect(MyPluginInfo.PLUGIN_GUID + ".Gameplay", config.LocalGameplay);
        config.LocalGameplayChanged += () =>
        {
            _settings.OfflineValue = config.LocalGameplay;
            if (LNetworkUtils.IsHostOrServer)
            {
                _settings.Value = config.LocalGameplay;
            }
        };
    }
}
