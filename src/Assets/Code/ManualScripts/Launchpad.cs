/*
 * Launchpad that shows its active ship's info when selected, and nothing when it has no ship.
 */
using UnityEngine;

public class Launchpad : Building {

    public Ship m_ActiveShip;

    public Launchpad() {
    }

    public override void ShowInfo() {
        if (m_ActiveShip) {
            m_ActiveShip.ShowInfo();
        }
    }

}
