/*
 * Holds one notification's settings as plain public fields, keyed by a string id. NotificationImpl
 * uses m_IdHash instead when it is nonzero.
 */
using UnityEngine;

[System.Diagnostics.DebuggerDisplay ("{m_Id}")]
public class NotificationData
{
  public bool m_OpenInEditor;
  public string m_Id;
  public int m_IdHash;
  public float m_Delay;
  public string m_FollowsOn;
  public string m_Title;
  public string m_Message;
  public string m_Icon;
  public enum Style
  {
    DEFAULT
  };
  public Style m_Style;

  public NotificationData()
  {
    m_Id = null;
  }

  public NotificationData (string id)
  {
    m_Id = id;
  }
};
