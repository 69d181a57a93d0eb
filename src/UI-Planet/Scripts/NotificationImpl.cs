/*
 * Runtime side of a notification, holding an id hash, a test delegate and timing state. Once every
 * instance exists, ResolveLinks links each one to the notification it follows. Trigger shows it
 * through UINotificationItem.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Diagnostics.DebuggerDisplay ("{m_Id}")]
public class NotificationImpl
{
  public delegate bool Test (PlanetManager planet, NotificationImpl impl);
  public NotificationImpl m_FollowsOn;
  public Test m_Test;
  public int m_IdHash;
  public bool m_Shown;
  public float m_Timer;
  public float m_MaxTime;

  public NotificationImpl(NotificationData data)
  {
    // A nonzero stored hash wins; otherwise the id string is hashed, so a data object with neither
    // a hash nor an id throws here.
    m_IdHash = (data.m_IdHash != 0) ? data.m_IdHash : data.m_Id.GetHashCode();
  }

  public void ResolveLinks(List<NotificationImpl> all_impls)
  {
    NotificationData data = Data.GetNotification(m_IdHash);
    if (data == null)
    {
      return;
    }

    if (string.IsNullOrEmpty(data.m_FollowsOn))
    {
      return;
    }

    // The follow-on id is hashed and compared against each impl's m_IdHash. The first match wins,
    // and with no match m_FollowsOn is left as it was.
    int followsOnHash = data.m_FollowsOn.GetHashCode();
    for (int idx=0;idx<all_impls.Count;idx++)
    {
      if (all_impls[idx].m_IdHash == followsOnHash)
      {
        m_FollowsOn = all_impls[idx];
        break;
      }
    }
  }
  public void Trigger()
  {
    UINotificationItem.Create(m_IdHash);
  }
};
