using System.Diagnostics;

namespace QuantumLocked;

/// Logs while the mod's built with its DEBUG define, and the compiler drops every call from Release.
internal static class DebugLog
{
    /// <summary>
    /// Callers' argument expressions are dropped too, so interpolated messages cost nothing in
    /// Release.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Info(string message) => QuantumLocked.Logger.LogInfo($"[debug] {message}");
}
