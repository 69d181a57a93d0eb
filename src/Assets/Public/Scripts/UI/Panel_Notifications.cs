/*
 * Keeps a static list of on-screen notification items and lays them out every frame. Each item's x
 * is pinned to a tweaked column, and its target height is its list index times the icon spacing,
 * so removing an item lets later ones move down a slot. New items spawn above the highest existing
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public class Panel_Notifications : MonoBehaviour
{
    private static Panel_Notifications s_Shared;

    private List<UINotificationItem> m_Items;

    //- FUNCTIONS --
    
    public static void AddItem(UINotificationItem item)
    {
        s_Shared.m_Items.Add(item);
    }

    public static void RemoveItem(UINotificationItem item)
    {
        s_Shared.m_Items.Remove(item);
    }

    public static Transform GetTransform()
    {
        return s_Shared.transform;
    }

    public static Vector3 GetSpawnLocation()
    {
        TweakGroup tg           = Tweak.GetGroup("UI Notifications Panel");
        Vector3 location        = Vector3.zero;
        location.x              = (float)tg["Icon X"];

        // The highest current item sets the base, and y starts at zero, so an empty list gives
        // just the intro height; items at 0 and 40 with an intro height of 60 give 100.
        for(int i = 0; i < s_Shared.m_Items.Count; i++)
        {
            UINotificationItem nitem = s_Shared.m_Items[i];
            location.y = Mathf.Max(location.y, nitem.transform.localPosition.y);
        }

        location.y += (float)tg["Intro Height"];

        return location;
    }

    //- MESSAGES --

    private void Awake()
    {
        s_Shared = this;
        m_Items = new List<UINotificationItem>();
    }

    private void Update()
    {
        TweakGroup tg = Tweak.GetGroup("UI Notifications Panel");

        for(int i = 0; i < m_Items.Count; i++)
        {
            UINotificationItem nitem    = m_Items[i];
            Vector3 pos                 = nitem.transform.localPosition;
            pos.x                       = (float)tg["Icon X"];
            nitem.transform.localPosition = pos;
            nitem.m_TargetHeight        = i * (int)tg["Icon Spacing"];
        }
    }
}
