/*
 * Builds names by joining random syllables from a fixed list and capitalising the first letter,
 * drawing from UnityEngine.Random rather than the seeded Rng.
 */
using UnityEngine;

// Made-up names for planets and Peabs
public static class NameGen
{
    static readonly string[] s_Syllables = { "pe", "ab", "ka", "lo", "mi", "ra", "ten", "vu", "zor", "dra", "nus", "xi", "on", "bel", "qua", "tor", "em", "sa", "gor", "li" };

    static string Make(int syllables)
    {
        string name = "";
        for (int i = 0; i < syllables; ++i)
        {
            name += s_Syllables[Random.Range(0, s_Syllables.Length)];
        }
        // syllables must be at least one; "ka" + "lo" gives "Kalo".
        return char.ToUpper(name[0]) + name.Substring(1);
    }

    public static string GetPlanetName()
    {
        // The int Range excludes its max, so 2 or 3 syllables.
        return Make(Random.Range(2, 4));
    }

    public static string GetPeabName()
    {
        return Make(2) + " " + Make(Random.Range(2, 4));
    }
}
