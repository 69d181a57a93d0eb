/*
 * Fits a background widget around the rectangles of the widgets under a transform and centres them
 * on it, working in the background's local space.
 */
using UnityEngine;

public static class UIWidgetExtensions
{
    // Sizes the background to the widgets under children plus the border (in total, not per side)
    // and moves children, the background's child (or the background's own children), so that they sit centred on it.
    public static void CenterChildren(this UIWidget background, Transform children, float borderW, float borderH, bool includeInactive = false)
    {
        Matrix4x4 to_background = background.transform.worldToLocalMatrix;
        float x_min = float.MaxValue;
        float y_min = float.MaxValue;
        float x_max = float.MinValue;
        float y_max = float.MinValue;
        foreach (UIWidget w in children.GetComponentsInChildren<UIWidget>(includeInactive))
        {
            if (w == background)
            {
                continue;
            }
            Vector2 pivot = w.pivotOffset;
            // A widget's rect starts at -pivot·size, e.g. -50 on a 100-wide widget with pivot x
            // 0.5, and ends one size later.
            Vector3 corner = new Vector3(-pivot.x * w.width, -pivot.y * w.height, 0.0f);
            Vector3 a = to_background.MultiplyPoint(w.transform.localToWorldMatrix.MultiplyPoint(corner));
            Vector3 b = to_background.MultiplyPoint(w.transform.localToWorldMatrix.MultiplyPoint(corner + new Vector3(w.width, w.height, 0.0f)));
            x_min = Mathf.Min(x_min, Mathf.Min(a.x, b.x));
            x_max = Mathf.Max(x_max, Mathf.Max(a.x, b.x));
            y_min = Mathf.Min(y_min, Mathf.Min(a.y, b.y));
            y_max = Mathf.Max(y_max, Mathf.Max(a.y, b.y));
        }
        // No widgets were found: nothing is resized or moved.
        if (x_min > x_max)
        {
            return;
        }

        background.width = Mathf.RoundToInt(x_max - x_min + borderW);
        background.height = Mathf.RoundToInt(y_max - y_min + borderH);

        Vector2 bg_pivot = background.pivotOffset;
        // Moves the box centre onto the background's centre at ((0.5−px)·w, (0.5−py)·h): with a
        // centred pivot and a box from x 10 to 50, x shifts by −30.
        Vector3 shift = new Vector3((0.5f - bg_pivot.x) * background.width - (x_min + x_max) * 0.5f,
                                    (0.5f - bg_pivot.y) * background.height - (y_min + y_max) * 0.5f, 0.0f);
        // The shift is in the background's space, which matches children's localPosition when
        // children is its direct child.
        if (children != background.transform)
        {
            children.localPosition += shift;
            return;
        }
        // When children is the background itself, its children are moved and the background stays
        // in place.
        for (int i = 0; i < children.childCount; ++i)
        {
            children.GetChild(i).localPosition += shift;
        }
    }
}
