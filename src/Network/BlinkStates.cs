using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using LethalNetworkAPI;
using QuantumLocked.Eyes;

namespace QuantumLocked.Network;

/// <summary>
/// Every player's last Blink kind, by player slot. The local player's kind is recorded at once and
/// sent only when it changes; the server relays it to every client.
/// </summary>
internal static class BlinkStates
{
    [Serializable]
    private struct BlinkUpdate
    {
        public ulong Slot;
        public BlinkKind Kind;
    }

    private static readonly Dictionary<ulong, BlinkKind> Kinds = new Dictionary<ulong, BlinkKind>();
    private static LNetworkMessage<BlinkUpdate> _message;

    public static void Init()
    {
        _message = LNetworkMessage<BlinkUpdate>.Connect(
            MyPluginInfo.PLUGIN_GUID + ".BlinkStates",
            onServerReceived: (update, _) => _message.SendClients(update),
            onClientReceived: update => Kinds[update.Slot] = update.Kind);
    }

    public static void SetLocal(PlayerControllerB player, BlinkKind kind)
    {
        if (KindOf(player) == kind)
        {
            return;
        }
        Kinds[player.playerClientId] = kind;
        _message.SendServer(new BlinkUpdate { Slot = player.playerClientId, Kind = kind });
    }

    public static BlinkKind KindOf(PlayerControllerB player) =>
        Kinds.TryGetValue(player.playerClientId, out var kind) ? kind : BlinkKind.None;

    public static bool IsBlinking(PlayerControllerB player) => KindOf(player) != BlinkKind.None;

    public static void Clear(int slot) => Kinds.Remove((ulong)slot);
}
