/*
 * Holds the favorite entry keys, compared case-insensitively, and stores them as one "|"-separated
 * string. Load replaces the set from that string, Toggle and ClearAll change it and ask the plugin
 * to save, and Serialize writes it back sorted. Every change bumps Revision so views can tell the
 * set changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class UeiFavorites
{
    private static readonly HashSet<string> Favorites =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static int Count
    {
        get { return Favorites.Count; }
    }

    public static int Revision { get; private set; }

    public static void Load(string serialized)
    {
        Favorites.Clear();
        // Bumped even for an empty input, since the previous set has already been cleared.
        Revision++;

        if (string.IsNullOrWhiteSpace(serialized))
        {
            return;
        }

        // Example: " a | |B " yields "a" and "B"; empty pieces are dropped and keys differing only
        // in case collapse into one.
        string[] items = serialized.Split('|');
        for (int i = 0; i < items.Length; i++)
        {
            string item = items[i].Trim();
            if (item.Length > 0)
            {
                Favorites.Add(item);
            }
        }
    }

    public static bool Contains(string entryKey)
    {
        return Favorites.Contains(entryKey);
    }

    public static void Toggle(string entryKey)
    {
        if (string.IsNullOrWhiteSpace(entryKey))
        {
            return;
        }

        // Remove returns false when the key is absent, so one call either removes or adds.
        if (!Favorites.Remove(entryKey))
        {
            Favorites.Add(entryKey);
        }
        Revision++;
        UeiPlugin.SaveFavorites();
    }

    public static void ClearAll()
    {
        if (Favorites.Count == 0)
        {
            return;
        }
        Favorites.Clear();
        Revision++;
        UeiPlugin.SaveFavorites();
    }

    public static string Serialize()
    {
        // Sorted so the saved string does not depend on the hash set's internal order.
        return string.Join("|", Favorites.OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
    }
}
