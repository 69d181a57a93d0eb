/*
 * Serializable sound entry: an ID, candidate clips, volume, pitch and refire-window ranges, plus
 * runtime-only hash and refire state kept out of serialization.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioEntry
{
    public string m_ID;
    public List<AudioClip> m_AudioList;
    public float m_MinVolume = 1.0f;
    public float m_MaxVolume = 1.0f;
    public float m_MinPitch;
    public float m_MaxPitch;
    public float m_RefireWindowMin = 0.1f;
    public float m_RefireWindowMax = 0.2f;

    [System.NonSerialized]
    public int m_IDHash;

    [System.NonSerialized]
    public float m_RefireTimer;

    [System.NonSerialized]
    public bool m_RefireQueued;
}
