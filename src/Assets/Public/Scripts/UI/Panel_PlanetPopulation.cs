/*
 * Shows the active planet's population count as a number beside an icon, on a background that
 * carries a tooltip. Start builds the widgets and lays them out from the UI Planet Population
 * tweak group, and Update rewrites the count each frame.
 */
using UnityEngine;

public class Panel_PlanetPopulation : MonoBehaviour
{
    public UISprite m_Background;
    public UISprite m_Icon;
    public UILabel  m_Text;

    // MESSAGES --

    public Panel_PlanetPopulation()
    {
    }

    private void Start()
    {
        m_Background    = Utils.LoadUIBackground(transform);
        m_Icon          = Utils.LoadUISprite(transform);
        m_Text          = Utils.LoadUITextCommon(transform);
        m_Background.gameObject.AddComponent<UIPlanetPopultionTooltipper>();
        m_Background.gameObject.AddComponent<BoxCollider>();
        m_Background.autoResizeBoxCollider = true;

        Layout();
    }

    public void Layout()
    {
        TweakGroup tg                       = Tweak.GetGroup("UI Planet Population");
        tg.Listen(gameObject, "Layout");

        m_Background.width                  = (int)tg["Background Width"];
        m_Background.height                 = (int)tg["Background Height"];
        m_Background.color                  = (Color)tg["Background Color"];
        m_Icon.width                        = (int)tg["Icon Size"];
        // The icon is kept square, with its height copied from the tweaked size.
        m_Icon.height                       = m_Icon.width;
        m_Icon.spriteName                   = (string)tg["Icon Name"];
        m_Text.alignment                    = NGUIText.Alignment.Left;

        m_Background.transform.localPosition    = (Vector3)tg["Background Pos"];
        m_Icon.transform.localPosition          = (Vector3)tg["Icon Pos"];
        m_Text.transform.localPosition          = (Vector3)tg["Text Pos"];
    }

    private void Update()
    {
        PlanetManager planet = GameController.GetActivePlanet();
        // With no active planet, the text keeps its last value.
        if(!planet)
            return;

        // The number shown is the count of entries that GetPeabs returns.
        m_Text.text = planet.GetPeabs().Count.ToString();
    }
}
