/*
 * Stretches the attached RectTransform's anchors over the device safe area once at Start, turning
 * the pixel rectangle from Screen.safeArea into 0–1 fractions of the screen size.
 */
using UnityEngine;

public class SetPanelBounds : MonoBehaviour
{
    RectTransform panel;

    public static Rect GetSafeArea()
    {
        float x = Screen.safeArea.x;
        float y = Screen.safeArea.y;
        float w = Screen.safeArea.width;
        float h = Screen.safeArea.height;

        return new Rect(x, y, w, h);
    }

    void Start()
    {
        panel = GetComponent<RectTransform>();
        var safeArea = GetSafeArea();
        ApplySafeArea(safeArea);
    }

    void ApplySafeArea(Rect area)
    {
        Vector2 anchorMin = area.position;
        Vector2 anchorMax = area.position + area.size;
        // Example: a 100-pixel left inset on a 1000-pixel-wide screen gives anchorMin.x of 0.1.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
        panel.anchorMin = anchorMin;
        panel.anchorMax = anchorMax;
    }

    public static float GetSafeAreaX()
    {
        return GetSafeArea().x;
    }
}
