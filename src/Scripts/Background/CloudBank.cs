/*
 * Builds a sphere of cloud objects around its own origin and animates their size from a texture.
 * Generate creates the host object and loads the cloud map. Start then calls SpawnElements, which
 * lays out rings of cloud prefabs by latitude, each starting at zero scale. Every Update spins the
 * whole bank about Y, scrolls a texture offset, and eases each cloud's scale toward a target read
 * from the map's red channel. Update relies on m_Elements keeping the ring order and per-ring
 * counts that SpawnElements produced.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CloudBank : WorldObject
{
    public Texture2D m_CloudMap;

    /// <summary>
    /// One inner list per ring, from the top latitude down, each in order of increasing longitude;
    /// Update rebuilds each cloud's texture coordinates from these two indices.
    /// </summary>
    List<List<Element>> m_Elements;

    float m_ScrollY;
    float m_Angle;

    public static void Generate(Transform parent)
    {
        // create game object
        GameObject cloudBankObj = new GameObject("CloudBank");
        cloudBankObj.transform.parent = parent;
        cloudBankObj.transform.localPosition = Vector3.zero;
        cloudBankObj.transform.localScale = Science.OneVec;
        cloudBankObj.transform.localRotation = Quaternion.identity;

        // add and configure
        CloudBank cloudBank = cloudBankObj.AddComponent<CloudBank>();
        // The map is assigned only here, so a CloudBank added any other way needs m_CloudMap set
        // before Update samples it.
        cloudBank.m_CloudMap = Resources.Load<Texture2D>("Textures/CloudSource2");
    }

    public override void Start()
    {
        base.Start();

        SpawnElements();
    }

    public void SpawnElements()
    {
        // verify cloud exists
        UnityEngine.Object cloudObj = Resources.Load("WorldObjects/CloudCube");
        // Without the prefab nothing is spawned, and m_Elements keeps its previous contents.
        if (!cloudObj)
            return;

        // get tweaks
        TweakGroup tweaks = Tweak.GetGroup("World Object - Clouds");
        // Registers this method's name with the tweak group; each call rebuilds every cloud.
        tweaks.Listen(gameObject, "SpawnElements");

        // clear any existing
        DestroyElements();

        // create spherical grid-based clouds
        float height = tweaks["Height"];
        float maxElev = tweaks["Max Elevation"];
        float spacing = tweaks["Spacing"];
        float jitter = tweaks["Random Jitter"];
        // Ring count is the arc from +maxElev to -maxElev on a sphere of radius height, divided by
        // spacing, with a minimum of 1. Example: height 10, maxElev 30 and spacing 2 give 10 *
        // 1.047 / 2 = 5.2, so 5 rings at 30, 15, 0, -15 and -30 degrees.
        int rings = Mathf.Max( 1, (int)(height * (Mathf.Deg2Rad * maxElev * 2.0f) / spacing) );
        m_Elements = new List<List<Element>>(rings);

        var circlePos = new Vector3();
        for (int r=0; r<rings; ++r)
        {
            // base circle center, angle from elevation
            float rlat = Mathf.Lerp(maxElev, -maxElev, (float)r / (float)Mathf.Max(1, rings-1));
            float circleRadius = height * Mathf.Cos(rlat*Mathf.Deg2Rad);
            float circumference = circleRadius * 2.0f * Mathf.PI;
            // Clouds fill the ring's circumference at the given spacing. With height 10 and
            // spacing 2, the equator ring gets floor(62.8 / 2) = 31 and the 30-degree rings get
            // floor(54.4 / 2) = 27.
            int elements = Mathf.FloorToInt(circumference / spacing);
            var ring = new List<Element>(elements);

            // repeat angle
            float rnorm = (float)r / (float)Mathf.Max(1, rings - 1);
            float lat = Mathf.Lerp(maxElev, -maxElev, rnorm) * Mathf.Deg2Rad;
            circlePos.y = Mathf.Sin(lat);
            float ringRad = Mathf.Sqrt( 1.0f - circlePos.y*circlePos.y );

            for (int e=0; e<elements; ++e)
            {
                // azimuth angle
                float enorm = (float)e / (float)elements;
                float lon = 2.0f * Mathf.PI * enorm;
                circlePos.x = Mathf.Cos(lon) * ringRad;
                circlePos.z = Mathf.Sin(lon) * ringRad;

                // create cloud
                Element ele = new Element();
                ele.m_Cloud = GameObject.Instantiate(cloudObj) as GameObject;
                ele.m_Cloud.transform.parent = transform;
                ele.m_Cloud.transform.localScale = Vector3.zero;
                // Up points outward along the sphere normal, and forward points along the ring's
                // tangent.
                ele.m_Cloud.transform.localRotation = Quaternion.LookRotation(Vector3.Cross(circlePos, Science.UnitY).normalized, circlePos);

                // position it with jitter (cloud in on sphere surface)
                Vector3 pos = circlePos * height + UnityEngine.Random.onUnitSphere * jitter;
                ele.m_Cloud.transform.localPosition = pos;

                // add to list
                ring.Add(ele);
            }

            m_Elements.Add(ring);
        }

        // finish
        transform.localRotation = Quaternion.identity;
    }
    
    public override void Update()
    {
        base.Update();

        if (m_Elements == null)
            return;

        // get tweaks
        TweakGroup tweaks = Tweak.GetGroup("World Object - Clouds");
        float height = tweaks["Height"];
        float maxElev = tweaks["Max Elevation"];
        float growUp=tweaks["Rate Growth"], growDown=tweaks["Rate Shrink"];
        float maxScale = tweaks["Max Scale"];
        float driftSpeed = tweaks["Rate Drift"];
        float colorMin = tweaks["Color Min"], colorMax=tweaks["Color Max"];
        float texScaleU = tweaks["Tex Scale U"], texScaleV=tweaks["Tex Scale V"];
        float scrollSpeed = tweaks["Tex Scroll Speed"];
        float spinSpeed = tweaks["Spin Speed"];

        // advance scroll
        m_Angle = Mathf.Repeat(m_Angle + spinSpeed*Time.deltaTime, 360.0f);
        m_ScrollY = Mathf.Repeat(m_ScrollY + scrollSpeed*Time.deltaTime, 1.0f);

        // Rotating the parent turns every cloud together; cloud positions themselves never change
        // here.
        transform.localRotation = Quaternion.AngleAxis(m_Angle, Science.UnitY);

        // adjust clouds by rings
        var circlePos = new Vector3();
        for (int r=0; r<m_Elements.Count; ++r)
        {
            List<Element> ring = m_Elements[r];

            // base circle center, angle from elevation
            float rnorm = (float)r / (float)Mathf.Max(1, m_Elements.Count - 1);
            float lat = Mathf.Lerp(maxElev, -maxElev, rnorm) * Mathf.Deg2Rad;
            circlePos.y = Mathf.Sin(lat);
            float ringRad = Mathf.Sqrt( 1.0f - circlePos.y*circlePos.y );

            // update clouds
            for (int e=0; e<ring.Count; ++e)
            {
                // azimuth angle
                float enorm = (float)e / (float)ring.Count;
                float lon = 2.0f * Mathf.PI * enorm;
                circlePos.x = Mathf.Cos(lon) * ringRad;
                circlePos.z = Mathf.Sin(lon) * ringRad;

                // sample texture
                Element ele = ring[e];
                // U wraps texScaleU times around the ring and slides with m_ScrollY, so map
                // features drift around the sphere; V runs from 0 at the top ring to texScaleV at
                // the bottom.
                float u = enorm*texScaleU + m_ScrollY;
                float v = rnorm * texScaleV;
                Color c = m_CloudMap.GetPixelBilinear(u, v);
                // Red maps linearly from Color Min to Color Max onto 0..1. Example: Min 0.4, Max
                // 0.8 and red 0.6 give 0.5, so with Max Scale 2 the target radius is 1.
                float clouded = Mathf.Clamp01( Mathf.InverseLerp(colorMin, colorMax, c.r) );
                ele.m_TargetRadius = clouded * maxScale;
                // Growth and shrinking use separate rates, chosen by whether the cloud is below
                // its target.
                float radRate = (ele.m_Radius < ele.m_TargetRadius)? growUp : growDown;
                ele.m_Radius = Science.Delt(ele.m_Radius, ele.m_TargetRadius, Time.deltaTime * radRate);
                
                // set transform cloudiness
                if (ele.m_Cloud)
                    ele.m_Cloud.transform.localScale = Science.OneVec * ele.m_Radius;
            }
        }
    }

    /// <summary>
    /// Destroys each cloud object and nulls its reference but leaves the ring lists; SpawnElements
    /// replaces the whole list afterwards.
    /// </summary>
    void DestroyElements()
    {
        if (m_Elements == null)
            return;

        // destroy clouds
        for (int i=0; i<m_Elements.Count; ++i)
        {
            List<Element> ring = m_Elements[i];
            for (int j=0; j<ring.Count; ++j)
            {
                if (ring[j].m_Cloud)
                {
                    GameObject.Destroy(ring[j].m_Cloud);
                    ring[j].m_Cloud = null;
                }
            }
        }
    }

    class Element
    {
        public GameObject m_Cloud;
        public float m_Radius;
        public float m_TargetRadius;
    }
}
