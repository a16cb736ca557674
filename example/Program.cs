// Plays the host's part and no more: loads the plug-in as the mod loader does, sets up a hosted
// session as the game does, then reads one command a line from standard input and prints what the
// player would see after each.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using GameNetcodeStuff;
using QuantumLocked;
using QuantumLocked.Network;
using Steamworks;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

// One Host serves the whole input, so whatever a command leaves behind (landed, key held,
// settings) carries over to the next line.
var host = new Host();
for (string line; (line = Console.ReadLine()) != null;)
{
    // Blank lines and lines whose very first character is # are skipped. An indented # still
    // reaches Run, where it is an unknown command.
    if (line.Trim().Length == 0 || line.StartsWith('#'))
    {
        continue;
    }
    // Echoes the command after a > sign, then prints Run's text: the command's own line, if any,
    // followed by the report.
    Console.WriteLine($"> {line}\n{host.Run(line)}");
}

/// <summary>
/// Builds one scene the way the game would and keeps handles on the parts the plug-in touches, so
/// commands can change them and Report can read them back.
/// </summary>
public sealed class Host
{
    /// Seconds in one frame.
    public const float FrameTime = 0.02f;

    public readonly NetworkManager Network;
    public readonly StartOfRound Round;
    /// The local player, in the fifth slot.
    public readonly PlayerControllerB Player;
    public readonly GameNetworkManager Game;
    public HUDManager Hud { get; private set; }
    /// <summary>
    /// Its children, in order, are the player screen, then whatever the plug-in puts before the
    /// pause menu, then the pause menu. Cover reads the eyelids from the child just before the
    /// pause menu.
    /// </summary>
    public readonly RectTransform Canvas;
    public readonly RawImage Screen;
    public readonly RectTransform PauseMenu;
    public readonly MenuManager Menu;
    public readonly RoundManager Moon;
    /// <summary>
    /// Null while no coil head is placed; only PlaceCoilHead sets or clears it.
    /// </summary>
    public SpringManAI CoilHead;
    /// How often the eyelids have started to close.
    public int Blinks;

    public Host()
    {
        // Added before anything else, so the plug-in's Awake, which AddComponent sends, runs while
        // none of the game's objects below exist yet.
        new GameObject("BepInEx").AddComponent<QuantumLocked.QuantumLocked>();

        Network = Add<NetworkManager>("NetworkManager");
        // The tests set IsHost to false for a moment to act as a client.
        Network.IsHost = true;
        Round = Add<StartOfRound>("StartOfRound");
        Round.allPlayerScripts = Enumerable.Range(0, 5).Select(slot =>
        {
            var player = Add<PlayerControllerB>($"Player {slot}");
            player.playerClientId = (ulong)slot;
            // Each camera sits on its own object at the origin, so a coil head placed d metres
            // along z is sqrt(d² + 1.6²) from the point SpringManAI checks.
            player.gameplayCamera = Add<Camera>("Camera");
            return player;
        }).ToArray();
        Player = Round.allPlayerScripts[4];
        // Slots 0 to 3 are never marked controlled, so they are never targetable.
        // SpringManAI.Update looks only at those four, so a coil head freezing for this fifth slot
        // comes from the plug-in's check.
        Player.isPlayerControlled = true;
        Game = Add<GameNetworkManager>("GameNetworkManager");
        Game.localPlayerController = Player;

        Canvas = Add<RectTransform>("Canvas");
        Canvas.gameObject.AddComponent<Canvas>();
        Screen = Ui("PlayerScreen").gameObject.AddComponent<RawImage>();
        Screen.texture = new Texture();
        PauseMenu = Ui("QuickMenu");
        Add<QuickMenuManager>("QuickMenuManager").menuContainer = PauseMenu.gameObject;
        Menu = Add<MenuManager>("MenuManager");
        Moon = Add<RoundManager>("RoundManager");
        StartHud();
    }

    public void StartHud()
    {
        // Add sends Awake, so HUDManager.Instance points here before the screen is assigned. Start
        // comes only with the first Step below.
        Hud = Add<HUDManager>("HUD");
        Hud.playerScreenTexture = Screen;
        // The HUD starts, then the eyes it was given.
        Time.Step(FrameTime);
        Time.Step(FrameTime);
    }

    /// Does one command, then lets one frame pass (wait: as many as the seconds take).
    public string Run(string line)
    {
        // An empty line has no words[0], and a command missing its argument fails on words[1]. The
        // loop above filters only blank lines.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var said = "";
        switch (words[0])
        {
            case "land":
                Round.inShipPhase = false;
                Round.shipDoorsEnabled = true;
                break;
            case "orbit":
                Round.inShipPhase = true;
                Round.shipDoorsEnabled = false;
                Player.isPlayerDead = false;
                break;
            case "wait":
                var blinks = Blinks;
                // The last frame is the Step(1) after the switch. For example, wait 1 is 50 frames
                // at 0.02 s: 49 here and one below, and only these 49 are counted in the blinks
                // line. wait 0 asks for Step(-1), which runs nothing.
                Step((int)Math.Round(Number(words[1]) / FrameTime) - 1);
                said = $"the eyelids closed {Blinks - blinks} times\n";
                break;
            case "press":
                // Press marks the current frame, and the Step(1) below is the frame that sees it.
                // Press and release on separate lines are therefore at least one frame apart.
                QuantumLocked.QuantumLocked.Inputs.BlinkKey.Press();
                break;
            case "release":
                QuantumLocked.QuantumLocked.Inputs.BlinkKey.Release();
                break;
            case "insanity":
                Player.insanityLevel = Number(words[1]);
                break;
            case "terminal":
                // Any word other than on turns the terminal off.
                Player.inTerminalMenu = words[1] == "on";
                break;
            case "coilhead":
                PlaceCoilHead(words[1]);
                break;
            case "die":
                Player.isPlayerDead = true;
                break;
            case "lobby":
                said = TryLobbies();
                break;
            case "connect":
                said = Connect(words[1] == "with");
                break;
            case "disconnect":
                var slot = int.Parse(words[1]);
                Round.OnPlayerDC(slot);
                said = $"slot {slot} left; its Blink: {BlinkStates.KindOf(Round.allPlayerScripts[slot])}\n";
                break;
            case "set":
                // Takes the raw text after set, not the split words, because keys such as Eyelid
                // fade proportion contain spaces.
                said = Set(line[(line.IndexOf("set") + 3)..]);
                break;
            default:
                // An unknown command lets no frame pass and gives no report.
                return $"unknown command: {words[0]}";
        }
        Step(1);
        return said + Report();
    }

    public void Step(int frames)
    {
        for (var i = 0; i < frames; i++)
        {
            // A blink counts when a frame starts with the eyelids fully open and ends with them
            // partly closed. A frame that starts already closing adds nothing, so one long closing
            // is one blink.
            var open = Cover() == 0f;
            Time.Step(FrameTime);
            Blinks += open && Cover() > 0f ? 1 : 0;
        }
    }

    /// How much of the screen's height the eyelids cover.
    public float Cover()
    {
        // Top lid anchorMin.y 0.5 and bottom lid anchorMax.y 0.5 give 1 − 0.5 + 0.5 = 1, the whole
        // height, as the tests see with the eyes shut. Values of 1 and 0 give 0.
        var eyelids = Canvas.GetChild(PauseMenu.GetSiblingIndex() - 1);
        return 1f - ((RectTransform)eyelids.GetChild(0)).anchorMin.y + ((RectTransform)eyelids.GetChild(1)).anchorMax.y;
    }

    /// What the player sees now, and what the others are told.
    public string Report()
    {
        // The sideways offset of the first child under the player screen.
        var blur = ((RectTransform)Screen.transform.GetChild(0)).anchoredPosition.x;
        var coilHead = CoilHead == null ? "none" : $"{CoilHead.speed:0.0} m/s";
        var report = $"eyelids {Cover():P0} | blur {blur:0.0} px | world {Screen.color.r:P0} | insanity {Player.insanityLevel:0.00}"
            + $" | shared {BlinkStates.KindOf(Player)} | coil head {coilHead}";
        if (Hud.statusEffectText.Length > 0)
        {
            report += $"\nHUD: {Hud.statusEffectText}";
            // Cleared once reported, so each status message appears in one report only.
            Hud.statusEffectText = "";
        }
        return report;
    }

    private void PlaceCoilHead(string distance)
    {
        if (CoilHead != null)
        {
            // Taken out of SpawnedEnemies before it is destroyed, so the list never holds a
            // destroyed enemy.
            Moon.SpawnedEnemies.Remove(CoilHead);
            UnityEngine.Object.Destroy(CoilHead.gameObject);
        }
        CoilHead = null;
        if (distance == "off")
        {
            return;
        }
        CoilHead = Add<SpringManAI>("Coil Head");
        CoilHead.IsOwner = true;
        // Chasing, in the game's numbering.
        CoilHead.currentBehaviourStateIndex = 1;
        // Its eye is its own transform, while SpringManAI.Update checks sight to a point 1.6 m
        // above the position.
        CoilHead.eye = CoilHead.transform;
        // With the camera at the origin, coilhead 10 puts the checked point about 10.13 m away,
        // inside the 60 m range. coilhead 100 puts it about 100.01 m away, outside.
        CoilHead.transform.position = new Vector3(0f, 0f, Number(distance));
        Moon.SpawnedEnemies.Add(CoilHead);
    }

    private string TryLobbies()
    {
        var hosted = new Lobby(1);
        // The hosted lobby goes through the created callback, so the plug-in can tag it. Lobby(2)
        // never does, so it stands for an untagged lobby.
        Game.SteamMatchmaking_OnLobbyCreated(Result.OK, hosted);
        return $"hosted lobby tagged \"{hosted.GetData(MyPluginInfo.PLUGIN_GUID)}\": joinable {Game.LobbyDataIsJoinable(hosted)}\n"
            + $"lobby without the tag: joinable {Game.LobbyDataIsJoinable(new Lobby(2))}; loading screen: \"{Menu.loadingScreenText}\"\n";
    }

    private string Connect(bool withMod)
    {
        // A client with the mod runs the patched method; one without sends the game's own text.
        Game.SetConnectionDataBeforeConnecting();
        var payload = withMod ? Network.NetworkConfig.ConnectionData : Encoding.ASCII.GetBytes(Game.gameVersionNum.ToString());
        var request = new NetworkManager.ConnectionApprovalRequest { ClientNetworkId = 7, Payload = payload };
        var response = new NetworkManager.ConnectionApprovalResponse();
        Game.ConnectionApproval(request, response);
        // Reason stays null on approval, so the line then ends right after True.
        return $"client sends \"{Encoding.ASCII.GetString(payload)}\": approved {response.Approved} {response.Reason}\n";
    }

    /// An in-game change, as a config editor makes it: SECTION/KEY = VALUE.
    private static string Set(string setting)
    {
        // The value is everything after the first =, and the key everything after the first /, so
        // either may contain more such signs.
        var parts = setting.Split('=', 2);
        var names = parts[0].Trim().Split('/', 2);
        // Single throws for an unknown or misspelled SECTION/KEY.
        var entry = QuantumLocked.QuantumLocked.Instance.Config[names[0], names[1]];
        // Setting BoxedValue clamps the value, saves, and raises SettingChanged only if the
        // clamped value differs. The returned line shows the value kept.
        entry.BoxedValue = TomlTypeConverter.ConvertToValue(parts[1].Trim(), entry.SettingType);
        return $"{names[0]}/{names[1]} = {entry.BoxedValue}\n";
    }

    /// <summary>
    /// Uses the invariant culture, so 12.1 reads the same on any machine locale.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// AddComponent sends Awake at once; Start and Update wait for the next Time.Step.
    /// </summary>
    private static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    private RectTransform Ui(string name)
    {
        // Each call appends to the canvas, so call order fixes sibling order: the player screen
        // comes before the pause menu.
        var rect = Add<RectTransform>(name);
        rect.SetParent(Canvas);
        return rect;
    }
}
