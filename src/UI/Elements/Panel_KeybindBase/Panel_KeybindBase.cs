/*
 * Holds a grid reference and a Create helper that loads the KeybindBase prefab under a parent.
 */
using UnityEngine;

public class Panel_KeybindBase : MonoBehaviour
{
	public UIGrid m_Grid;
	
	public static Panel_KeybindBase Create(Transform parent)
	{
		return Utils.LoadPrefab<Panel_KeybindBase>("UI/Elements/KeybindBase", parent);
	}

}
