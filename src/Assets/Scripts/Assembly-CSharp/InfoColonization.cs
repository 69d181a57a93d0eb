/*
 * Drives the colonization mission panel in two modes. With no ship, the player picks resources and
 * a colonist count, and Okay spawns a colonization ship on the route with that manifest. With a
 * ship, the panel shows the ship's cargo against its requirements and writes the player's edits
 * back to the ship every frame. The Launch button is visible only while the ship reports it is
 * ready. Close destroys the floating frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoColonization : MonoBehaviour
{
    private FloatingFrame m_Frame;

    private PlanetManager m_HomePlanet;
    private PlanetManager m_TargetPlanet;
    private Ship m_Ship; //only passed if ship exists, will not exist when first defining mission

    private UILabel m_LabelMissionTitle;
    private UIShipmentTable m_ShipmentTable;
    private UILabel m_LabelPeabCount;
    private UIInput m_InputPeabCount;
    private UIButton m_Okay;
    private UIButton m_Cancel;
    private UIButton m_Launch;

    private UIWidget m_Padding;

    static public FloatingFrame Create(Ship ship, PlanetManager homePlanet, PlanetManager targetPlanet)
    {
        GameObject go = new GameObject("Info Colonization");
        Transform xform = go.transform;

        InfoColonization info = go.AddComponent<InfoColonization>();
        info.CreateElements(ship, homePlanet, targetPlanet);
        // Layout runs here before the frame exists, so the m_Frame guard in Layout skips the frame
        // relayout on this first pass.
        info.Layout();
        info.UpdateTargetInfo();

        FloatingFrame frame = FloatingFrame.Create(MenuController.View.WORLD, Localize.Text("Colonization Mission"), xform, UICamera.mainCamera.transform, true, true);
        info.m_Frame = frame;
        return frame;
    }

    public void CreateCoreElements()
    {
        Transform tx = this.transform;
        // Default request shown in the inputs, for example 25 iron and 500 food; for an existing
        // ship, UpdateTargetInfo replaces it with the ship's own requirements.
        List<ResourceCount> defaultMission = new List<ResourceCount>() {
            new ResourceCount(Resource.IRON, 25),
            new ResourceCount(Resource.ENERGY, 100),
            new ResourceCount(Resource.STONE, 100),
            new ResourceCount(Resource.WOOD, 100),
            new ResourceCount(Resource.FOOD, 500)
        };

        m_ShipmentTable = UIShipmentTable.Create(tx);
        m_ShipmentTable.ReadManifest(defaultMission);
        m_LabelMissionTitle = Utils.LoadUITextHeader(tx);
        m_LabelPeabCount = Utils.LoadUITextCommon(tx);
        m_InputPeabCount = Utils.LoadUIInputSmall(tx);

    }

    public void CreateElements(Ship ship, PlanetManager homePlanet, PlanetManager targetPlanet)
    {

        m_Ship = ship;

        m_HomePlanet = homePlanet;
        m_TargetPlanet = targetPlanet;

        //setup core elements
        CreateCoreElements();

        //setup client specific elements
        m_Padding = Utils.LoadUIWidget(transform, "Padding");
        m_Padding.width = m_Padding.height = 1;

        // Okay and Cancel are created only when defining a new mission, which is why Layout
        // null-checks them; an existing ship instead fills in its saved colonist count and current
        // cargo.
        if (m_Ship == null)
        {
            m_Okay = Utils.LoadUIButtonText(transform, this, "Okay", "OnOkay");
            m_Cancel = Utils.LoadUIButtonText(transform, this, "Cancel", "OnCancel");
            m_InputPeabCount.value = "5"; //initial Peab count.
        }
        else
        {
            m_InputPeabCount.value = ship.m_DesiredColonistCount.ToString();
            m_ShipmentTable.ReadInventory(ship.m_Inventory);
        }
        m_Launch = Utils.LoadUIButtonText(transform, this, "Launch", "OnLaunch");

        //base level labels/inputs etc.
        m_LabelMissionTitle.text = Localize.Text("Choose Resources For Colonization Mission");
        m_LabelPeabCount.alignment = NGUIText.Alignment.Right;
        m_LabelPeabCount.text = Localize.Text("Colonists");
        m_LabelPeabCount.width = 100;

        // Integer validation keeps the field numeric, but an empty value still fails TryParse,
        // which yields 0 colonists both here in Update and in OnOkay.
        m_InputPeabCount.validation = UIInput.Validation.Integer;
    }

    public void Layout()
    {
        var skin = Tweak.GetGroup("UI Info Colonization");
        skin.Listen(gameObject, "Layout");

        m_ShipmentTable.Layout();
        m_LabelMissionTitle.transform.localPosition = (Vector3)skin["Title Pos"];
        m_LabelPeabCount.transform.localPosition = (Vector3)skin["Label Peab Pos"];
        m_InputPeabCount.transform.localPosition = (Vector3)skin["Input Peab Pos"];
        m_ShipmentTable.transform.localPosition = (Vector3)skin["Shipment Pos"];
        if (m_Okay)
        {
            m_Okay.transform.localPosition = (Vector3)skin["Okay Pos"];
        }
        if (m_Cancel)
        {
            m_Cancel.transform.localPosition = (Vector3)skin["Cancel Pos"];
        }
        m_Launch.transform.localPosition = (Vector3)skin["Launch Pos"];
        m_Padding.transform.localPosition = (Vector3)skin["Padding Pos"];

        if(m_Frame)
        {
            m_Frame.Layout();
        }
    }

    public void UpdateTargetInfo()
    {
        if(m_Ship)
        {
            m_ShipmentTable.ReadManifest(m_Ship.m_MissionRequirements);

            //update resources too...
            m_ShipmentTable.ReadInventory(m_Ship.m_Inventory);
        }
    }
    
    public void Update()
    {
        if(m_Ship)
        {
            // The button is toggled and the panel relaid out only when readiness changes, not on
            // every frame.
            if(m_Launch.gameObject.activeSelf != m_Ship.ReadyToLaunch())
            {
                m_Launch.gameObject.SetActive(m_Ship.ReadyToLaunch());
                Layout();
            }

            // Pushes panel edits into the ship each frame: the requirements list is rebuilt from
            // the inputs, and the colonist count is parsed, becoming 0 if the text is not a
            // number.
            m_ShipmentTable.ReadInventory(m_Ship.m_Inventory);
            m_ShipmentTable.WriteManifest(ref m_Ship.m_MissionRequirements);
            int.TryParse(m_InputPeabCount.value, out m_Ship.m_DesiredColonistCount);
        }
        else
        {
            if(m_Launch.gameObject.activeSelf) m_Launch.gameObject.SetActive(false);
        }
    }

    private void Close()
    {
        if(m_Frame)
        {
            Destroy(m_Frame.gameObject);
            // Clearing the reference makes a second Close within the same frame a no-op.
            m_Frame = null;
        }
    }
    
    public void OnOkay()
    {
        // If a colonization ship already serves this route, Okay does nothing and the panel stays
        // open.
        Ship ship = GameController.FindShipRoute(m_HomePlanet, m_TargetPlanet, Ship.Type.COLONIZATION);
        if(ship)
        {
            return;
        }

        ship = GameController.SpawnShipOnRoute(m_HomePlanet, m_TargetPlanet, Ship.Type.COLONIZATION);
        m_ShipmentTable.WriteManifest(ref ship.m_MissionRequirements);

        if(!int.TryParse(m_InputPeabCount.value, out ship.m_DesiredColonistCount))
        {
            ship.m_DesiredColonistCount = 0;
        }

        Close();
    }

    public void OnCancel()
    {
        Close();
    }

    public void OnLaunch()
    {
        // Without a ship, Launch does nothing; Update also keeps the button hidden in that case.
        if(m_Ship)
        {
            m_Ship.LaunchMission();
            Close();
        }
    }
}
