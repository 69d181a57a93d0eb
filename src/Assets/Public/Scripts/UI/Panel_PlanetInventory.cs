/*
 * Shows the active planet's inventory as one item per Resource value, plus a fullness bar that
 * carries a tooltip. Every frame the bar and the items are repositioned from tweak values, so the
 * layout follows tweak changes without a rebuild. Items that report nothing to display are hidden,
 * and the rest are packed one Step apart from Start Pos.
 */
using UnityEngine;
using System.Collections.Generic;

public class Panel_PlanetInventory : MonoBehaviour
{
    private List<UIPlanetInventoryItem> m_Items;
    private UIProgressBar               m_FullnessBar;
    private UISprite                    m_FullnessSprite;

    // CONSTRUCTOR --

    public Panel_PlanetInventory()
    {
    }

    // MESSAGES --

    private void Start()
    {
        m_Items     = new List<UIPlanetInventoryItem>((int)Resource.COUNT);

        for(int r = 0; r < (int)Resource.COUNT; r++)
        {
            UIPlanetInventoryItem item = UIPlanetInventoryItem.Create(transform, (Resource)r);
            m_Items.Add(item);
        }

        m_FullnessBar = Utils.LoadUIProgressBar(transform);

        m_FullnessBar.gameObject.AddComponent<UIPlanetInventoryTooltipper>();
        // The collider follows the sprite's size once autoResizeBoxCollider is set below.
        m_FullnessBar.gameObject.AddComponent<BoxCollider>();
        m_FullnessSprite = m_FullnessBar.GetComponent<UISprite>();
        m_FullnessSprite.autoResizeBoxCollider = true;
    }

    private void Update()
    {
        TweakGroup tg       = Tweak.GetGroup("UI Planet Inventory");

        // fullness bar
        m_FullnessBar.transform.localPosition = (Vector3)tg["Fullness Pos"];
        m_FullnessSprite.width = (int)tg["Fullness Width"];

        PlanetManager planet = GameController.GetActivePlanet();
        if(planet)
        {
            Inventory inventory = planet.GetTotalInventory();

            // A zero capacity would divide by zero, so the bar is hidden instead; 30 of 120 gives
            // 0.25. With no active planet, the bar keeps its last value and visibility.
            if(inventory.m_MaxSize > 0)
            {
                m_FullnessBar.value = (float)inventory.m_CurSize / (float)inventory.m_MaxSize;
                m_FullnessBar.gameObject.SetActive(true);
            }
            else
            {
                m_FullnessBar.gameObject.SetActive(false);
            }
        }

        Vector3 cury = (Vector3)tg["Start Pos"];

        for(int i = 0; i < m_Items.Count; i++)
        {
            UIPlanetInventoryItem item = m_Items[i];
            item.InternalUpdate();

            // Hidden items do not advance cury, so the visible items sit in consecutive slots with
            // no gaps.
            if(!item.NeedsDisplay())
            {
                // Active state is changed only when it differs from the wanted one.
                if(item.gameObject.activeSelf)
                    item.gameObject.SetActive(false);
                
                continue;
            }

            if(!item.gameObject.activeSelf)
                item.gameObject.SetActive(true);

            item.transform.localPosition = cury;

            cury += (Vector3)tg["Step"];            
        }
    }
}
