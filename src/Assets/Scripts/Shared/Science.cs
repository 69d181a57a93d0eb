using UnityEngine;

// Math helpers shared by the whole game
public static class Science
{
    public static readonly Vector3 UnitX = new Vector3(1.0f, 0.0f, 0.0f);
    public static readonly Vector3 UnitY = new Vector3(0.0f, 1.0f, 0.0f);
    public static readonly Vector3 UnitZ = new Vector3(0.0f, 0.0f, 1.0f);
    public static readonly Vector3 OneVec = new Vector3(1.0f, 1.0f, 1.0f);

    // moves current toward target by at most step, without overshooting
    public static float Delt(float current, float target, float step)
    {
        return current < target ? Mathf.Min(current + step, target) : Mathf.Max(current - step, target);
    }

    public static Vector3 Delt(this Vector3 current, Vector3 target, float step)
    {
        Vector3 disp = target - current;
        float dist = disp.magnitude;
        return dist <= step ? target : current + disp * (step / dist);
    }

    public static Vector3 RemoveComponentOnAxis(Vector3 v, Vector3 axis)
    {
        return v - axis * Vector3.Dot(v, axis);
    }

    // one step of a damped spring (implicit Euler, stable for any dt); frequency in Hz, damping as a ratio
    public static float Spring(float current, float target, ref float velocity, float frequency, float damping, float dt)
    {
        float omega = 2.0f * Mathf.PI * frequency;
        float f = 1.0f + 2.0f * dt * damping * omega;
        float hoo = dt * omega * omega;
        float det_inv = 1.0f / (f + dt * hoo);
        float result = (f * current + dt * velocity + dt * hoo * target) * det_inv;
        velocity = (velocity + hoo * (target - current)) * det_inv;
        return result;
    }

    // degrees into [0, 360)
    public static float WrapAngle(float a)
    {
        return Mathf.Repeat(a, 360.0f);
    }

    // does the segment origin..end cross the triangle abc? (Moller-Trumbore, both faces)
    public static bool RayVersusTriangle(Vector3 origin, Vector3 end, Vector3 a, Vector3 b, Vector3 c, ref Vector3 hit)
    {
        Vector3 dir = end - origin;
        Vector3 edge1 = b - a;
        Vector3 edge2 = c - a;
        Vector3 p = Vector3.Cross(dir, edge2);
        float det = Vector3.Dot(edge1, p);
        if (det == 0.0f)
        {
            return false;
        }

        Vector3 s = origin - a;
        Vector3 q = Vector3.Cross(s, edge1);
        float u = Vector3.Dot(s, p) / det;
        float v = Vector3.Dot(dir, q) / det;
        float t = Vector3.Dot(edge2, q) / det;
        if (u < -1e-5f || v < -1e-5f || u + v > 1.00001f || t < 0.0f || t > 1.0f)
        {
            return false;
        }

        hit = origin + dir * t;
        return true;
    }
}
