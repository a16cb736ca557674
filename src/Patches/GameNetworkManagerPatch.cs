using System.Linq;
using System.Text;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using Unity.Netcode;

namespace QuantumLocked.Patches;

[HarmonyPatch(typeof(GameNetworkManager))]
public class GameNetworkManagerPatch
{
    /// <summary>
    /// Joins this mod's GUID onto the connection data; the host splits the payload on the same
    /// character.
    /// </summary>
    private const char Separator = ',';

    /// Tags the lobby on the way out, so joiners can tell it runs the mod before they get in.
    [HarmonyPatch("SteamMatchmaking_OnLobbyCreated")]
    [HarmonyPostfix]
    private static void MarkLobbyAsQuantumLocked(Result result, ref Lobby lobby)
    {
        // Data is only set on a lobby that was actually created.
        if (result == Result.OK)
        {
            // The key is the GUID and the value the version; the join check only needs a non-empty
            // value.
            lobby.SetData(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_VERSION);
        }
    }

    /// Turns down a lobby whose host doesn't run the mod, before the player joins it.
    [HarmonyPatch("LobbyDataIsJoinable")]
    [HarmonyPostfix]
    private static void RefuseLobbiesWithoutQuantumLocked(ref Lobby lobby, ref bool __result)
    {
        // A lobby the game already refused is left alone. Any value under the GUID key lets it
        // through, whatever the version.
        if (!__result || !string.IsNullOrEmpty(lobby.GetData(MyPluginInfo.PLUGIN_GUID)))
        {
            return;
        }

        __result = false;
        // The join stops here, so the loading screen closes with the reason shown.
        UnityEngine.Object.FindObjectOfType<MenuManager>().SetLoadingScreen(
            false,
            RoomEnter.DoesntExist,
            "The server host isn't running the Quantum Locked mod.");
        QuantumLocked.Logger.LogInfo($"Refused lobby {lobby.Id}: its host isn't running {MyPluginInfo.PLUGIN_NAME}.");
    }

    [HarmonyPatch("SetConnectionDataBeforeConnecting")]
    [HarmonyPostfix]
    private static void AnnounceQuantumLocked()
    {
        var config = NetworkManager.Singleton.NetworkConfig;
        // Appends rather than replaces, keeping the game's own connection data in front.
        var data = Encoding.ASCII.GetString(config.ConnectionData);
        config.ConnectionData = Encoding.ASCII.GetBytes(data + Separator + MyPluginInfo.PLUGIN_GUID);
    }

    /// Runs on the host, which is the only one that decides who gets in.
    [HarmonyPatch("ConnectionApproval")]
    [HarmonyPostfix]
    private static void RejectClientsWithoutQuantumLocked(
        ref NetworkManager.ConnectionApprovalRequest request,
        NetworkManager.ConnectionApprovalResponse response)
    {
        // The host approves itself, and a client already refused needs no further check.
        if (request.ClientNetworkId == NetworkManager.Singleton.LocalClientId || !response.Approved)
        {
            return;
        }

        var payload = Encoding.ASCII.GetString(request.Payload);
        // Matches the GUID only as a whole comma-separated field.
        if (payload.Split(Separator).Contains(MyPluginInfo.PLUGIN_GUID))
        {
            return;
        }

        response.Approved = false;
        response.Reason = "This lobby requires the Quantum Locked mod.";
        QuantumLocked.Logger.LogInfo($"Turned away client {request.ClientNetworkId}: {MyPluginInfo.PLUGIN_NAME} isn't loaded.");
    }
}
