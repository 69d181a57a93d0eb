/*
 * Empty behaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class TestScrollingPanel : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
