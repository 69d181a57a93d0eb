/*
 * Circles a body around its parent's local Z axis, with the base art held at m_Distance along X
 * and extra randomly chosen models scattered in a thin ring. The extras spin about their own X
 * axis in step with the orbit. Every piece, including the base art, is hidden when the main camera
 * is closer than m_MinCamDist.
 */
using UnityEngine;
using System.Collections.Generic;

public class Orbital : WorldObject
{
    public float m_Distance = 1.5f;

    public float m_SpinSpeed = 1.0f;
    public float m_RotationAngle;
    public int m_NumExtras;
    public float m_ExtraMinRadius;
    public float m_ExtraMaxRadius;

    public float m_MinCamDist = 0.667f;
    
    public float m_PieceSpinRate = 10.0f;

    List<GameObject> m_Pieces;
    List<Quaternion> m_BaseRots;

    public override void Start()
    {
        base.Start();

        m_Pieces = new List<GameObject>();
        m_Pieces.Add(m_BaseArt);

        if (m_NumExtras > 0)
        {
            for (int ii = 0; ii < m_NumExtras; ++ii)
            {
                string path = Utils.RandomString(m_Data.m_ResourcePaths);
                GameObject temp = Instantiate(Resources.Load("Models/" + path)) as GameObject;
                m_Pieces.Add(temp);
                temp.transform.parent = transform;                

                // Get a random position
                Vector3 position = Random.insideUnitCircle;
                // Guards against normalizing a zero-length vector.
                if (position.sqrMagnitude < 0.0001f)
                {
                    position = Science.UnitX;
                }

                float distBlend = Random.Range(-1.0f, 1.0f);
                // Squaring while keeping the sign pulls values toward zero, so after remapping,
                // radii cluster mid-band: -1 gives 0, 0.5 gives 0.625 and 1 gives 1.
                distBlend *= Mathf.Abs(distBlend);
                distBlend = distBlend * 0.5f + 0.5f;
                
                // Put that position farther out
                position = position.normalized * Mathf.Lerp(m_ExtraMinRadius, m_ExtraMaxRadius, distBlend);

                position.z = Random.Range(-0.02f, 0.02f);

                temp.transform.localRotation = Random.rotation;
                temp.transform.localPosition = position;
            }
        }

        // Cache the base rotations of individual pieces
        m_BaseRots = new List<Quaternion>(m_Pieces.Count);
        // Index 0 is the base art, so m_BaseRots stays index-aligned with m_Pieces.
        for (int ii = 0; ii < m_Pieces.Count; ++ii)
        {
            m_BaseRots.Add(m_Pieces[ii].transform.localRotation);
        }
    }
    
    public override void Update()
    {
        m_BaseArt.transform.localPosition = Science.UnitX * m_Distance;

        m_RotationAngle += m_SpinSpeed * Time.deltaTime;
        // Keeps the angle within -180 to 180 so it can't grow without bound.
        if (m_RotationAngle > 180.0f)
        {
            m_RotationAngle -= 360.0f;
        }

        // Apply the overall rotation
        transform.localRotation = Quaternion.AngleAxis(m_RotationAngle, Science.UnitZ);

        // Apply additional spin to individual pieces
        if (m_PieceSpinRate != 0.0f)
        {
            // The spin angle is derived from the orbit angle, so at the wrap it jumps by 360 times
            // the rate; with the default 10 that is 3600°, a whole number of turns, so no jump is
            // visible.
            Quaternion rot = Quaternion.AngleAxis(m_RotationAngle * m_PieceSpinRate, Science.UnitX);

            // Starts at 1 so the base art keeps its own rotation.
            for (int ii = 1; ii < m_Pieces.Count; ++ii)
            {
                m_Pieces[ii].transform.localRotation = m_BaseRots[ii] * rot;
            }
        }

        // Turn off indiv pieces if close up
        for (int ii = 0; ii < m_Pieces.Count; ++ii)
        {
            float dist = Vector3.Distance(
                m_Pieces[ii].transform.position, Camera.main.transform.position);
            m_Pieces[ii].SetActive(m_MinCamDist < dist);
        }
    }
}
