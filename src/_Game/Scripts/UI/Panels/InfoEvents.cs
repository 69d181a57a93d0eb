/*
 * Keeps a static, shared log of recent event messages and shows it in a scrollable global panel.
 * LogEvent appends a message and drops the oldest one once the list is long. It then rebuilds one
 * preformatted string with a dashed separator after each entry. ClearLog empties both the list and
 * the string. Each open panel copies that string into its label every frame, so new events show up
 * without any call into the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoEventLog : MonoBehaviour {
    private UIScrollWindow m_ScrollWindow;
    private UILabel m_LabelNotes;

    /// <summary>
    /// Static, so the log survives panels being closed and reopened and is shared by every
    /// instance; the list is created on the first LogEvent.
    /// </summary>
    private static List<string> m_RecentEvents;
    private static string m_RecentEventsProcessed = string.Empty;

    public static void LogEvent(string text) {
        if (m_RecentEvents == null) {
            m_RecentEvents = new List<string>();
        }

        // The check runs before adding, so the list settles at 51 entries: at 51 the oldest is
        // removed, and the new message brings the count back to 51.
        if (m_RecentEvents.Count > 50) {
            m_RecentEvents.RemoveAt(0);
        }
        m_RecentEvents.Add(text);

        m_RecentEventsProcessed = string.Empty;
        // The whole string is rebuilt from every entry on each call, rather than appended to, so
        // it always matches the trimmed list.
        for (int i = 0; i < m_RecentEvents.Count; ++i) {
            m_RecentEventsProcessed += m_RecentEvents[i] + "\n--------------------------\n";
        }
    }

    public static void ClearLog() {
        m_RecentEvents = new List<string>();
        m_RecentEventsProcessed = string.Empty;
    }

    public static FloatingFrame Create() {
        FloatingFrame twin = FloatingFrame.FindTwin(MenuController.View.GLOBAL, MenuController.PanelType.EVENTS);
        if (twin) {
            return twin;
        }

        GameObject go = new GameObject("Info Event Log");

        InfoEventLog info = go.AddComponent<InfoEventLog>();
        info.CreateElements();
        info.Layout();

        FloatingFrame frame = FloatingFrame.Create(MenuController.View.GLOBAL, "EventLog", info.transform, UICamera.mainCamera.transform, true, true);
        frame.m_PanelType = MenuController.PanelType.EVENTS;

        TweakGroup tweak = Tweak.GetGroup("UI Info Event Log");
        tweak.Listen(frame.gameObject, "Layout");

        return frame;
    }

    private void CreateElements() {
        Transform transform = this.transform;
        m_ScrollWindow = Utils.LoadUIElement<UIScrollWindow>("ScrollWindow", this.transform);
        m_LabelNotes = Utils.LoadUITextCommon(m_ScrollWindow.m_Contents.transform);
    }

    private void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Event Log");
        tweak.Listen(this.gameObject, "Layout");

        int panelWidth = (int)tweak["Width"];
        int border = (int)tweak["Border"];
        int panelHeight = (int)tweak["Height"];

        // Position the scrollable window
        m_ScrollWindow.m_Widget.width = panelWidth + border;
        m_ScrollWindow.m_Widget.height = panelHeight;
        m_ScrollWindow.transform.localPosition = Vector3.zero;

        // Position and sizet he note text
        m_LabelNotes.width = panelWidth;
        m_LabelNotes.alignment = NGUIText.Alignment.Left;
        // ResizeHeight lets the label grow taller as the log grows, while its width stays fixed at
        // the panel width.
        m_LabelNotes.overflowMethod = UILabel.Overflow.ResizeHeight;
        m_LabelNotes.transform.localPosition = (Vector3)tweak["Text Pos"];

        // DontRequireReceiver keeps the broadcast from raising an error when no object in the
        // window handles UpdateAnchors.
        m_ScrollWindow.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    private void Update() {
        m_LabelNotes.text = m_RecentEventsProcessed;
    }
}
