/*
 * Each frame, spins its object about m_SpinVector at m_SpinSpeed degrees per second and passes
 * that same frame rotation to BackgroundController.
 */
using UnityEngine;

public class SimpleSpinner : MonoBehaviour
{
    public Vector3 m_SpinVector;
    public float m_SpinSpeed;

    void Start()
    {
        
    }
    
    void Update()
    {
        if (m_SpinSpeed != 0.0f && m_SpinVector.magnitude > 0.0f)
        {
            Quaternion spinTarget = Quaternion.AngleAxis(m_SpinSpeed*Time.deltaTime, m_SpinVector.normalized);
            transform.localRotation = spinTarget * transform.localRotation;
            BackgroundController.ApplyRotation(spinTarget);
        }
    }
}
