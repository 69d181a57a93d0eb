/*
 * Plain data record for a creature type: name, name hash, maximum health, prefab path and an
 * m_OpenInEditor flag.
 */
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("{m_Name}")]
public class CreatureData
{
    public bool m_OpenInEditor;
    public string m_Name;
    public int m_NameHash;
    public float m_MaxHealth;
    public string m_PrefabPath;

    public CreatureData()
    {
        m_Name = null;
    }

    public CreatureData(string name)
    {
        m_Name = name;
    }
}
