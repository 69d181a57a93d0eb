/*
 * Whenever m_ArtPath changes, loads that Resources prefab as a child at the local origin and
 * destroys the previous instance.
 */
using UnityEngine;
using System;

public class TestArtLoader : MonoBehaviour
{
    public string m_ArtPath;
    private string m_PrivateArtPath;
    private GameObject m_Art;

    void Start()
    {
        
    }
    
    void Update()
    {
        // no new if we're already loaded
        if (m_ArtPath == m_PrivateArtPath)
            return;

        // load it
        UnityEngine.Object artObj = Resources.Load(m_ArtPath);
        if (artObj)
        {
            // remove old
            if (m_Art)
                GameObject.Destroy(m_Art);

            // create and configure new art
            m_Art = GameObject.Instantiate(artObj) as GameObject;
            // Scale and rotation are captured before reparenting and restored after, so the
            // prefab's own values become its local ones under this parent.
            Vector3 scale = m_Art.transform.localScale;
            Quaternion rot = m_Art.transform.localRotation;
            m_Art.transform.parent = transform;
            m_Art.transform.localPosition = Vector3.zero;
            m_Art.transform.localScale = scale;
            m_Art.transform.localRotation = rot;

            // mark the load
            m_PrivateArtPath = m_ArtPath;
        }
    }
}
