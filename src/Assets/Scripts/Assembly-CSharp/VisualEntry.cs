/*
 * Serializable record pairing an ID and its hash with prefab name strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class VisualEntry
{
	public string 					m_ID;
	public int						m_IDHash;
	public List<string>				m_Prefabs;
}
