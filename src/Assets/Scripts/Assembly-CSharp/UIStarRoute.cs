/*
 * Draws a route between two planet markers as a stretched sprite. It follows the planets each
 * frame, brightens while hovered and opens the route ship's info on click.
 */
using UnityEngine;

public class UIStarRoute : MonoBehaviour
{
    public UISprite m_Sprite;
    public UIPlanet m_PlanetA;
    public UIPlanet m_PlanetB;
    public bool m_Hovering;
    public Ship m_Ship;

    void Update()
    {
        if(m_PlanetA && m_PlanetB)
        {
            SetPosition(m_PlanetA.transform.localPosition, m_PlanetB.transform.localPosition);
            m_Sprite.color = m_Hovering ? Color.white : Color.grey;
        }
    }

    public void OnHover(bool isOver)
    {
        m_Hovering = isOver;
    }

    public void OnClick()
    {
        if(m_Ship)
        {
            m_Ship.ShowInfo();
        }
    }

    /// <summary>
    /// Centres the sprite between the points, rotates it from the x axis toward b, and sets its
    /// width to the distance: a (0,0) and b (30,40) give centre (15,20) and width 50.
    /// </summary>
    public void SetPosition(Vector3 a, Vector3 b)
    {
        transform.localPosition = Vector3.Lerp(a, b, 0.5f);
        transform.localRotation = Quaternion.FromToRotation(Science.UnitX, (b-a).normalized);
        m_Sprite.width = (int)(b - a).magnitude;
    }
}
