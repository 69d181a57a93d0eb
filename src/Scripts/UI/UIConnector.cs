/*
 * Draws a connector path from UI sprites. A working position starts at the origin; AddDot marks
 * it, and LineTo draws a bar to a new point and moves there. Reset destroys the sprites and
 * restarts at the origin. Create must be used, since it makes the list the other methods rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIConnector : MonoBehaviour
{
    List<UISprite> m_Elements;
    
    Vector3 m_WorkingPosition;
    int m_Depth;

    public static UIConnector Create(Transform parent)
    {
        UIWidget widg = Utils.LoadUIWidget(parent, "Connector");
        UIConnector conn = widg.gameObject.AddComponent<UIConnector>();
        conn.m_Elements = new List<UISprite>();
        conn.m_WorkingPosition = Vector3.zero;
        return conn;
    }

    /// <summary>
    /// Affects only sprites added after it is set; Reset keeps it.
    /// </summary>
    public int Depth
    {
        get { return m_Depth; }
        set { m_Depth = value; }
    }

    public void Reset()
    {
        // destroy elements
        for (int i=0; i<m_Elements.Count; ++i)
        {
            if (!m_Elements[i])
                continue;

            GameObject.Destroy( m_Elements[i].gameObject );
        }

        // reinit vars
        m_WorkingPosition = Vector3.zero;
        m_Elements = new List<UISprite>();
    }
    
    public void AddDot(Color color)
    {
        UISprite dot = Utils.LoadUISprite(transform);
        dot.transform.localPosition = m_WorkingPosition;
        dot.spriteName = AtlasCommonNames.WhiteCircle;
        dot.color = color;
        dot.width = dot.height = 8;
        dot.depth = m_Depth;
        m_Elements.Add(dot);
    }
    
    public void LineTo(Vector3 pos, Color color)
    {
        UISprite element = Utils.LoadUISprite(transform);
        element.spriteName = AtlasCommonNames.WhiteSquare;
        element.color = color;
        element.type = UIBasicSprite.Type.Sliced;
        // The bar is the rectangle spanning both points plus 2 pixels, so it reads as a line only
        // for horizontal or vertical steps. Example: (0,0) to (10,0) gives a bar centred at (5,0),
        // 12 wide and 2 high.
        element.transform.localPosition = Vector3.Lerp(m_WorkingPosition, pos, 0.5f);
        element.width = (int)Mathf.Abs(m_WorkingPosition.x-pos.x)+2;
        element.height = (int)Mathf.Abs(m_WorkingPosition.y-pos.y)+2;
        element.depth = m_Depth;
        m_Elements.Add(element);

        m_WorkingPosition = pos;
    }
}
