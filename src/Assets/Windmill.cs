using System.Collections.Generic;
using UnityEngine;

public class Windmill : Building
{
    private List<GameObject> m_Blades;
    private float m_BladeAngle;
    private float m_BladeSpeed;
    private bool m_ArtInited;

    private void Start()
    {
        // Randomze stating state
        m_BladeAngle = Random.Range(0.0f, 360.0f);

        // Do normal setup
        TweakGroup group = Tweak.GetGroup("Building - Windmill");
        m_BladeSpeed = (float)group["Blade Speed"];
        group.Listen(gameObject, "OnTweaked");
        m_Blades = new List<GameObject>();
    }

    public override void Update()
    {
        base.Update();

        // Delayed art initialization. For some reason Unity is not structuring
        // the children as expected in time for the start function.
        if (m_Art != null && !m_ArtInited)
        {
            for (int i = 0; i < m_Art.transform.childCount; i++)
            {
                GameObject childGO = m_Art.transform.GetChild(i).gameObject;
                if (childGO.name.Contains("Cylinder"))
                {
                    m_Blades.Add(childGO);
                }
            }
            // Blades are collected only once; children added later are never picked up.
            m_ArtInited = true;
        }

        // Prep blade delta and skip on full spin
        m_BladeAngle += m_BladeSpeed * Time.deltaTime;
        // Wrap so the angle stays below 360 and keeps float precision; a negative speed yields
        // values down to -360, which rotate the same.
        m_BladeAngle %= 360.0f;
        Quaternion delta = Quaternion.AngleAxis(m_BladeAngle, Science.UnitX);

        // Iterate over blades
        for (int i = 0; i < m_Blades.Count; i++)
        {
            GameObject child = m_Blades[i];
            // Replaces each blade's local rotation outright, so every blade shares one angle.
            child.transform.localRotation = delta;
        }
    }

    public void OnTweaked()
    {
        TweakGroup group = Tweak.GetGroup("Building - Windmill");
        m_BladeSpeed = (float)group["Blade Speed"];
    }
}
