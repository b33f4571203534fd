/*
 * Defines the catches that count toward comfort and resolves item-stand names to them.
 * CatchDefinition is an immutable record of prefab, display name, config key, whether quality
 * matters, and alias names. FishCatalog lists twelve fish and the Serpent trophy and derives the
 * fish-only subset. Its static constructor builds a case-insensitive lookup from every prefab and
 * alias, and TryResolve normalizes a name before looking it up there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeaTrophies;

/// <summary>One trackable item for the comfort mod (fish species or Serpent trophy).</summary>
internal sealed class CatchDefinition
{
    public CatchDefinition(
        string prefab,
        string displayName,
        string configKey,
        bool requiresQuality,
        params string[] aliases)
    {
        Prefab = prefab;
        DisplayName = displayName;
        ConfigKey = configKey;
        RequiresQuality = requiresQuality;
        // A null params array becomes empty, so Register can iterate Aliases without a null check.
        Aliases = aliases ?? Array.Empty<string>();
    }

    public string Prefab { get; }
    public string DisplayName { get; }
    public string ConfigKey { get; }
    public bool RequiresQuality { get; }
    public string[] Aliases { get; }
}

internal static class FishCatalog
{
    /// <summary>
    /// Quality4 is the minimum quality for a fish to count at all; from Quality5 up, the Q5 comfort
    /// value replaces the Q4 one.
    /// </summary>
    public const int Quality4 = 4;
    public const int Quality5 = 5;
    /// <summary>
    /// Search radius passed to Piece.GetAllPiecesInRadius by ComfortScanner.
    /// </summary>
    public const float ComfortRadius = 10f;

    /// <summary>12 fish species + Serpent trophy.</summary>
    public static readonly CatchDefinition[] All =
    {
        new("Fish1", "Perch", "Perch", true,
            "$animal_fish1", "animal_fish1"),
        new("Fish2", "Pike", "Pike", true,
            "$animal_fish2", "animal_fish2"),
        new("Fish3", "Tuna", "Tuna", true,
            "$animal_fish3", "animal_fish3"),
        new("Fish4_cave", "Tetra", "Tetra", true,
            "$animal_fish4", "animal_fish4",
            "$animal_fish4_cave", "animal_fish4_cave", "Fish4"),
        new("Fish5", "Trollfish", "Trollfish", true,
            "$animal_fish5", "animal_fish5"),
        new("Fish6", "Giant Herring", "Giant Herring", true,
            "$animal_fish6", "animal_fish6"),
        new("Fish7", "Grouper", "Grouper", true,
            "$animal_fish7", "animal_fish7"),
        new("Fish8", "Coral Cod", "Coral Cod", true,
            "$animal_fish8", "animal_fish8"),
        new("Fish9", "Anglerfish", "Anglerfish", true,
            "$animal_fish9", "animal_fish9"),
        new("Fish10", "Northern Salmon", "Northern Salmon", true,
            "$animal_fish10", "animal_fish10"),
        new("Fish11", "Magmafish", "Magmafish", true,
            "$animal_fish11", "animal_fish11"),
        new("Fish12", "Pufferfish", "Pufferfish", true,
            "$animal_fish12", "animal_fish12"),
        new("TrophySerpent", "Serpent Trophy", "Serpent Trophy", false,
            "$item_trophy_serpent", "item_trophy_serpent",
            "TrophySerpent", "SerpentTrophy"),
    };

    /// <summary>
    /// Holds the twelve fish entries; the Serpent trophy is left out because its requiresQuality is
    /// false. PluginConfig binds per-quality settings only for these.
    /// </summary>
    public static readonly CatchDefinition[] FishOnly = All.Where(d => d.RequiresQuality).ToArray();

    /// <summary>
    /// Filled by the static constructor. A later key with the same text overwrites an earlier one.
    /// </summary>
    private static readonly Dictionary<string, CatchDefinition> ByKey =
        new(StringComparer.OrdinalIgnoreCase);

    static FishCatalog()
    {
        foreach (var def in All)
        {
            Register(def.Prefab, def);
            foreach (var alias in def.Aliases)
            {
                Register(alias, def);
            }
        }
    }

    private static void Register(string key, CatchDefinition def)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        ByKey[key] = def;
        // A '$'-prefixed key is also stored without the '$'; for example '$animal_fish1' also adds
        // 'animal_fish1'.
        if (key.Length > 0 && key[0] == '$')
        {
            ByKey[key.Substring(1)] = def;
        }
    }

    public static bool TryResolve(string attachedItem, out CatchDefinition? definition)
    {
        definition = null;
        var name = NormalizePrefab(attachedItem);
        if (name.Length == 0)
        {
            return false;
        }

        if (ByKey.TryGetValue(name, out definition))
        {
            return true;
        }

        // Covers a '$' name whose bare form is registered but whose prefixed form is not; for
        // example '$Fish1' resolves through 'Fish1'.
        if (name[0] == '$' && ByKey.TryGetValue(name.Substring(1), out definition))
        {
            return true;
        }

        return false;
    }

    public static string NormalizePrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }

        var trimmed = name.Trim();
        // Cuts at the first '(Clone)' anywhere in the name; for example ' Fish1(Clone) ' becomes
        // 'Fish1'.
        var clone = trimmed.IndexOf("(Clone)", StringComparison.OrdinalIgnoreCase);
        if (clone >= 0)
        {
            trimmed = trimmed.Substring(0, clone).Trim();
        }

        return trimmed;
    }
}
