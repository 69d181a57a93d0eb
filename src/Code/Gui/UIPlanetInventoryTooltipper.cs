/*
 * Builds a tooltip for the active planet's storage: used/max capacity, then one line for each
 * resource with a positive count. Nothing is shown when no planet is active.
 */
using UnityEngine;

public class UIPlanetInventoryTooltipper : MonoBehaviour
{
    public void OnTooltip(bool show)
    {
        if (show)
        {
            PlanetManager actPlanet = GameController.GetActivePlanet();

            if (!actPlanet)
            {
                return;
            }

            Inventory globalInv = actPlanet.GetTotalInventory();

            string s = Localize.Text("Planet Storage: ");
            s += globalInv.m_CurSize.ToString() + "/" + globalInv.m_MaxSize.ToString() + "\n\n";

            for (int i = 0; i < globalInv.m_Resources.Count; i++)
            {
                // Resources with a zero count are left out of the list.
                if (globalInv.m_Resources[i].m_Count > 0)
                {
                    s += globalInv.m_Resources[i].AsString() + '\n';
                }
            }

            UITooltip.Show(s);
        }
        else
        {
            UITooltip.Hide();
        }
    }
}
