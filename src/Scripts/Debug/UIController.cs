using UnityEngine;

// Places UI elements over the world: the root of the NGUI hierarchy and world-to-UI coordinates
public class UIController
{
    static UIController s_Shared = new UIController();

    public static UIController Shared()
    {
        return s_Shared;
    }

    public Transform GetRootTransform()
    {
        return UICamera.mainCamera.transform;
    }

    // NGUI coordinates are pixels from the centre of the screen
    public Vector3 WorldToUI(Vector3 w)
    {
        Vector3 v = Camera.main.WorldToScreenPoint(w);
        return new Vector3(v.x - Screen.width * 0.5f, v.y - Screen.height * 0.5f, 0.0f);
    }
}
