/*
 * Exercises each job of the plug-in through the example Host, one test per job. Each test starts
 * from Session.Fresh(), drives the host with Run commands or direct field changes, and asserts on
 * what the player sees, the BlinkKind shared for the local player, or coil head, lobby and
 * connection results. Landed and ShutEyesOnTheMoon build the common starting states. Tests that
 * unpatch, destroy the HUD or turn off reflex blinks at the terminal put that back before they
 * return.
 */
using GameNetcodeStuff;
using QuantumLocked.Eyes;
using QuantumLocked.Network;
using QuantumLocked.Patches;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Xunit;

namespace QuantumLocked.Tests;

/// One test a job of the plug-in, as the example host loads and drives it.
public class JobTests
{
    /// <summary>
    /// The kind the other players are told about for the local player.
    /// </summary>
    private static BlinkKind Shared(Host host) => BlinkStates.KindOf(host.Player);

    private static Host Landed()
    {
        var host = Session.Fresh();
        host.Run("land");
        return host;
    }

    /// <summary>
    /// Holds the key for one second of frames, long enough that the shared kind is EyesShut rather
    /// than Blink. The assertion fails any caller whose starting state did not come out right.
    /// </summary>
    private static Host ShutEyesOnTheMoon()
    {
        var host = Landed();
        host.Run("press");
        host.Run("wait 1");
        Assert.Equal(BlinkKind.EyesShut, Shared(host));
        return host;
    }

    [Fact]
    public void LoadsAndUnpatchesAndPatchesAgain()
    {
        var host = Session.Fresh();
        Assert.Contains("QuantumLocked v1.0.0 has loaded!", Session.Log.ToString());
        QuantumLocked.Unpatch();
        // Lobby(3) never passed through the created callback, so it is untagged: joinable while
        // unpatched, refused once patched again.
        Assert.True(host.Game.LobbyDataIsJoinable(new Lobby(3)));
        QuantumLocked.Patch();
        Assert.False(host.Game.LobbyDataIsJoinable(new Lobby(3)));
    }

    [Fact]
    public void SettingsComeFromTheConfigFileAndInGameChanges()
    {
        var host = Session.Fresh();
        var config = QuantumLocked.Configuration;
        var before = config.LocalGameplay;
        Assert.Equal(0.5f, before.BlinkLength);
        Assert.Equal(new BlinkSettings().CalmIntervalMin, before.CalmIntervalMin);
        Assert.Equal(1f, config.BlurStrength.Value);
        var changes = 0;
        config.LocalGameplayChanged += () => changes++;

        host.Run("set Visuals/Eyelid fade proportion = 0.3");
        // A visual change keeps the same LocalGameplay object. changes ending at 1 after both sets
        // shows that only the gameplay change raised LocalGameplayChanged.
        Assert.Same(before, config.LocalGameplay);
        host.Run("set Gameplay/Eyes Shut Insanity drain = 2");
        Assert.Equal(2f, config.LocalGameplay.EyesShutInsanityDrain);
        Assert.Equal(1, changes);
    }

    [Fact]
    public void TheHostsSettingsWin()
    {
        var host = Session.Fresh();
        host.Run("set Gameplay/Eyes Shut Insanity drain = 3");
        Assert.Equal(3f, EffectiveSettings.Current.EyesShutInsanityDrain);
        // As a client, the local change to 4 must not replace the host's 3. IsHost is restored
        // before the assertion.
        host.Network.IsHost = false;
        host.Run("set Gameplay/Eyes Shut Insanity drain = 4");
        host.Network.IsHost = true;
        Assert.Equal(3f, EffectiveSettings.Current.EyesShutInsanityDrain);
    }

    [Fact]
    public void TheHudGetsEyelidsAndBlurThatGoWithIt()
    {
        var host = ShutEyesOnTheMoon();
        var eyelids = host.Canvas.GetChild(host.PauseMenu.GetSiblingIndex() - 1);
        // Both lids at 0.5 make Cover equal 1, the full height.
        Assert.Equal(0.5f, ((RectTransform)eyelids.GetChild(0)).anchorMin.y);
        Assert.Equal(0.5f, ((RectTransform)eyelids.GetChild(1)).anchorMax.y);
        Assert.NotEqual(0f, ((RectTransform)host.Screen.transform.GetChild(0)).anchoredPosition.x);

        Object.Destroy(host.Hud.gameObject);
        // Destroying the HUD takes its eyelids and blur with it. The canvas is back to the screen
        // and the pause menu, and the world colour is back to full.
        Assert.Equal(2, host.Canvas.childCount);
        Assert.Equal(0, host.Screen.transform.childCount);
        Assert.Equal(1f, host.Screen.color.r);
        host.StartHud();
    }

    [Fact]
    public void TheKeyBlinksOnATapAndHoldsTheEyesShutUntilReleased()
    {
        var host = Landed();
        host.Run("press");
        // A press and a release one frame apart count as a tap, and the shared kind is Blink until
        // it ends.
        host.Run("release");
        Assert.Equal(BlinkKind.Blink, Shared(host));
        host.Run("wait 1");
        Assert.Equal(BlinkKind.None, Shared(host));

        host.Run("press");
        host.Run("wait 1");
        Assert.Equal(BlinkKind.EyesShut, Shared(host));
        host.Run("terminal on");
        host.Run("release");
        host.Run("wait 1");
        Assert.Equal(BlinkKind.None, Shared(host));
        host.Run("press");
        // While the terminal is open a press changes nothing; the terminal is left on.
        Assert.Equal(BlinkKind.None, Shared(host));
    }

    [Fact]
    public void ReflexBlinksStartAtFirstSightAndStopAtTheTerminalIfSet()
    {
        var host = Landed();
        Assert.Contains("closed 0 times", host.Run("wait 15"));
        host.Run("coilhead 10");
        host.Run("coilhead off");
        // A coil head seen for a single frame starts reflex blinks: none in the first 15 s (750
        // frames), at least one in the next 12.1 s.
        Assert.DoesNotContain("closed 0 times", host.Run("wait 12.1"));
        host.Run("set Gameplay/Reflex Blinks at the terminal = false");
        host.Run("terminal on");
        Assert.Contains("closed 0 times", host.Run("wait 15"));
        host.Run("set Gameplay/Reflex Blinks at the terminal = true");
    }

    [Fact]
    public void FirstSightOfACoilHeadIsToldOnceALanding()
    {
        var host = Landed();
        Assert.Contains("HUD: Your eyelids feel heavy...", host.Run("coilhead 10"));
        // The coil head is still in view during wait 1, yet no second message comes, and Report
        // has cleared the first one.
        Assert.DoesNotContain("HUD:", host.Run("wait 1"));
    }

    [Fact]
    public void ADeadPlayersEyesOpenAtOnce()
    {
        var host = ShutEyesOnTheMoon();
        host.Run("die");
        // The die command's single frame is enough to open the eyes and clear the shared kind.
        Assert.Equal(0f, host.Cover());
        Assert.Equal(BlinkKind.None, Shared(host));
    }

    [Fact]
    public void EachSlotsBlinkIsSharedAndForgottenOnDisconnect()
    {
        var host = Session.Fresh();
        var players = host.Round.allPlayerScripts;
        BlinkStates.SetLocal(players[2], BlinkKind.Blink);
        Assert.True(BlinkStates.IsBlinking(players[2]));
        Assert.False(BlinkStates.IsBlinking(players[1]));
        host.Run("disconnect 2");
        // The disconnect forgets slot 2's state, so it no longer reads as blinking.
        Assert.False(BlinkStates.IsBlinking(players[2]));
    }

    [Fact]
    public void ABlinkingPlayerSeesNothingButTheCoilHeadRuleSeesThroughTheEyelids()
    {
        var host = Session.Fresh();
        // 5 m away, well inside the 60 m range, so only the blink can hide it.
        var point = new Vector3(0f, 0f, 5f);
        Assert.True(host.Player.HasLineOfSightToPosition(point, 45f, 60, -1f, -1));
        ShutEyesOnTheMoon();
        Assert.False(host.Player.HasLineOfSightToPosition(point, 45f, 60, -1f, -1));
        // -361 is the angle the stub returns when there is no sight.
        Assert.Equal(-361f, host.Player.LineOfSightToPositionAngle(point, 60, -1f));
        Assert.True(PlayerControllerBPatch.HasLineOfSightThroughBlinks(host.Player, point, 45f));
    }

    [Fact]
    public void EyesShutDrainsInsanity()
    {
        var host = Session.Fresh();
        host.Player.insanityLevel = 10f;
        host.Step(1);
        // One frame's rise with open eyes: 0.2 × 0.02 = 0.004 in the stub.
        var rise = host.Player.insanityLevel - 10f;
        ShutEyesOnTheMoon();
        host.Player.insanityLevel = 10f;
        host.Step(1);
        var drain = EffectiveSettings.Current.EyesShutInsanityDrain * Host.FrameTime;
        // For example, with a drain of 2 per second: 10 + 0.004 − 2 × 0.02 = 9.964, checked to 4
        // decimals.
        Assert.Equal(10f + rise - drain, host.Player.insanityLevel, 4);
    }

    [Fact]
    public void TheFreezeCheckReachesTheFifthSlot()
    {
        var host = Landed();
        host.Run("coilhead 10");
        // Only slot 4 is controlled and it sees the coil head about 10.13 m away, so speed 0 can
        // only come from the plug-in.
        Assert.Equal(0f, host.CoilHead.speed);
    }

    [Fact]
    public void ACoilHeadMovesAtTheBlinkSpeedOnlyInAChase()
    {
        var host = Landed();
        host.Run("coilhead 100");
        // At 100 m the coil head is out of sight, so this is the plain chase speed.
        var chaseSpeed = host.CoilHead.speed;
        ShutEyesOnTheMoon();
        host.Run("coilhead 10");
        Assert.Equal(chaseSpeed * 0.5f, host.CoilHead.speed);
        // State 0 is not chasing, so the blink speed no longer applies and the next frame is back
        // to full speed.
        host.CoilHead.currentBehaviourStateIndex = 0;
        host.Step(1);
        Assert.Equal(chaseSpeed, host.CoilHead.speed);
    }

    [Fact]
    public void LobbiesAreTaggedAndUntaggedOnesRefused()
    {
        var host = Session.Fresh();
        var lobby = new Lobby(1);
        host.Game.SteamMatchmaking_OnLobbyCreated(Result.OK, lobby);
        Assert.True(host.Game.LobbyDataIsJoinable(lobby));
        Assert.False(host.Game.LobbyDataIsJoinable(new Lobby(2)));
        // The refused lobby leaves this message on the loading screen.
        Assert.Equal("The server host isn't running the Quantum Locked mod.", host.Menu.loadingScreenText);
    }

    [Fact]
    public void ClientsWithoutTheModAreTurnedAway()
    {
        var host = Session.Fresh();
        Assert.Contains("approved True", host.Run("connect with"));
        // Without the mod, the client sends only the game's version text, and the approval fails
        // with this reason.
        Assert.Contains("approved False This lobby requires the Quantum Locked mod.", host.Run("connect without"));
    }
}
