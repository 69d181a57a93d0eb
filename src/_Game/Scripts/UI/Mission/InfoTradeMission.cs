/*
 * Builds a floating panel with two shipment tables for a trade route: one for goods going to the
 * target planet and one for goods coming back home. The mode depends on whether a ship is passed
 * in. With no ship, the panel plans a new route and offers Okay and Cancel. With a ship, it edits
 * that ship's manifests and offers a Storage button. For an existing ship, the tables are filled
 * once from its manifests at creation and then written back into the ship every frame, so edits
 * take effect at once. Okay spawns the ship, copies both tables into it and closes the panel.
 */
using UnityEngine;

public class InfoTradeMission : MonoBehaviour {
    private FloatingFrame m_Frame;
    private PlanetManager m_HomePlanet;
    private PlanetManager m_TargetPlanet;
    private Ship m_Ship;

    private UILabel m_LabelMissionThere;
    private UILabel m_LabelMissionBackAgain;
    private UIShipmentTable m_ShipmentTableThere;
    private UIShipmentTable m_ShipmentTableBackAgain;
    private UIButton m_Okay;
    private UIButton m_Cancel;
    private UIButton m_Storage;
    private UIWidget m_Padding;

    /// <summary>
    /// There is no twin lookup here, so every call builds a new panel.
    /// </summary>
    public static FloatingFrame Create(Ship ship, PlanetManager homePlanet, PlanetManager targetPlanet) {
        GameObject go = new GameObject("Info Trade Mission");
        Transform transform = go.transform;
        InfoTradeMission info = go.AddComponent<InfoTradeMission>();

        info.CreateElements(ship, homePlanet, targetPlanet);
        info.Layout();
        info.UpdateTargetInfo();

        FloatingFrame frame = FloatingFrame.Create(MenuController.View.WORLD, Localize.Text("Trade Mission"), transform, UICamera.mainCamera.transform, true, true);
        info.m_Frame = frame;
        return frame;
    }

    public void CreateElements(Ship ship, PlanetManager homePlanet, PlanetManager targetPlanet) {
        m_Ship = ship;
        m_HomePlanet = homePlanet;
        m_TargetPlanet = targetPlanet;

        Transform transform = this.transform;

        m_Padding = Utils.LoadUIWidget(transform, "Padding");
        m_Padding.width = 1;
        m_Padding.height = 1;

        m_ShipmentTableThere = UIShipmentTable.Create(transform);
        m_LabelMissionThere = Utils.LoadUITextCommon(transform);

        m_ShipmentTableBackAgain = UIShipmentTable.Create(transform);
        m_LabelMissionBackAgain = Utils.LoadUITextCommon(transform);

        // Each title names the planet that receives that shipment: the target planet for the
        // outbound table and the home planet for the return table.
        m_LabelMissionThere.text = Localize.Text("Shipment:") + " " + targetPlanet.m_PlanetName;
        m_LabelMissionBackAgain.text = Localize.Text("Shipment:") + " " + homePlanet.m_PlanetName;

        // Is this a new route to choose? Show the 'Okay' and 'Cancel' button
        if (m_Ship == null) {
            m_Okay = Utils.LoadUIButtonText(this.transform, this, "Okay", "OnOkay");
            m_Cancel = Utils.LoadUIButtonText(this.transform, this, "Cancel", "OnCancel");
        } else {
            // View the storage controls for this ship
            m_Storage = Utils.LoadUIButtonText(this.transform, this, "Storage", "OnStorage");
        }
    }

    public void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Trade Mission");
        tweak.Listen(this.gameObject, "Layout");

        m_ShipmentTableThere.Layout();
        m_ShipmentTableBackAgain.Layout();

        m_LabelMissionThere.transform.localPosition = (Vector3)tweak["Title There Pos"];
        m_LabelMissionBackAgain.transform.localPosition = (Vector3)tweak["Title Back Pos"];
        m_ShipmentTableThere.transform.localPosition = (Vector3)tweak["Shipment There Pos"];
        m_ShipmentTableBackAgain.transform.localPosition = (Vector3)tweak["Shipment Back Pos"];

        m_Padding.transform.localPosition = (Vector3)tweak["Padding Pos"];

        // Only one set of buttons exists in each mode, so each button is positioned only if it was
        // created.
        if (m_Storage) {
            m_Storage.transform.localPosition = (Vector3)tweak["Storage Pos"];
        }
        if (m_Okay) {
            m_Okay.transform.localPosition = (Vector3)tweak["Okay Pos"];
        }
        if (m_Cancel) {
            m_Cancel.transform.localPosition = (Vector3)tweak["Cancel Pos"];
        }

        if (m_Frame) {
            m_Frame.Layout();
        }
    }

    public void UpdateTargetInfo() {
        // For a new route there is no ship yet, so the tables are not filled from any manifest.
        if (m_Ship) {
            m_ShipmentTableThere.ReadManifest(m_Ship.m_ShipmentToRemotePlanet);
            m_ShipmentTableBackAgain.ReadManifest(m_Ship.m_ShipmentToHomePlanet);
        }
    }

    /// <summary>
    /// Runs every frame. Because the tables overwrite the ship's manifests through ref, the table
    /// contents replace any change made to those manifests elsewhere while the panel is open.
    /// </summary>
    public void Update() {
        if (m_Ship) {
            // Process manual input into ship
            m_ShipmentTableThere.WriteManifest(ref m_Ship.m_ShipmentToRemotePlanet);
            m_ShipmentTableBackAgain.WriteManifest(ref m_Ship.m_ShipmentToHomePlanet);
        }
    }

    private void Close() {
        // Destroys the frame's game object and clears the field, so a second Close does nothing.
        if (m_Frame) {
            GameObject.Destroy(m_Frame.gameObject);
            m_Frame = null;
        }
    }

    public void OnOkay() {
        // Just one trade mission at a time, to keep it simple... that is if we are creating a new one here
        Ship existing = GameController.FindShipRoute(m_HomePlanet, m_TargetPlanet, Ship.Type.TRADE);
        // If the route already has a trade ship, the click is ignored and the panel stays open.
        if (existing) {
            return;
        }

        Ship ship = GameController.SpawnShipOnRoute(m_HomePlanet, m_TargetPlanet, Ship.Type.TRADE);

        // Both manifests are copied from the tables into the newly spawned ship before the panel
        // closes.
        m_ShipmentTableThere.WriteManifest(ref ship.m_ShipmentToRemotePlanet);
        m_ShipmentTableBackAgain.WriteManifest(ref ship.m_ShipmentToHomePlanet);
        Close();
    }

    public void OnCancel() {
        Close();
    }

    public void OnStorage() {
        if (!m_Ship) {
            return;
        }

        // Opens a storage info panel that targets this ship.
        InfoBuilding.Create<InfoStorage>(m_Ship, "Storage");
    }
}
