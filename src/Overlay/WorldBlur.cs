using UnityEngine;
using UnityEngine.UI;

namespace QuantumLocked.Overlay;

/// <summary>
/// Blurs the world with a few faint copies of the player's screen layered over it, each shifted
/// further the stronger the blur, and darkens it as the eyelids close.
/// </summary>
internal sealed class WorldBlur
{
    /// Pixels a copy shifts at full blur and strength.
    private const float MaxOffset = 12f;
    private const float CopyAlpha = 0.25f;

    private static readonly Vector2[] Directions =
    {
        new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f)
    };

    private readonly RawImage _screen;
    private readonly Color _screenColor;
    private readonly RawImage[] _copies = new RawImage[Directions.Length];

    public WorldBlur(RawImage playerScreen)
    {
        _screen = playerScreen;
        _screenColor = playerScreen.color;
        for (var i = 0; i < _copies.Length; i++)
        {
            _copies[i] = FullScreen.Create("QuantumLocked blur", playerScreen.transform).gameObject.AddComponent<RawImage>();
            _copies[i].texture = playerScreen.texture;
        }
        Set(0f, 0f, 0f);
    }

    public void Set(float blur, float closure, float strength)
    {
        var shade = 1f - closure;
        _screen.color = new Color(_screenColor.r * shade, _screenColor.g * shade, _screenColor.b * shade, _screenColor.a);
        for (var i = 0; i < _copies.Length; i++)
        {
            _copies[i].rectTransform.anchoredPosition = Directions[i] * (blur * strength * MaxOffset);
            _copies[i].color = new Color(shade, shade, shade, CopyAlpha);
        }
    }

    /// Removes the copies and gives the screen its own colour back.
    public void Destroy()
    {
        foreach (var copy in _copies)
        {
            Object.Destroy(copy.gameObject);
        }
        _screen.color = _screenColor;
    }
}
