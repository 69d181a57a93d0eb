/*
 * Building that opens the InfoObservatory panel, titled "Observatory", when its info is shown.
 */
using UnityEngine;

public class Observatory : Building {

    public Observatory() {
    }

    public override void ShowInfo() {
        InfoBuilding.Create<InfoObservatory>(this, "Observatory");
    }

}
