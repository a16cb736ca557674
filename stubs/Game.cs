// Stand-in for the game's own classes that the plug-in patches and reads. Each does the plain part
// of its job: sight is a distance check against the range, there are no walls, and a lobby, a
// connection and a disconnect change only the fields below.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using GameNetcodeStuff;
using Steamworks;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public RawImage playerScreenTexture;
    /// The status message on screen.
    public string statusEffectText;

    private void Awake() => Instance = this;

    private void Start() => statusEffectText = "";

    public void DisplayStatusEffect(string statusEffect) => statusEffectText = statusEffect;
}

public class QuickMenuManager : MonoBehaviour
{
    public GameObject menuContainer;
}

public class MenuManager : MonoBehaviour
{
    /// The message the loading screen closes with.
    public string loadingScreenText;

    public void SetLoadingScreen(bool isLoading, RoomEnter result, string overrideMessage) =>
        loadingScreenText = isLoading ? "" : overrideMessage;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    public int gameVersionNum = 1;
    public Lobby? currentLobby;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SteamMatchmaking_OnLobbyCreated(Result result, Lobby lobby) => currentLobby = lobby;

    /// <summary>
    /// Always true here; the game's own method reads the lobby's data and can refuse it, putting
    /// the reason on the loading screen.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool LobbyDataIsJoinable(Lobby lobby) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetConnectionDataBeforeConnecting() =>
        NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(gameVersionNum.ToString());

    /// <summary>
    /// Approves every request whatever its payload; the game's own method reads the payload and
    /// refuses, among other cases, a client whose version differs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConnectionApproval(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response) =>
        response.Approved = true;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts;
    public bool inShipPhase = true;
    public bool shipDoorsEnabled;
    public bool shipIsLeaving;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlayerDC(int playerObjectNumber) => allPlayerScripts[playerObjectNumber].isPlayerControlled = false;
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public List<EnemyAI> SpawnedEnemies = new();

    private void Awake() => Instance = this;
}

public class EnemyAI : NetworkBehaviour
{
    public bool isEnemyDead;
    public int currentBehaviourStateIndex;
    public Transform eye;

    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip, bool overrideInsideFactoryCheck, bool checkForEnemyInSight) =>
        playerScript.isPlayerControlled && !playerScript.isPlayerDead;

    public bool PlayerHasHorizontalLOS(PlayerControllerB playerScript) => true;
}

public class SpringManAI : EnemyAI
{
    private float currentChaseSpeed = 14.5f;
    public float onCooldownPhase;
    /// How fast it moved in its last Update.
    public float speed;

    /// Stops while a targetable player among the first four sees it; moves at its chase speed else.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        var stopped = false;
        for (var i = 0; i < 4; i++)
        {
            var player = StartOfRound.Instance.allPlayerScripts[i];
            if (PlayerIsTargetable(player, false, false, true)
                && player.HasLineOfSightToPosition(transform.position + Vector3.up * 1.6f, 68f, 60, -1f, -1))
            {
                stopped = true;
            }
        }
        speed = stopped ? 0f : currentChaseSpeed;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public bool isPlayerDead;
        public bool isPlayerControlled;
        public bool isInElevator;
        public bool inTerminalMenu;
        public bool isTypingChat;
        public float insanityLevel;
        public float maxInsanityLevel = 50f;
        public Camera gameplayCamera;

        private void Update() => SetPlayerSanityLevel();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPlayerSanityLevel() => insanityLevel = Math.Min(insanityLevel + 0.2f * Time.deltaTime, maxInsanityLevel);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasLineOfSightToPosition(Vector3 pos, float width, int range, float proximityAwareness, int layerMask) =>
            Vector3.Distance(gameplayCamera.transform.position, pos) < range;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float LineOfSightToPositionAngle(Vector3 position, int range, float proximityAwareness) =>
            Vector3.Distance(gameplayCamera.transform.position, position) < range ? 0f : -361f;
    }
}
