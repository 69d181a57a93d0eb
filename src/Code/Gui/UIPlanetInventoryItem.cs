/*
 * Shows one resource of the active planet's inventory as an icon and a count. Create builds the
 * background, icon and label, colors the icon from the resource data and lays it out from tweak
 * values. Each InternalUpdate call reads the planet's total inventory and tracks the highest count
 * seen. NeedsDisplay uses that peak, so a row that once held stock still reports true at zero
 * until ResetForNewGame clears the peak and hides the object.
 */
using UnityEngine;

public class UIPlanetInventoryItem : MonoBehaviour
{
    //////////////
    // Sub-Vars //
    //////////////

    //Public

    /// <summary>
    /// The resource this info box covers.
    /// </summary>
    public Resource m_Resource;

    /// <summary>
    /// Panel background.
    /// </summary>
    public UISprite m_Background;

    /// <summary>
    /// The icon representing the resource we're covering.
    /// </summary>
    public UISprite m_Icon;

    /// <summary>
    /// The number of the resource currently held in our inventory.
    /// </summary>
    public UILabel m_Text;
    /// <summary>
    /// Last count read by InternalUpdate.
    /// </summary>
    public int m_Count;
    /// <summary>
    /// Highest count since the last ResetForNewGame.
    /// </summary>
    public int m_MaxSeen;


    /////////////
    // Methods //
    /////////////

    public static UIPlanetInventoryItem Create(Transform parent, Resource r)
    {
        //Create the basic framework
        UISprite background = Utils.LoadUIBackground(parent);
        UIPlanetInventoryItem inv = background.gameObject.AddComponent<UIPlanetInventoryItem>();
        inv.m_Background = background; 
        inv.m_Icon = Utils.LoadUISprite(background.transform);
        inv.m_Text = Utils.LoadUITextCommon(background.transform);
        inv.m_Resource = r;

        //Add a collider for OnTooltip()
        inv.m_Background.gameObject.AddComponent<BoxCollider>();
        // The collider follows the background's size, so the tooltip triggers anywhere over the
        // panel.
        inv.m_Background.autoResizeBoxCollider = true;

        //Assign the Icon
        ResourceData d = Data.GetResourceData(r);
        inv.m_Icon.color = d.m_IconColor;
        inv.m_Icon.spriteName = d.m_Icon;

        //Layout the shit correctly
        inv.Layout();

        return inv;
    }

    //
    //Layout the UI components
    //
    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("UI Planet Inventory Item");
        // Registers this object and the method name "Layout" with the tweak group.
        group.Listen(this.gameObject, "Layout");

        m_Background.width = (int)group["Background Width"];
        m_Background.height = (int)group["Background Height"];
        m_Background.color = (Color)group["Background Color"];
        m_Background.transform.localPosition = (Vector3)group["Background Pos"];

        m_Icon.width = (int)group["Icon Size"];
        m_Icon.height = m_Icon.width;
        m_Icon.transform.localPosition = (Vector3)group["Icon Pos"];

        m_Text.transform.localPosition = (Vector3)group["Text Pos"];
        m_Text.alignment = NGUIText.Alignment.Left;
    }

    public void InternalUpdate()
    {
        PlanetManager actPlanet = GameController.GetActivePlanet();

        // With no active planet both the count and the peak keep their earlier values.
        if (!actPlanet)
        {
            return;
        }

        //Update the information
        Inventory globalInv = actPlanet.GetTotalInventory();
        m_Count = globalInv.GetCountForType(m_Resource);
        // For example, counts of 5 and then 0 leave m_Count at 0 and m_MaxSeen at 5, so
        // NeedsDisplay stays true.
        m_MaxSeen = Mathf.Max(m_Count, m_MaxSeen);

        m_Text.text = m_Count.ToString();
    }

    public bool NeedsDisplay()
    {
        return m_Count > 0 || m_MaxSeen > 0;
    }

    public void ResetForNewGame()
    {
        // m_Count is left as is; the next InternalUpdate overwrites it.
        m_MaxSeen = 0;
        gameObject.SetActive(false);
    }


    /////////////
    // Inputs //
    ///////////

    public void OnTooltip(bool show)
    {
        if (show)
        {
            PlanetManager actPlanet = GameController.GetActivePlanet();

            if (!actPlanet)
            {
                // No tooltip is shown when no planet is active.
                return;
            }

            UITooltip.Show(actPlanet.DescribeGlobalYield(m_Resource));
        }
        else
        {
            UITooltip.Hide();
        }
    }

}
