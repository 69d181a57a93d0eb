/*
 * Moves a projectile in the planet's local space from its start toward the target's current
 * position, over a flight time set by distance and speed. It lifts the projectile outward from the
 * planet centre on a parabola, then damages the target if the factions are hostile.
 */
using UnityEngine;

// The Fort's projectile: flies in a gravity arc from the fort to its target and hurts it on arrival
public class Arrow : MonoBehaviour
{
    private Vector3 m_Start;
    private Creature.Faction m_Faction;
    private Creature m_Target;
    private float m_Damage;
    private float m_FlightTime;
    private float m_ArcHeight;
    private float m_Param;

    public static void Create(PlanetManager planet, Vector3 pos, Creature.Faction faction, Creature target, float damage, float speed, float gravity)
    {
        GameObject obj = new GameObject("Arrow");
        obj.transform.parent = planet.transform;
        obj.transform.localPosition = pos;

        Arrow arrow = obj.AddComponent<Arrow>();
        arrow.m_Start = pos;
        arrow.m_Faction = faction;
        arrow.m_Target = target;
        arrow.m_Damage = damage;
        // Distance 10 at speed 5 gives 2 s; with gravity 9.8 the arc peaks at 9.8·4/8 = 4.9 units.
        arrow.m_FlightTime = Vector3.Distance(pos, target.transform.localPosition) / speed;
        arrow.m_ArcHeight = gravity * arrow.m_FlightTime * arrow.m_FlightTime / 8.0f; // top of a throw that falls back in that time

        AudioController.PlayAudio(AudioController.e_ArrowShooting);
    }

    void Update()
    {
        // A target destroyed in flight removes the arrow with no impact sound or damage.
        if (!m_Target)
        {
            Destroy(gameObject);
            return;
        }

        m_Param = Mathf.Min(1.0f, m_Param + Time.deltaTime / m_FlightTime);
        Vector3 pos = Vector3.Lerp(m_Start, m_Target.transform.localPosition, m_Param);
        // 4·h·p·(1−p) is 0 at both ends and h at p = 0.5; pos.normalized points away from the
        // planet centre.
        transform.localPosition = pos + pos.normalized * (m_ArcHeight * 4.0f * m_Param * (1.0f - m_Param));

        if (m_Param >= 1.0f)
        {
            if (Creature.AreFactionsHostile(m_Faction, m_Target.m_Faction))
            {
                m_Target.TakeDamage(m_Damage, m_Start);
            }
            AudioController.PlayAudio(AudioController.e_ArrowImpact);
            Destroy(gameObject);
        }
    }
}
