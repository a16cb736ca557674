using UnityEngine;
using UnityEngine.UI;

namespace QuantumLocked.Overlay;

/// <summary>
/// An upper and a lower black eyelid over the HUD, each covering half the screen's height when the
/// eyes are shut.
/// </summary>
internal sealed class EyelidOverlay
{
    private readonly RectTransform _root;
    private readonly RectTransform _upper;
    private readonly RectTransform _lower;

    public EyelidOverlay(RectTransform hudCanvas, Transform pauseMenu)
    {
        _root = FullScreen.Create("QuantumLocked eyelids", hudCanvas);
        // Drawn just before the pause menu, so the menu stays readable with shut eyes.
        if (pauseMenu != null && pauseMenu.parent == hudCanvas)
        {
            _root.SetSiblingIndex(pauseMenu.GetSiblingIndex());
        }
        _upper = Lid("Upper eyelid");
        _lower = Lid("Lower eyelid");
        SetClosure(0f);
    }

    public void SetClosure(float closure)
    {
        _upper.anchorMin = new Vector2(0f, 1f - closure / 2f);
        _lower.anchorMax = new Vector2(1f, closure / 2f);
    }

    public void Destroy() => Object.Destroy(_root.gameObject);

    private RectTransform Lid(string name)
    {
        var lid = FullScreen.Create(name, _root);
        lid.gameObject.AddComponent<Image>().color = Color.black;
        return lid;
    }
}
