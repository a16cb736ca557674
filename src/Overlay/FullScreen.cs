using UnityEngine;

namespace QuantumLocked.Overlay;

internal static class FullScreen
{
    /// A new UI object under the parent, stretched over all of it.
    public static RectTransform Create(string name, Transform parent)
    {
        var rect = new GameObject(name).AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }
}
