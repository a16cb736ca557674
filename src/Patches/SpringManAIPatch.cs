using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using QuantumLocked.Enemies;
using QuantumLocked.Network;
using UnityEngine;

namespace QuantumLocked.Patches;

/// <summary>
/// Lets a Coil Head move at a configurable speed while everyone who could see it is Blinking, and
/// lets its freeze check count every player slot rather than only the first four.
/// </summary>
[HarmonyPatch(typeof(SpringManAI))]
public class SpringManAIPatch
{
    /// <summary>
    /// Every other state puts the game's own speed back.
    /// </summary>
    private const int ChasingState = 1;

    /// <summary>
    /// The game's own line-of-sight numbers, so the check here sees what the game's does.
    /// </summary>
    private const float LowPoint = 0.6f;
    private const float HighPoint = 3f;
    private const float ViewWidth = 68f;
    private const float MinimumEyeDistance = 0.3f;

    /// <summary>
    /// The game's own loop bound. It stays in use when the transpiler can't replace it, so both
    /// checks count the same players.
    /// </summary>
    private const int VanillaPlayerSlots = 4;

    /// <summary>
    /// A field reference, so reads and writes go straight to each Coil Head's own speed field.
    /// </summary>
    private static readonly AccessTools.FieldRef<SpringManAI, float> ChaseSpeed =
        AccessTools.FieldRefAccess<SpringManAI, float>("currentChaseSpeed");

    /// <summary>
    /// The chase speed the game set, per Coil Head, from before any Blink scaling.
    /// </summary>
    private static readonly ConditionalWeakTable<SpringManAI, StrongBox<float>> VanillaChaseSpeeds = new ConditionalWeakTable<SpringManAI, StrongBox<float>>();

    /// <summary>
    /// Reused by <see cref="SightsOf"/>, which fills it afresh each run.
    /// </summary>
    private static readonly List<PlayerSight> Sights = new List<PlayerSight>();

    /// <summary>
    /// Read on every call, since the number of player slots comes from StartOfRound and may be more
    /// than four.
    /// </summary>
    private static int PlayerSlots() => StartOfRound.Instance.allPlayerScripts.Length;

    /// <summary>
    /// The slots the game's freeze check covers: all of them once its bound was raised, otherwise
    /// the first four.
    /// </summary>
    private static int SlotsTheGameChecks() =>
        _gameChecksEverySlot ? PlayerSlots() : Mathf.Min(VanillaPlayerSlots, PlayerSlots());

    /// <summary>
    /// Set by the transpiler: true only if the four-player bound was found and replaced.
    /// </summary>
    private static bool _gameChecksEverySlot;

    /// <summary>
    /// The game's freeze check loops over four players only; its bound is swapped for a call to
    /// <see cref="PlayerSlots"/>, so every slot counts.
    /// </summary>
    [HarmonyPatch(nameof(SpringManAI.Update))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> CheckEveryPlayerSlot(IEnumerable<CodeInstruction> instructions)
    {
        // The first literal 4 directly followed by a less-than branch counts as the loop bound;
        // only that one instruction changes.
        var matcher = new CodeMatcher(instructions)
            .MatchForward(
                false,
                new CodeMatch(OpCodes.Ldc_I4_4),
                new CodeMatch(instruction => instruction.opcode == OpCodes.Blt || instruction.opcode == OpCodes.Blt_S));

        _gameChecksEverySlot = matcher.IsValid;
        if (matcher.IsInvalid)
        {
            QuantumLocked.Logger.LogWarning(
                "Couldn't find the Coil Head's 4-player freeze check, so only the first "
                + "4 players can freeze a Coil Head or "
                + "let it move on their Blinks. A game update may have changed it.");
            // Unmatched code is returned unchanged, so the game keeps its four-player check.
            return matcher.InstructionEnumeration();
        }

        // The literal becomes a call, so the bound is read afresh on every loop test.
        return matcher
            .SetInstruction(CodeInstruction.Call(() => PlayerSlots()))
            .InstructionEnumeration();
    }

    [HarmonyPatch(nameof(SpringManAI.Update))]
    [HarmonyPrefix]
    private static void ScaleChaseSpeedForBlinks(SpringManAI __instance)
    {
        // Only the owning instance changes the speed, and only during a chase off cooldown.
        if (!__instance.IsOwner || __instance.isEnemyDead || __instance.currentBehaviourStateIndex != ChasingState || __instance.onCooldownPhase > 0f)
        {
            // Outside a chase the Coil Head goes back to the game's own speed.
            if (VanillaChaseSpeeds.TryGetValue(__instance, out var resting))
            {
                ChaseSpeed(__instance) = resting.Value;
            }
            return;
        }

        // Captured on the first chasing frame and kept per Coil Head, since later frames may find
        // a scaled value in the field. The entry goes with the Coil Head.
        var vanillaSpeed = VanillaChaseSpeeds.GetValue(__instance, ai => new StrongBox<float>(ChaseSpeed(ai))).Value;
        var multiplier = EffectiveSettings.Current.CoilHeadBlinkSpeedMultiplier;

        // At 1 a Blink changes nothing, so the game's own speed stands.
        if (multiplier == 1f)
        {
            ChaseSpeed(__instance) = vanillaSpeed;
            return;
        }

        switch (CoilHeadRule.Decide(SightsOf(__instance)))
        {
            case CoilHeadMovement.Frozen:
                break;
            case CoilHeadMovement.VanillaMoving:
                ChaseSpeed(__instance) = vanillaSpeed;
                break;
            case CoilHeadMovement.BlinkMoving:
                // A stored speed of 10 with a multiplier of 0.5 gives 5; 0 holds the Coil Head
                // still while everyone who could see it is Blinking.
                ChaseSpeed(__instance) = vanillaSpeed * multiplier;
                break;
        }
    }

    private static List<PlayerSight> SightsOf(SpringManAI coilHead)
    {
        // Cleared first. The shared list itself is returned, so a caller must finish with it
        // before the next call.
        Sights.Clear();
        var players = StartOfRound.Instance.allPlayerScripts;
        // The same slot count as the game's freeze loop, so both decide from the same players.
        for (int slots = SlotsTheGameChecks(), playerIndex = 0; playerIndex < slots; playerIndex++)
        {
            var player = players[playerIndex];
            // Same target filter the game's own sight loop uses.
            if (!coilHead.PlayerIsTargetable(player, false, false, true))
            {
                continue;
            }
            // Sight ignores the eyelids and Blinking is recorded apart, so the rule can tell a
            // Blinking watcher from one who can't see it at all.
            Sights.Add(new PlayerSight(
                HasLineOfSightThroughBlinks(coilHead, player),
                BlinkStates.IsBlinking(player)));
        }
        return Sights;
    }

    /// <summary>
    /// Whether the player could see the Coil Head with their eyes open: its low or high point in
    /// view, a horizontal line of sight, and the Coil Head not standing right on the player's eye.
    /// </summary>
    internal static bool HasLineOfSightThroughBlinks(SpringManAI coilHead, PlayerControllerB player)
    {
        var head = coilHead.transform.position;
        // Goes through the eyelids, since the ordinary check already answers false for a Blinking
        // player.
        if (!PlayerControllerBPatch.HasLineOfSightThroughBlinks(
                player, head + Vector3.up * LowPoint, ViewWidth)
            && !PlayerControllerBPatch.HasLineOfSightThroughBlinks(
                player, head + Vector3.up * HighPoint, ViewWidth))
        {
            return false;
        }
        if (!coilHead.PlayerHasHorizontalLOS(player))
        {
            return false;
        }
        // Closer than 0.3 units to the player's camera, the Coil Head doesn't count as seen.
        return Vector3.Distance(player.gameplayCamera.transform.position, coilHead.eye.position)
            > MinimumEyeDistance;
    }
}
