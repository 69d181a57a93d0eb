/*
 * Holds developer switches as public static fields and saves or loads all of them by reflection,
 * each as one float inside a Debug tag.
 */
using System;
using System.Reflection;
using UnityEngine;

// Developer switches; all off for a player. They travel with the game's save.
public static class DebugController
{
    public static bool EnableDebugKeys;
    public static bool UnlockAllBuildings;
    public static bool InstantBuildings;
    public static bool InstantWork;
    public static bool WideLoads;
    public static bool CanDragCreatures;
    public static bool SupressNotifications;
    public static bool InfiniteResources;
    public static float MaxWorkTime = -1.0f;
    public static float WiggleModifier = 1.0f;

    public static bool IsResourceInfinite(Resource r)
    {
        return InfiniteResources;
    }

    public static void Save(SaveFile f, SavePropertyBlock b)
    {
        b.StartTag("Debug");
        foreach (FieldInfo field in typeof(DebugController).GetFields())
        {
            // Bools are written as 0 or 1. Load reads the same number of floats in the same field
            // order and converts them back, so adding a public field changes the saved layout.
            f.m_Writer.Write(Convert.ToSingle(field.GetValue(null)));
        }
        b.EndTag();
    }

    public static void Load(SaveFile f, SavePropertyBlock b)
    {
        // Without a Debug tag the current values stay.
        if (b.GoToHashedPosition("Debug") < 0)
        {
            return;
        }
        foreach (FieldInfo field in typeof(DebugController).GetFields())
        {
            field.SetValue(null, Convert.ChangeType(f.m_Reader.ReadSingle(), field.FieldType));
        }
    }
}
