/*
 * Parses the tweak file into named TweakGroups on first use and again on each Load, keeping group
 * objects and their listeners across reloads.
 */
using System.Collections.Generic;
using UnityEngine;

// Tuning values, in groups, read from Resources/Data/Tweaks.txt (its header gives the format).
public static class Tweak
{
	static Dictionary<string, TweakGroup> s_Groups = new Dictionary<string, TweakGroup>();

	static Tweak()
	{
		Load();
	}

	public static TweakGroup GetGroup(string name)
	{
		TweakGroup group;
		if (!s_Groups.TryGetValue(name, out group))
		{
			group = new TweakGroup(name);
			s_Groups.Add(name, group);
		}
		return group;
	}

	// (Re)reads the file, then tells every group's listeners.
	public static void Load()
	{
		TextAsset asset = Resources.Load("Data/Tweaks") as TextAsset;
		foreach (TweakGroup g in s_Groups.Values)
		{
			// Values are cleared, not groups replaced, so keys dropped from the file read as
			// missing after a reload.
			g.m_Values.Clear();
		}

		TweakGroup group = null;
		foreach (string raw in asset.text.Split('\n'))
		{
			// Trim also removes the \r of Windows line ends.
			string line = raw.Trim();
			int eq = line.IndexOf('=');
			if (line.StartsWith("["))
			{
				// "[Arrow]" selects the group "Arrow", created if new.
				group = GetGroup(line.Substring(1, line.Length - 2));
			}
			else if (eq > 0 && !line.StartsWith("#"))
			{
				group.m_Values[line.Substring(0, eq).Trim()] = new TweakGroup.Value(line.Substring(eq + 1).Trim());
			}
		}

		foreach (TweakGroup g in s_Groups.Values)
		{
			g.Notify();
		}
	}
}
