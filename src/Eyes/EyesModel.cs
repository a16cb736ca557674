using System;

namespace QuantumLocked.Eyes;

/// <summary>
/// One player's eyes: Manual and Reflex Blinks, Eyes Shut, and first sight of a Coil Head on each
/// landing. Closure runs from 0, open, to 1, shut.
/// </summary>
internal sealed class EyesModel
{
    /// Seconds the blur takes to fall from full to nothing once the eyelids are open.
    private const float RefocusTime = 0.3f;

    private readonly Func<double> _random;

    /// Seconds into the current Blink, or null when there's none.
    private float? _blinkTime;
    private bool _manual;
    private bool _keyHeld;
    private bool _eyesShut;
    private bool _cosmetic;

    /// Seconds of open eyes left until the next Reflex Blink, or null until one is drawn.
    private float? _reflexTimer;

    /// The last frame's Blink length and fade time, which a key release needs between frames.
    private float _blinkLength;
    private float _fadeTime;

    public EyesModel(Func<double> random) => _random = random;

    public bool HadFirstSight { get; private set; }

    /// True for the one update that had first sight.
    public bool JustHadFirstSight { get; private set; }

    public float Blur { get; private set; }

    public bool IsClosed => _blinkTime != null || _eyesShut;

    public float Closure
    {
        get
        {
            if (_eyesShut)
            {
                return 1f;
            }
            if (_blinkTime is not { } time)
            {
                return 0f;
            }
            if (_fadeTime <= 0f)
            {
                return 1f;
            }
            // A Manual Blink with the key held doesn't open, since it becomes Eyes Shut.
            var opening = _manual && _keyHeld ? 1f : (_blinkLength - time) / _fadeTime;
            return Math.Clamp(Math.Min(time / _fadeTime, opening), 0f, 1f);
        }
    }

    public BlinkKind SharedKind =>
        _cosmetic ? BlinkKind.None
        : _eyesShut ? BlinkKind.EyesShut
        : _blinkTime != null ? BlinkKind.Blink
        : BlinkKind.None;

    public void Update(EyesInput input)
    {
        _blinkLength = input.Settings.BlinkLength;
        _fadeTime = input.FadeProportion * _blinkLength;
        _cosmetic = input.Cosmetic;

        // Off the moon first sight is forgotten, for the next landing.
        JustHadFirstSight = input.OnMoon && input.WatchingCoilHead && !HadFirstSight;
        HadFirstSight = input.OnMoon && (HadFirstSight || JustHadFirstSight);

        if (_blinkTime is { } time)
        {
            _blinkTime = time + input.DeltaTime;
            if (_blinkTime >= _blinkLength)
            {
                _eyesShut = _manual && _keyHeld;
                _blinkTime = null;
            }
        }
        else if (!_eyesShut && input.ReflexBlinksAllowed
                 && (input.ReflexBlinksStart == ReflexBlinksStart.Always || HadFirstSight))
        {
            _reflexTimer = (_reflexTimer ?? NextInterval(input)) - input.DeltaTime;
            if (_reflexTimer <= 0f)
            {
                _blinkTime = 0f;
                _manual = false;
                _reflexTimer = NextInterval(input);
            }
        }

        // Follows the eyelids, but falls no faster than the eyes refocus.
        Blur = Math.Max(Closure, Blur - input.DeltaTime / RefocusTime);
    }

    /// Starts a Manual Blink, which turns into Eyes Shut if the key is still held at its end.
    public void PressKey()
    {
        _keyHeld = true;
        _manual = true;
        if (!IsClosed)
        {
            _blinkTime = 0f;
        }
    }

    public void ReleaseKey()
    {
        _keyHeld = false;
        if (_eyesShut)
        {
            _eyesShut = false;
            // What is left of the Blink is its opening, so the eyes open over the fade time.
            _blinkTime = _blinkLength - _fadeTime;
        }
    }

    /// Opens the eyes at once and forgets the key, the timer and first sight.
    public void Reset()
    {
        _blinkTime = null;
        _reflexTimer = null;
        _manual = _keyHeld = _eyesShut = false;
        HadFirstSight = JustHadFirstSight = false;
        Blur = 0f;
    }

    /// Drawn uniformly between a min and a max, each moved from its Calm to its Maximum Insanity
    /// value as Insanity rises.
    private float NextInterval(EyesInput input)
    {
        var settings = input.Settings;
        var insanity = Math.Clamp(input.Insanity / input.MaxInsanity, 0f, 1f);
        var min = settings.CalmIntervalMin + (settings.MaxInsanityIntervalMin - settings.CalmIntervalMin) * insanity;
        var max = settings.CalmIntervalMax + (settings.MaxInsanityIntervalMax - settings.CalmIntervalMax) * insanity;
        return min + (float)_random() * (max - min);
    }
}
