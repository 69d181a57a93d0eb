using UnityEngine;

public class UILine : MonoBehaviour
{
    public Vector3 m_UserVec;
    public UISprite m_Dot1;
    public UISprite m_Dot2;
    public UISprite m_Line;

    /// <summary>
    /// Dot1 stays at the local origin. The line is built along local +Y and rotated toward
    /// pos2-pos1; this object's position is not changed.
    /// </summary>
    public void Stretch(Vector3 pos1, Vector3 pos2)
    {
        int dist = Mathf.RoundToInt(Vector3.Distance(pos1, pos2));

        // done if they are on top of one another
        if (dist <= 0)
        {
            m_Dot2.transform.localPosition = (Vector3.zero);
            m_Line.transform.localPosition = (Vector3.zero);
            m_Line.height = 0;
            return;
        }

        // move endpoint dot to opposite position
        m_Dot2.transform.localPosition = (Science.UnitY * (float)dist);
        
        // center pivot is a scaled up sprite centered at 0
        m_Line.transform.localPosition = (Science.UnitY * Mathf.Floor((float)dist*0.5f));
        
        // stretch along the height axis
        m_Line.height = dist;

        // (down * rot) == (pos2 - pos1).norm
        transform.localRotation = Quaternion.FromToRotation(Science.UnitY, (pos2-pos1).normalized);
    }

    public void SetDepth(int d)
    {
        m_Dot1.depth = d;
        m_Dot2.depth = d;
        m_Line.depth = d;
    }
}
