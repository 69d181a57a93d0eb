/*
 * Builds a tooltip for the active planet's population: the total, then adults and children, plus a
 * red homeless line when there are more peabs than housing. Nothing is shown when no planet is
 * active.
 */
using UnityEngine;

public class UIPlanetPopultionTooltipper : MonoBehaviour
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

            int numAdults;
            int numChildren;
            actPlanet.GetPopulationByAge(out numAdults, out numChildren);

            string s = Localize.Text("Population: ");
            s += (numAdults + numChildren).ToString();

            // With nobody living there, only the "Population: 0" line appears.
            if (numAdults + numChildren > 0)
            {
                s += "\n" + numAdults + " " + Localize.Text("Adults");
                s += "\n" + numChildren + " " + Localize.Text("Children");

                int housing = actPlanet.GetTotalHousing();
                int pop = numAdults + numChildren;
                if (housing < pop)
                {
                    // [ff0000] is an NGUI color tag that makes the rest red; for example, 12 peabs
                    // and 10 housing give "2 Peabs are homeless!".
                    s += "\n\n[ff0000]" + (pop - housing) + " " + Localize.Text("Peabs are homeless!");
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
