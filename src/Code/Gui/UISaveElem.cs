using UnityEngine;

/// <summary>
/// One row in a save list. Click selects it and double-click asks an ancestor to load it.
/// </summary>
public class UISaveElem : MonoBehaviour
{
    //////////////
    // Sub-Vars //
    //////////////

    //Public

    /// <summary>
    /// Base clickable
    /// </summary>
    public UISprite m_Background;

    /// <summary>
    /// Selected highlighter
    /// </summary>
    public UISprite m_Hilight;

    /// <summary>
    /// The name of the save
    /// </summary>
    public UILabel m_LabelName;

    /// <summary>
    /// Our cute stats for the file
    /// </summary>
    public UILabel m_LabelStats;

    /// <summary>
    /// Time we last played
    /// </summary>
    public UILabel m_LabelLastPlayed;

    /// <summary>
    /// The filename of our file (for debug purposes)
    /// </summary>
    public UILabel m_LabelFileName;

    /// <summary>
    /// Our loading information.
    /// </summary>
    public string m_FullPath;
    public System.DateTime m_Date;



    /////////////
    // Methods //
    /////////////


    public static UISaveElem Create(Transform t)
    {
        // This overload leaves the labels as the prefab sets them and m_FullPath null.
        return Utils.LoadPrefab<UISaveElem>("UI/Elements/SaveElem", t);
    }

    public static UISaveElem Create(Transform t, SaveFileInfo info)
    {
        UISaveElem e = Utils.LoadPrefab<UISaveElem>("UI/Elements/SaveElem", t);
        e.m_LabelName.text = info.m_Name;
        e.m_LabelStats.text = "Population " + info.m_Population + ", " + GameController.GetSeasonName(info.m_Season) + ", Year " + info.m_Years;
        // The "g" format is the current culture's short date and short time.
        e.m_LabelLastPlayed.text = info.m_LastPlayed.ToString("g");
        e.m_LabelFileName.text = System.IO.Path.GetFileName(info.m_FilePath);
        e.m_FullPath = info.m_FilePath;
        // The raw DateTime is kept alongside the formatted text so rows can be compared by time.
        e.m_Date = info.m_LastPlayed;
        return e;
    }

    /////////////
    // Inputs //
    ///////////


    /// <summary>
    /// Tell the parent list that this element was selected.
    /// </summary>
    public void OnClick()
    {
        // DontRequireReceiver means no error is raised if no ancestor handles the message.
        gameObject.SendMessageUpwards("OnElemSelected", this, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Load this element.
    /// </summary>
    public void OnDoubleClick()
    {
        // Only the full path is sent, not this element.
        gameObject.SendMessageUpwards("OnLoadRequested", m_FullPath, SendMessageOptions.DontRequireReceiver);
    }
}
