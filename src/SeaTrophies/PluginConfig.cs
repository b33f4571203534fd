/*
 * Binds the mod's settings through ConfigSync and turns them into comfort values. Bind must run
 * before anything reads the entries, because every ConfigEntry field starts null and both comfort
 * dictionaries start empty. It binds the general options first, then one quality 4 and one quality
 * 5 entry per fish, keyed by prefab. GetComfort maps a catch and quality to a clamped comfort
 * value, with fixed fallbacks when an entry is missing. Snapshot flattens all current values into
 * one name-to-int map.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace SeaTrophies;

internal static class PluginConfig
{
    internal static ConfigEntry<bool> LockConfiguration = null!;
    internal static ConfigEntry<bool> BalancedBaitRecipes = null!;
    internal static ConfigEntry<int> CollectionBonus = null!;
    internal static ConfigEntry<int> SerpentComfort = null!;

    /// <summary>
    /// Keyed by CatchDefinition.Prefab rather than ConfigKey, because GetComfort looks entries up
    /// by prefab.
    /// </summary>
    internal static readonly Dictionary<string, ConfigEntry<int>> ComfortQuality4 =
        new(System.StringComparer.OrdinalIgnoreCase);

    internal static readonly Dictionary<string, ConfigEntry<int>> ComfortQuality5 =
        new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Allowed values for every per-catch comfort entry; GetComfort clamps to the same 1–3 range.
    /// </summary>
    private static readonly AcceptableValueList<int> ComfortChoices =
        new(1, 2, 3);

    /// <summary>0–5 extra comfort when every unique catch is nearby.</summary>
    private static readonly AcceptableValueList<int> CollectionBonusChoices =
        new(0, 1, 2, 3, 4, 5);

    internal static void Bind(SeaTrophiesPlugin plugin, ConfigSync configSync)
    {
        LockConfiguration = plugin.BindSynced(
            configSync,
            "1 - General",
            "Lock Configuration",
            true,
            "If enabled, only the game host/server values apply. Every connected client receives these comfort values and cannot override them.");

        // Registered with ConfigSync as the locking entry, so its value governs whether the synced
        // values can be overridden locally.
        configSync.AddLockingConfigEntry(LockConfiguration);

        // Defaults to on. BaitRecipePatches.TryApplyFromConfig reads this flag to choose between
        // balanced and restored recipes.
        BalancedBaitRecipes = plugin.BindSynced(
            configSync,
            "1 - General",
            "Balanced Bait Recipes",
            true,
            "If enabled, these recipes will be used for bait:\n" +
            "40x Heavy bait = 40x Fishing bait + 1x Serpent Trophy\n" +
            "20x Mossy bait = 20x Fishing bait + 1x Troll Trophy\n" +
            "x20 Sticky bait = 20x Fishing bait + 1x Draugr Trophy\n" +
            "x20 Frosty bait = 20x Fishing bait + 1x Drake Trophy\n" +
            "x20 Stingy bait = 20x Fishing bait + 1x Fuling Trophy\n" +
            "x30 Misty bait = 30x Fishing bait + 1x Seeker Trophy\n" +
            "x20 Hot bait = 20x Fishing bait + 1x Volture Trophy\n" +
            "x20 Cold bait = 20x Fishing bait + 1x Elaking Trophy");

        CollectionBonus = plugin.BindSynced(
            configSync,
            "2 - Comfort - General",
            "Collection Complete Bonus",
            2,
            new ConfigDescription(
                "Extra comfort when every unique entry is present nearby " +
                "(all 12 fish species at quality 4 or higher + Serpent trophy). Set 0 to disable.",
                CollectionBonusChoices));

        SerpentComfort = plugin.BindSynced(
            configSync,
            "2 - Comfort - General",
            "Serpent Trophy",
            2,
            new ConfigDescription(
                "Extra comfort for a unique Serpent trophy on a nearby item stand. " +
                "Duplicates do not stack.",
                ComfortChoices));

        // Each fish's Q4 and Q5 entries share the same key name but sit in different sections, so
        // they do not collide.
        foreach (var def in FishCatalog.FishOnly)
        {
            var q4 = plugin.BindSynced(
                configSync,
                "3 - Comfort - Q4 Fish",
                def.ConfigKey,
                1,
                new ConfigDescription(
                    $"Extra comfort for a unique quality 4 {def.DisplayName} on a nearby item stand. " +
                    "Duplicates of the same species do not stack. If a quality 5 of the same species is also present, the quality 5 value is used instead.",
                    ComfortChoices));
            ComfortQuality4[def.Prefab] = q4;
        }

        foreach (var def in FishCatalog.FishOnly)
        {
            var q5 = plugin.BindSynced(
                configSync,
                "4 - Comfort - Q5 Fish",
                def.ConfigKey,
                2,
                new ConfigDescription(
                    $"Extra comfort for a unique quality 5 {def.DisplayName} on a nearby item stand. " +
                    "Duplicates of the same species do not stack.",
                    ComfortChoices));
            ComfortQuality5[def.Prefab] = q5;
        }
    }

    /// <summary>
    /// Example: a quality 5 Perch whose Q5 entry is 3 gives 3; a quality 4 Perch with no bound
    /// entry gives 1; quality 3 or below gives 0. The Serpent path ignores quality.
    /// </summary>
    internal static int GetComfort(CatchDefinition def, int quality)
    {
        if (!def.RequiresQuality)
        {
            return SerpentComfort != null ? Mathf.Clamp(SerpentComfort.Value, 1, 3) : 2;
        }

        // Clamping keeps the result within 1–3 even when the stored value lies outside that range.
        if (quality >= FishCatalog.Quality5)
        {
            if (ComfortQuality5.TryGetValue(def.Prefab, out var c5) && c5 != null)
            {
                return Mathf.Clamp(c5.Value, 1, 3);
            }

            return 2;
        }

        if (quality >= FishCatalog.Quality4)
        {
            if (ComfortQuality4.TryGetValue(def.Prefab, out var c4) && c4 != null)
            {
                return Mathf.Clamp(c4.Value, 1, 3);
            }

            return 1;
        }

        return 0;
    }

    internal static Dictionary<string, int> Snapshot()
    {
        var values = new Dictionary<string, int>(ComfortQuality4.Count + ComfortQuality5.Count + 4);
        // Booleans are stored as 1 or 0, and per-fish entries as 'Q4:' or 'Q5:' plus the prefab,
        // for example 'Q5:Fish1'. The capacity adds four for the general entries.
        values["Lock Configuration"] = LockConfiguration != null && LockConfiguration.Value ? 1 : 0;
        values["Balanced Bait Recipes"] = BalancedBaitRecipes != null && BalancedBaitRecipes.Value ? 1 : 0;
        // Entries that are not yet bound read as 0.
        values["Collection Complete Bonus"] = CollectionBonus != null ? CollectionBonus.Value : 0;
        values["Serpent Trophy"] = SerpentComfort != null ? SerpentComfort.Value : 0;

        foreach (var pair in ComfortQuality4)
        {
            values["Q4:" + pair.Key] = pair.Value.Value;
        }

        foreach (var pair in ComfortQuality5)
        {
            values["Q5:" + pair.Key] = pair.Value.Value;
        }

        return values;
    }
}
