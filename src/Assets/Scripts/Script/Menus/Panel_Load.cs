/*
 * Adds Load and Cancel buttons to a save/load list panel and loads the selected save file through
 * GameController. On success it reactivates the owner, sends it "OnLoaded" and destroys itself. On
 * failure it shows the error in the base panel and stays open. Cancel reactivates the owner, sends
 * it "Resume" and destroys the panel.
 */
using UnityEngine;

public class Panel_Load : MonoBehaviour
{
    public Panel_SaveLoadBase m_Base;
    public GameObject m_Owner;
    public UIButton m_ButtonLoad;
    public UIButton m_ButtonCancel;

    #region Event Handlers

    public static Panel_Load Create(Transform parent, GameObject owner)
    {
        Panel_SaveLoadBase box = Panel_SaveLoadBase.Create(parent);
        // AddComponent runs Awake straight away, so CreateElements and Layout finish before m_Base
        // and m_Owner are assigned. Awake must therefore not use either field.
        Panel_Load panel = box.gameObject.AddComponent<Panel_Load>();

        panel.m_Base = box;
        panel.m_Owner = owner;

        box.Populate();

        return panel;
    }

    public void Awake()
    {
        CreateElements();
        Layout();
    }

    public void CreateElements()
    {
        Transform t = transform;
        m_ButtonLoad = Utils.LoadUIButtonText(t, this, "Load", "OnLoad");
        m_ButtonCancel = Utils.LoadUIButtonText(t, this, "Cancel", "Cancel");
        // Load starts disabled. Update enables it once the base panel has an active element.
        m_ButtonLoad.isEnabled = false;
    }

    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("Panel_Load");
        group.Listen(gameObject, "Layout");

        Vector3 base_position = (Vector3)group["Button Start"];
        Vector3 base_offset = (Vector3)group["Button Offset"];

        m_ButtonLoad.transform.localPosition = base_position;
        m_ButtonCancel.transform.localPosition = base_position + base_offset;
    }

    public void Update()
    {
        m_ButtonLoad.isEnabled = m_Base.m_ActiveElem != null;
    }

    public void OnLoadRequested(object data)
    {
        // Data that is not a string is ignored without any message.
        string path = data as string;
        if (path != null)
        {
            string error;
            if (GameController.Load(path, out error))
            {
                // Turn our owner back on
                m_Owner.gameObject.SetActive(true);
                m_Owner.SendMessage("OnLoaded", SendMessageOptions.DontRequireReceiver);

                // Destroy this one
                Destroy(this.gameObject);
            }
            else
            {
                m_Base.ShowError(error);
            }
        }
    }

    public void OnLoad()
    {
        if (m_Base.m_ActiveElem)
            OnLoadRequested(m_Base.m_ActiveElem.m_FullPath);
    }

    public void Cancel()
    {
        // Turn our owner back on
        m_Owner.gameObject.SetActive(true);
        m_Owner.SendMessage("Resume", SendMessageOptions.DontRequireReceiver);

        // Destroy this one
        Destroy(this.gameObject);
    }

    #endregion
}
