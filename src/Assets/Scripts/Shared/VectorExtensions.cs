using UnityEngine;

public static class VectorExtensions
{
    public static Vector3 AddY(this Vector3 v, float y)
    {
        return new Vector3(v.x, v.y + y, v.z);
    }

    // snaps to whole units (UI pixels)
    public static Vector3 Round(this Vector3 v)
    {
        // RoundToInt sends halves to the even integer, so 0.5 and -0.5 both snap to 0, and 1.5 to
        // 2.
        return new Vector3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
    }

    // keeps only the part of v that lies across the (normalized) axis: motion along a planet's surface
    public static Vector3 RemoveComponentOnAxis(Vector3 v, Vector3 axis)
    {
        return Science.RemoveComponentOnAxis(v, axis);
    }
}
