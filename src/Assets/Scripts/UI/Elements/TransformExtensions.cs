/*
 * Destroys every child of t; Destroy acts at frame end, so the children remain until then.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void DeleteChildren(this Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; --i)
        {
            Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}
