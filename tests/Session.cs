using System;
using System.IO;
using BepInEx;
using Xunit;

// The game's state and Harmony's patches are process-wide: one plug-in, one session, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuantumLocked.Tests;

internal static class Session
{
    public static readonly StringWriter Log = new StringWriter();
    private static readonly Host Host = Start();

    private static Host Start()
    {
        Console.SetOut(Log);
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, MyPluginInfo.PLUGIN_GUID + ".cfg"), """
            [Gameplay]
            Blink length = 0.5
            Coil Head Blink speed multiplier = 0.5
            Reflex Blinks start = AfterSeeingCoilHead
            [Visuals]
            Blink blur strength = 3
            """);
        return new Host();
    }

    /// The session in orbit with open eyes, the key up and no Coil Head.
    public static Host Fresh()
    {
        foreach (var command in new[] { "release", "orbit", "coilhead off", "terminal off", "insanity 0", "wait 1" })
        {
            Host.Run(command);
        }
        return Host;
    }
}
