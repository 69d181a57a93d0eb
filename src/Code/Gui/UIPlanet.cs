/*
 * Keeps a map marker in step with one PlanetManager. MatchPosition turns the planet's ocean height
 * and world position into sprite size, highlight ring, collider radius and local position. Update
 * recolors the marker from the planet's map color, fills the ring while hovered and shows the peab
 * count. Clicks open an info panel, and a double-click makes the planet active and centers the
 * space view on it. A drag calls Panel_Space in order: StartRoute, then SetHoverDestination while
 * moving, then FinishRoute on release.
 */
using UnityEngine;

public class UIPlanet : MonoBehaviour
{
    ////////////////
    // Inner Vars //
    ////////////////


    //Public
    public UISprite m_Sprite;
    public UISprite m_Hilight;
    public UILabel m_LabelPopulation;
    public SphereCollider m_Collider;
    public PlanetManager m_Planet;
    public bool m_Hovering;


    /////////////
    // Methods //
    /////////////


    public void MatchPosition(float planetSizeScale, float planetPositionScale)
    {
        // With no planet attached nothing is resized, so the marker keeps its previous size and
        // position.
        if (!m_Planet)
        {
            return;
        }
        m_Sprite.height = m_Sprite.width = (int)(m_Planet.m_OceanHeight * planetSizeScale);
        // The ring is 4 pixels wider than the sprite; for example, ocean height 10 at scale 3
        // gives sprite 30, ring 34 and collider radius 15. The int cast truncates, so 10 at scale
        // 3.3 gives 33.
        m_Hilight.height = m_Hilight.width = m_Sprite.width + 4;
        transform.localPosition = m_Planet.transform.position * planetPositionScale;
        m_Collider.radius = m_Sprite.width * 0.5f;
    }

    public void Update()
    {
        if (m_Planet && m_Planet.m_PlanetData != null)
        {
            m_Sprite.color = m_Planet.m_PlanetData.m_MapColor;
        }

        if (m_Hovering)
        {
            // Science.Delt steps fillAmount toward 1 by 4 times the unscaled frame time, so the
            // ring still animates when timeScale is zero.
            m_Hilight.fillAmount = Science.Delt(m_Hilight.fillAmount, 1, 4 * Time.unscaledDeltaTime);
        }
        else
        {
            m_Hilight.fillAmount = 0;
        }

        //Population Label
        if (m_LabelPopulation)
        {
            int p = m_Planet.GetPeabs().Count;
            // An empty string rather than "0" keeps unpopulated planets free of a number.
            m_LabelPopulation.text = p > 0 ? p.ToString() : "";
        }
    }

    /// <summary>
    /// Reset all visually important values to their pristine values. Used to clean out a planet after the player destroys it.
    /// </summary>
    public void Reset()
    {
        m_Hovering = false;
        m_Hilight.fillAmount = 0;
    }

    /// <summary>
    /// Set the depth of the background, highlighter and label.
    /// </summary>
    public void SetDepth(int d)
    {
        m_Sprite.depth = d;
        // This puts the ring below the circle and the population label above it.
        m_Hilight.depth = d - 1;
        m_LabelPopulation.depth = d + 1;
    }


    ////////////
    // Inputs //
    ////////////


    public void OnHover(bool isOver)
    {
        m_Hovering = isOver;
    }

    public void OnClick()
    {
        InfoPlanet.Create(m_Planet, this);
    }

    public void OnDoubleClick()
    {
        GameController.SetActivePlanet(m_Planet);

        Panel_Space.CenterOnPosition(this.transform.localPosition);
        Panel_Space.RequestWorldView();
    }

    public void OnDragStart()
    {
        Panel_Space.StartRoute(this);
    }

    public void OnDrag()
    {
        if (UICamera.currentTouch.current)
        {
            GameObject go = UICamera.currentTouch.current;

            if (go)
            {
                // GetComponent returns null when the object under the pointer isn't a planet,
                // which clears the hover destination.
                Panel_Space.SetHoverDestination(go.GetComponent<UIPlanet>());
            }
        }
        else
        {
            Panel_Space.SetHoverDestination(null);
        }
    }

    public void OnDragEnd()
    {
        UIPlanet p = null;
        GameObject go = UICamera.currentTouch.current;

        if (go)
        {
            p = go.GetComponent<UIPlanet>();
        }

        // FinishRoute gets null when the drag ends over nothing or over something that isn't a
        // planet.
        Panel_Space.FinishRoute(p);
    }

    public void OnTooltip(bool show)
    {
        if (show)
        {
            UITooltip.Show(Localize.Text("Planet") + " " + m_Planet.m_PlanetName+ "\n" + Localize.Text("Double click to view"));
        }
        else
        {
            UITooltip.Hide();
        }
    }
}
