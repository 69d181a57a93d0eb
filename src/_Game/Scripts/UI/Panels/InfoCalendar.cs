/*
 * Shows a single global calendar panel with two left-aligned labels: the season and year, and a
 * word describing the active planet's temperature. Create returns the calendar panel that is
 * already open, if there is one. Otherwise it builds and lays out the labels and wraps them in a
 * floating frame. Update rebuilds both texts every frame from GameController.
 */
using UnityEngine;

public class InfoCalendar : MonoBehaviour {
    private UILabel m_LabelTime;
    private UILabel m_LabelTemperature;

    public static FloatingFrame Create() {
        FloatingFrame twin = FloatingFrame.FindTwin(MenuController.View.GLOBAL, MenuController.PanelType.CALENDAR);
        if (twin) {
            return twin;
        }

        GameObject go = new GameObject("Info Calendar");

        InfoCalendar info = go.AddComponent<InfoCalendar>();
        info.CreateElements();
        info.Layout();

        FloatingFrame frame = FloatingFrame.Create(MenuController.View.GLOBAL, "Calendar", info.transform, UICamera.mainCamera.transform, true, true);
        frame.m_PanelType = MenuController.PanelType.CALENDAR;

        TweakGroup tweak = Tweak.GetGroup("UI Info Calendar");
        tweak.Listen(frame.gameObject, "Layout");

        return frame;
    }

    private void CreateElements() {
        Transform transform = this.transform;
        m_LabelTime = Utils.LoadUITextCommon(this.transform);
        m_LabelTemperature = Utils.LoadUITextCommon(this.transform);
    }

    private void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Calendar");
        tweak.Listen(this.gameObject, "Layout");

        Vector3 posTime = (Vector3)tweak["Pos Time"];
        Vector3 posTemp = (Vector3)tweak["Pos Temp"];
        int width = (int)tweak["Width"];

        m_LabelTime.alignment = NGUIText.Alignment.Left;
        m_LabelTemperature.alignment = NGUIText.Alignment.Left;

        m_LabelTime.transform.localPosition = posTime;
        m_LabelTemperature.transform.localPosition = posTemp;

        m_LabelTime.width = width;
        m_LabelTemperature.width = width;
    }

    private void Update() {
        // The text reads as "season, Year N", with the season name and the word Year localized.
        string calendarName = GameController.GetSeasonName(GameController.GetSeasonValue());
        calendarName += ", " + Localize.Text("Year") + " ";
        calendarName += GameController.GetYear().ToString();

        m_LabelTime.text = calendarName;

        PlanetManager active = GameController.GetActivePlanet();
        // Without an active planet the temperature label is blanked.
        if (active == null) {
            m_LabelTemperature.text = string.Empty;
        } else {
            float temp = active.GetTemperature();

            string text;
            // Bands: -0.333 to 0.333 inclusive is Comfortable, strictly between -1 and -0.333 is
            // Cold, and strictly between 0.333 and 1 is Hot. Values of -1 or lower are Freezing,
            // and anything else, such as 1.0 or above, is Sweltering. For example, 0.5 reads Hot
            // and -1.2 reads Freezing.
            if (temp >= -0.333f && temp <= 0.333f) {
                text = Localize.Text("Comfortable");
            } else if (temp > -1f && temp < -0.333f) {
                text = Localize.Text("Cold");
            } else if (temp > 0.333f && temp < 1f) {
                text = Localize.Text("Hot");
            } else if (temp <= -1f) {
                text = Localize.Text("Freezing");
            } else {
                text = Localize.Text("Sweltering");
            }

            m_LabelTemperature.text = text;
        }
    }
}
