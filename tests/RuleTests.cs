/*
 * These tests check the eye and Coil-Head rules by driving EyesModel frame by frame. Its random
 * source is injected as a fixed value, so blink timing is repeatable. InsanityDrain and
 * CoilHeadRule are checked as pure functions. Every frame shares one default BlinkSettings.
 */
using System.Collections.Generic;
using QuantumLocked.Enemies;
using QuantumLocked.Eyes;
using Xunit;

namespace QuantumLocked.Tests;

/// The rules the jobs rest on, where they can go wrong.
public class RuleTests
{
    private static readonly BlinkSettings Settings = new BlinkSettings();

    /// <summary>
    /// MaxInsanity is fixed at 50, and reflex blinks are allowed on the moon. Only time step,
    /// insanity, watching and start mode vary between tests.
    /// </summary>
    private static EyesInput Frame(float deltaTime, float insanity = 0f, bool watching = false,
        ReflexBlinksStart start = ReflexBlinksStart.Always) => new EyesInput
    {
        DeltaTime = deltaTime, Insanity = insanity, MaxInsanity = 50f, ReflexBlinksAllowed = true,
        ReflexBlinksStart = start, OnMoon = true, WatchingCoilHead = watching, Settings = Settings, FadeProportion = 0.2f
    };

    /// Seconds of open eyes before the first Reflex Blink.
    private static float FirstReflexBlink(double random, float insanity)
    {
        var eyes = new EyesModel(() => random);
        var elapsed = 0f;
        // Elapsed grows by 0.01 after each update until the eyes close, so the result is accurate
        // to about one frame.
        for (; !eyes.IsClosed; elapsed += 0.01f)
        {
            eyes.Update(Frame(0.01f, insanity));
        }
        return elapsed;
    }

    [Fact]
    public void ReflexIntervalsRunFromCalmToMaximumInsanity()
    {
        Assert.Equal(Settings.CalmIntervalMin, FirstReflexBlink(0, 0f), 1);
        // Insanity 80 is above the MaxInsanity of 50, so a random of 1 should give the longest
        // interval.
        Assert.Equal(Settings.MaxInsanityIntervalMax, FirstReflexBlink(1, 80f), 1);
    }

    [Fact]
    public void AfterSeeingCoilHeadWaitsForFirstSight()
    {
        var eyes = new EyesModel(() => 0);
        eyes.Update(Frame(100f, start: ReflexBlinksStart.AfterSeeingCoilHead));
        Assert.False(eyes.IsClosed);
        eyes.Update(Frame(0.01f, watching: true, start: ReflexBlinksStart.AfterSeeingCoilHead));
        Assert.True(eyes.JustHadFirstSight);
        // The eyes stay open through 100 s before first sight, but close within 100 s after it.
        eyes.Update(Frame(100f, start: ReflexBlinksStart.AfterSeeingCoilHead));
        Assert.False(eyes.JustHadFirstSight);
        Assert.True(eyes.IsClosed);
    }

    [Fact]
    public void AKeyReleasedBeforeTheBlinksEndLetsItFinish()
    {
        var eyes = new EyesModel(() => 1);
        eyes.PressKey();
        // With a random of 1, the blink under test is the one the key started, not a reflex blink.
        eyes.Update(Frame(0.1f));
        eyes.ReleaseKey();
        eyes.Update(Frame(0.1f));
        Assert.Equal(BlinkKind.Blink, eyes.SharedKind);
        eyes.Update(Frame(0.3f));
        Assert.Equal(BlinkKind.None, eyes.SharedKind);
        Assert.Equal(0f, eyes.Closure);
    }

    [Fact]
    public void EyesShutDrainsInsanityNoLowerThanZero()
    {
        // The drain of 0.5 insanity stops at zero, and a plain Blink leaves the 5 unchanged.
        Assert.Equal(0f, InsanityDrain.Apply(BlinkKind.EyesShut, 0.5f, 1f, 1f));
        Assert.Equal(5f, InsanityDrain.Apply(BlinkKind.Blink, 5f, 1f, 1f));
    }

    [Fact]
    public void ACoilHeadFreezesForOpenEyesAndMovesOnBlinks()
    {
        // Any (true, true) entry together with a (true, false) entry freezes the Coil-Head, but
        // together with a (false, false) entry it moves on the blink.
        Assert.Equal(CoilHeadMovement.Frozen, CoilHeadRule.Decide(new List<PlayerSight> { new(true, true), new(true, false) }));
        Assert.Equal(CoilHeadMovement.BlinkMoving, CoilHeadRule.Decide(new List<PlayerSight> { new(true, true), new(false, false) }));
        Assert.Equal(CoilHeadMovement.VanillaMoving, CoilHeadRule.Decide(new List<PlayerSight> { new(false, false) }));
    }
}
