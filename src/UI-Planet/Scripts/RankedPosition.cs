/*
 * Pairs a position with a score equal to its distance from the origin, so (3,4,0) scores 5.
 */
using UnityEngine;

public class RankedPosition
{
  public Vector3 m_Pos;
  public float m_Score;

  public RankedPosition(Vector3 pos)
  {
    m_Pos = pos;
    m_Score = pos.magnitude;
  }
};
