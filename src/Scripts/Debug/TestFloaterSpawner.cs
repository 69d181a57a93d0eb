/*
 * Counts down a timer and, every RespawnTime seconds, shows a "+1!" UI floater at this object's
 * position plus SpawnVector, in the tweaked color.
 */
using UnityEngine;

public class TestFloaterSpawner : MonoBehaviour
{
    public float m_SpawnTimer;

    void Update()
    {
        TweakGroup tweaks = Tweak.GetGroup("TestFloater");
        m_SpawnTimer -= Time.deltaTime;
        if (m_SpawnTimer <= 0.0f)
        {
            // Adding rather than resetting carries the frame's overshoot into the next interval.
            m_SpawnTimer += (float)tweaks["RespawnTime"];

            // floater
            UI_Floater floater = UI_Floater.Create(UIController.Shared().GetRootTransform(), "+1!");
            floater.transform.localPosition = UIController.Shared().WorldToUI(transform.position + (Vector3)tweaks["SpawnVector"]);
            floater.color = tweaks["Color"];
        }
    }
}
