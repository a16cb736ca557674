using GameNetcodeStuff;
using QuantumLocked.Eyes;
using QuantumLocked.Network;
using QuantumLocked.Overlay;
using QuantumLocked.Patches;
using UnityEngine;

namespace QuantumLocked;

/// <summary>
/// Everything the player sees of their own blinks: the eyelids, and the world behind them. The
/// Blinking itself is invisible to everyone else in multiplayer, it just changes what the Coil Head
/// can see.
/// </summary>
internal sealed class LocalEyes : MonoBehaviour
{
    private const string FirstSightMessage = "Your eyelids feel heavy...";

    private readonly EyesModel _eyes = new EyesModel(new System.Random().NextDouble);
    private EyelidOverlay _overlay;
    private WorldBlur _worldBlur;

    private void Start()
    {
        var rawImage = HUDManager.Instance.playerScreenTexture;
        var hudCanvas = (RectTransform)rawImage.canvas.rootCanvas.transform;
        // The true argument includes inactive objects, so the quick menu is found even while it's
        // hidden.
        var menu = FindObjectOfType<QuickMenuManager>(true);
        var pauseMenu = menu != null && menu.menuContainer != null ? menu.menuContainer.transform : null;

        _worldBlur = new WorldBlur(rawImage);
        _overlay = new EyelidOverlay(hudCanvas, pauseMenu);
    }

    private void OnDestroy()
    {
        _worldBlur?.Destroy();
        _overlay?.Destroy();
    }

    private void Update()
    {
        var networkManager = GameNetworkManager.Instance;
        var round = StartOfRound.Instance;
        // Update can run before Start has built the overlay and blur, or while the game's
        // singletons are gone; nothing happens until all four exist.
        if (networkManager == null || round == null || _overlay == null || _worldBlur == null)
        {
            return;
        }

        var player = networkManager.localPlayerController;
        if (player == null)
        {
            return;
        }

        // A dead player's eyes open at once and share no Blink, so the next life starts with open
        // eyes.
        if (player.isPlayerDead)
        {
            _eyes.Reset();
            BlinkStates.SetLocal(player, BlinkKind.None);
            _overlay.SetClosure(0f);
            _worldBlur.Set(0f, 0f, 0f);
            return;
        }

        var mod = QuantumLocked.Configuration;
        var gameplay = EffectiveSettings.Current;

        var isSpectating = !player.isPlayerControlled;
        // Landed with the ship doors in use; once the ship is leaving, a player inside it no
        // longer counts as on the moon.
        var onMoon = !round.inShipPhase && round.shipDoorsEnabled && (!round.shipIsLeaving || !player.isInElevator);
        // True off the terminal, and at the terminal only while ReflexBlinksAtTerminal is set.
        var terminalAllowsReflexBlinks = !player.inTerminalMenu || gameplay.ReflexBlinksAtTerminal;
        var reflexBlinksAllowed = !isSpectating && onMoon && terminalAllowsReflexBlinks;

        // The Coil Head sight scan runs only until first sight, and only with open eyes, so it
        // costs nothing for the rest of the landing.
        _eyes.Update(new EyesInput
        {
            DeltaTime = Time.deltaTime,
            Insanity = player.insanityLevel,
            MaxInsanity = player.maxInsanityLevel,
            ReflexBlinksAllowed = reflexBlinksAllowed,
            ReflexBlinksStart = gameplay.ReflexBlinksStart,
            OnMoon = onMoon,
            WatchingCoilHead = onMoon && !_eyes.HadFirstSight && !_eyes.IsClosed && HasCoilHeadInLineOfSight(player),
            Cosmetic = isSpectating || !onMoon,
            Settings = gameplay.BlinkSettings,
            FadeProportion = mod.FadeProportion.Value
        });

        if (_eyes.JustHadFirstSight)
        {
            HUDManager.Instance.DisplayStatusEffect(FirstSightMessage);
        }

        // A terminal and chat both read keyboard input, and mustn't blink out from under the player.
        var blink = QuantumLocked.Inputs.BlinkKey;
        var keyAllowed = !player.inTerminalMenu && !player.isTypingChat;
        if (keyAllowed && blink.WasPressedThisFrame())
        {
            _eyes.PressKey();
        }
        // Release is read even where presses are ignored, so eyes held shut before opening the
        // terminal or chat still reopen.
        if (blink.WasReleasedThisFrame())
        {
            _eyes.ReleaseKey();
        }

        BlinkStates.SetLocal(player, _eyes.SharedKind);
        _overlay.SetClosure(_eyes.Closure);
        _worldBlur.Set(_eyes.Blur, _eyes.Closure, mod.BlurStrength.Value);
    }

    /// <summary>
    /// True while a Coil Head this player could see is within line of sight, unaffected by this
    /// player's own Blinking. Narrower than the full sight check: distance and walls still matter,
    /// only vision through the player's eyelids doesn't.
    /// </summary>
    private static bool HasCoilHeadInLineOfSight(PlayerControllerB player)
    {
        // Between rounds there's no RoundManager, and no Coil Head counts as seen.
        var round = RoundManager.Instance;
        if (round == null)
        {
            return false;
        }

        var spawned = round.SpawnedEnemies;
        for (var i = 0; i < spawned.Count; i++)
        {
            // The null test also catches a destroyed Unity object still held in the list.
            if (spawned[i] is not SpringManAI coilHead || coilHead == null || coilHead.isEnemyDead)
            {
                continue;
            }
            // The same target filter SpringManAIPatch uses for its freeze sight check.
            if (!coilHead.PlayerIsTargetable(player, false, false, true))
            {
                continue;
            }
            if (SpringManAIPatch.HasLineOfSightThroughBlinks(coilHead, player))
            {
                return true;
            }
        }
        return false;
    }
}
