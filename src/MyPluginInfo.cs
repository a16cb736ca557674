namespace QuantumLocked;

/// The plug-in's identity, as BepInEx.PluginInfoProps would generate it from the project.
public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "QuantumLocked";
    public const string PLUGIN_NAME = "QuantumLocked";
    public const string PLUGIN_VERSION = "1.0.0";
}
