/*
 * Builds a world-space floating info frame for a building and refreshes it every frame. Subclasses
 * fill in the virtual element, layout, colour and refresh steps. The frame is destroyed once the
 * building is gone.
 */
using UnityEngine;

public class InfoBuilding : MonoBehaviour
{
    public Building m_Target;
    public FloatingFrame m_Frame;

    static public FloatingFrame Create<T>(Building target, string name) where T : InfoBuilding
    {
        // Keeps one frame per building: if a frame already follows this target, it is returned
        // instead of building a second one.
        FloatingFrame f = FloatingFrame.FindTwin(MenuController.View.WORLD, target.gameObject);
        if (f)
        {
            return f;
        }

        GameObject go = new GameObject("Info " + name);
        Transform xform = go.transform;

        T info = go.AddComponent<T>();
        info.CreateElements(target);
        info.Layout();
        info.AssignColors();
        // The target is assigned only after the setup hooks run, so overrides of CreateElements,
        // Layout and AssignColors must use their parameter, not this field.
        info.m_Target = target;
        info.UpdateTargetInfo();

        string title = target.m_Data != null ? target.m_Data.m_Name : name;
        FloatingFrame frame = FloatingFrame.Create(MenuController.View.WORLD, title, xform, UICamera.mainCamera.transform, true, true);
        frame.SetFollowTarget(target.gameObject, true);
        info.m_Frame = frame;
        return frame;
    }

    public virtual void CreateElements(Building target)
    {

    }

    public virtual void Layout()
    {

    }

    public virtual void AssignColors()
    {

    }

    public virtual void Update()
    {
        if(m_Target)
        {
            UpdateTargetInfo();
        }
        else if(m_Frame)
        {
            Destroy(m_Frame.gameObject);
        }
    }

    public virtual void UpdateTargetInfo()
    {

    }
}
