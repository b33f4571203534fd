/*
 * Swaps the trophy ingredient and the output amount of selected fishing bait recipes, and can put
 * the earlier values back. Apply hooks one postfix onto ObjectDB.Awake and ObjectDB.CopyOtherDB.
 * The postfix usually waits one frame through the plugin's coroutine, then TryApplyFromConfig
 * picks ApplyBalanced or RestoreVanilla from the config flag. Both walk Map and call
 * TryApplyRecipe, which edits the recipe's trophy requirement and output amount, and through
 * SetBasicBaitRequirement the plain FishingBait requirement. The first values seen for each bait
 * are cached in two static dictionaries, so a restore returns to those values where a cache entry
 * exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SeaTrophies;

/// <summary>Optional bait recipe changes — only applied when Balanced Bait Recipes is on.</summary>
internal static class BaitRecipePatches
{
    /// <summary>
    /// Rows whose amount differs from this are processed. It is also the fallback for output and
    /// FishingBait amounts when nothing is cached, or when the cached value is zero or less.
    /// </summary>
    private const int VanillaAmount = 20;
    /// <summary>
    /// Set by ApplyBalanced even when no row changed. RestoreVanilla logs only when it was set,
    /// then clears it.
    /// </summary>
    private static bool _applied;

    // bait prefab, vanilla trophy, balanced trophy, balanced amount, display flavor
    private static readonly (string BaitPrefab, string FromTrophy, string ToTrophy, int Amount, string Flavor)[] Map =
    {
        ("FishingBaitForest", "TrophyTroll", "TrophyTroll", 20, "Mossy"),
        ("FishingBaitSwamp", "TrophyAbomination", "TrophyDraugr", 20, "Sticky"),
        ("FishingBaitPlains", "TrophyGoblin", "TrophyGoblin", 20, "Stingy"),
        ("FishingBaitOcean", "TrophySerpent", "TrophySerpent", 40, "Heavy"),
        ("FishingBaitMistlands", "TrophyLox", "TrophySeeker", 30, "Misty"),
        ("FishingBaitAshlands", "TrophyCharredWarrior", "TrophyVolture", 20, "Hot"),
        ("FishingBaitDeepNorth", "TrophyDragon", "TrophyDragon", 20, "Frosty"),
        ("FishingBaitCave", "TrophyFenring", "TrophyElaking", 20, "Cold")
    };

    // Cache original trophy references so disabling the option actually restores vanilla.
    private static readonly Dictionary<string, ItemDrop.ItemData> OriginalTrophyByBait =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Keyed by bait prefab for the recipe output amount, and by bait prefab plus ':FishingBait'
    /// for the plain bait requirement, so both caches share one dictionary without key clashes.
    /// Entries are written once and never removed.
    /// </summary>
    private static readonly Dictionary<string, int> OriginalAmountByBait =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Each hook is added only when both the target method and the postfix resolve. A missing
    /// method is skipped without an error.
    /// </summary>
    internal static void Apply(Harmony harmony)
    {
        var objectDbAwake = AccessTools.Method(typeof(ObjectDB), "Awake");
        var copyOtherDb = AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB));
        var postfix = AccessTools.Method(typeof(BaitRecipePatches), nameof(ObjectDBPostfix));

        if (objectDbAwake != null && postfix != null)
        {
            harmony.Patch(objectDbAwake, postfix: new HarmonyMethod(postfix));
        }

        if (copyOtherDb != null && postfix != null)
        {
            harmony.Patch(copyOtherDb, postfix: new HarmonyMethod(postfix));
        }
    }

    /// <summary>
    /// Runs after every ObjectDB Awake or CopyOtherDB. When the plugin instance exists the work
    /// waits one frame; without it the recipes are edited at once.
    /// </summary>
    private static void ObjectDBPostfix()
    {
        if (SeaTrophiesPlugin.Instance != null)
        {
            SeaTrophiesPlugin.Instance.StartCoroutine(ApplyNextFrame());
            return;
        }

        TryApplyFromConfig();
    }

    private static IEnumerator ApplyNextFrame()
    {
        yield return null;
        TryApplyFromConfig();
    }

    /// <summary>
    /// Before Bind runs, the BalancedBaitRecipes entry is null and this takes the restore path, so
    /// recipes change only once the flag reads true.
    /// </summary>
    internal static void TryApplyFromConfig()
    {
        if (PluginConfig.BalancedBaitRecipes != null && PluginConfig.BalancedBaitRecipes.Value)
        {
            ApplyBalanced();
        }
        else
        {
            RestoreVanilla();
        }
    }

    private static void ApplyBalanced()
    {
        if (ObjectDB.instance == null)
        {
            return;
        }

        var applied = 0;
        foreach (var row in Map)
        {
            var swapsTrophy = !string.Equals(row.FromTrophy, row.ToTrophy, StringComparison.OrdinalIgnoreCase);
            var needsAmount = row.Amount != VanillaAmount;
            // Rows with the same trophy and the vanilla amount are skipped. Of the eight rows only
            // Swamp, Ocean, Mistlands, Ashlands and Cave qualify; for example Ocean keeps its
            // Serpent trophy but needs 40.
            if (swapsTrophy || needsAmount)
            {
                if (TryApplyRecipe(row.BaitPrefab, row.FromTrophy, row.ToTrophy, row.Amount, true))
                {
                    applied++;
                }
            }
        }

        // Set even when applied is zero, for example when no bait recipe was found.
        _applied = true;
        if (applied > 0)
        {
            SeaTrophiesPlugin.Log.LogInfo($"Balanced bait recipes active ({applied} recipe(s) adjusted).");
        }
    }

    private static void RestoreVanilla()
    {
        if (ObjectDB.instance == null)
        {
            return;
        }

        var restored = 0;
        foreach (var row in Map)
        {
            var swapsTrophy = !string.Equals(row.FromTrophy, row.ToTrophy, StringComparison.OrdinalIgnoreCase);
            var needsAmount = row.Amount != VanillaAmount;
            if (swapsTrophy || needsAmount)
            {
                // From and to are reversed and the amount is passed as VanillaAmount. The values
                // actually restored come from the caches inside TryApplyRecipe.
                if (TryApplyRecipe(row.BaitPrefab, row.ToTrophy, row.FromTrophy, VanillaAmount, false))
                {
                    restored++;
                }
            }
        }

        if (_applied && restored > 0)
        {
            SeaTrophiesPlugin.Log.LogInfo($"Vanilla bait recipes restored ({restored}).");
        }

        _applied = false;
    }

    private static bool TryApplyRecipe(
        string baitPrefab,
        string fromTrophy,
        string toTrophy,
        int craftAmount,
        bool balanced)
    {
        var recipe = FindBaitRecipe(baitPrefab);
        if (recipe == null || recipe.m_resources == null)
        {
            return false;
        }

        var trophyReplaced = false;
        // In balanced mode this block always runs. In restore mode it runs only when the trophies
        // differ, so the Ocean restore (Serpent to Serpent) leaves the trophy requirement alone
        // and only resets amounts.
        if (!string.Equals(fromTrophy, toTrophy, StringComparison.OrdinalIgnoreCase) || balanced)
        {
            var targetItem = GetItemDrop(toTrophy);
            if (targetItem == null && balanced)
            {
                SeaTrophiesPlugin.Log.LogWarning($"Balanced bait: could not find item '{toTrophy}' for {baitPrefab} — skipped.");
                return false;
            }

            for (var i = 0; i < recipe.m_resources.Length; i++)
            {
                var req = recipe.m_resources[i];
                if (req == null || req.m_resItem == null)
                {
                    continue;
                }

                var itemName = req.m_resItem.name;
                // A requirement matches by either trophy name or by any 'Trophy' prefix, so the
                // first trophy-like ingredient is replaced even if it is neither named trophy.
                // Only that first match is edited, because of the break below.
                if (!string.Equals(itemName, fromTrophy, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(itemName, toTrophy, StringComparison.OrdinalIgnoreCase)
                    && !itemName.StartsWith("Trophy", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The original trophy is cached only on the first balanced pass for this bait.
                // Later passes, including those on a copied ObjectDB, keep that first value.
                if (!OriginalTrophyByBait.ContainsKey(baitPrefab) && balanced)
                {
                    var original = GetItemDrop(fromTrophy) ?? req.m_resItem;
                    if (original != null)
                    {
                        OriginalTrophyByBait[baitPrefab] = original.m_itemData;
                    }
                }

                if (balanced)
                {
                    req.m_resItem = targetItem!;
                }
                else
                {
                    // Restore prefers the cached trophy's drop prefab name. It falls back to
                    // toTrophy, which in restore mode is the Map's FromTrophy column.
                    OriginalTrophyByBait.TryGetValue(baitPrefab, out var cachedTrophy);
                    var restoreName = toTrophy;
                    if (cachedTrophy != null && cachedTrophy.m_dropPrefab != null)
                    {
                        restoreName = cachedTrophy.m_dropPrefab.name;
                    }

                    req.m_resItem = GetItemDrop(restoreName) ?? GetItemDrop(toTrophy);
                }

                if (req.m_resItem == null)
                {
                    return false;
                }

                // Every edited trophy requirement becomes a single trophy with no per-level
                // scaling.
                req.m_amount = 1;
                req.m_amountPerLevel = 0;
                trophyReplaced = true;
                break;
            }
        }

        // The output amount is cached the first time either mode reaches here. A non-positive
        // amount is recorded as VanillaAmount.
        if (!OriginalAmountByBait.ContainsKey(baitPrefab))
        {
            OriginalAmountByBait[baitPrefab] = recipe.m_amount > 0 ? recipe.m_amount : VanillaAmount;
        }

        // Example: a balanced Mistlands pass sets the output to 30 and the FishingBait requirement
        // to 30, with one Seeker trophy in place of the Lox.
        if (balanced)
        {
            recipe.m_amount = craftAmount;
        }
        else if (OriginalAmountByBait.TryGetValue(baitPrefab, out var origAmt))
        {
            recipe.m_amount = origAmt;
        }
        else
        {
            recipe.m_amount = VanillaAmount;
        }

        SetBasicBaitRequirement(recipe, baitPrefab, balanced ? craftAmount : VanillaAmount, balanced);
        // Counts as a change when a trophy was swapped or the amount differs. In restore mode,
        // every call that found the recipe and passed the null-item exit returns true; for example
        // the Ocean restore returns true without touching the trophy.
        return trophyReplaced || craftAmount != VanillaAmount || !balanced;
    }

    private static void SetBasicBaitRequirement(Recipe recipe, string baitPrefab, int amount, bool balanced)
    {
        if (recipe?.m_resources == null)
        {
            return;
        }

        for (var i = 0; i < recipe.m_resources.Length; i++)
        {
            var req = recipe.m_resources[i];
            if (req?.m_resItem == null)
            {
                continue;
            }

            if (!string.Equals(req.m_resItem.name, "FishingBait", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The suffixed key keeps this cache apart from the output-amount entry stored under
            // the bare bait prefab name.
            var key = baitPrefab + ":FishingBait";
            if (!OriginalAmountByBait.ContainsKey(key))
            {
                OriginalAmountByBait[key] = req.m_amount > 0 ? req.m_amount : VanillaAmount;
            }

            if (balanced)
            {
                req.m_amount = amount;
            }
            else if (OriginalAmountByBait.TryGetValue(key, out var origAmt))
            {
                req.m_amount = origAmt;
            }
            else
            {
                req.m_amount = VanillaAmount;
            }

            // Only the first FishingBait requirement is changed, and its per-level amount is
            // zeroed in both modes.
            req.m_amountPerLevel = 0;
            break;
        }
    }

    private static Recipe? FindBaitRecipe(string baitPrefab)
    {
        if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null)
        {
            return null;
        }

        // An unregistered bait prefab yields null, even if a recipe's item carries that name.
        var prefab = ObjectDB.instance.GetItemPrefab(baitPrefab);
        if (prefab == null)
        {
            return null;
        }

        foreach (var recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe == null || recipe.m_item == null)
            {
                continue;
            }

            // Matches on the item's GameObject or, failing that, on its name. The first matching
            // recipe in m_recipes wins.
            if (recipe.m_item.gameObject == prefab
                || string.Equals(recipe.m_item.name, baitPrefab, StringComparison.OrdinalIgnoreCase))
            {
                return recipe;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null for an empty name, for a missing prefab, or for a prefab without an ItemDrop
    /// component.
    /// </summary>
    private static ItemDrop? GetItemDrop(string prefab)
    {
        if (ObjectDB.instance == null || string.IsNullOrEmpty(prefab))
        {
            return null;
        }

        var go = ObjectDB.instance.GetItemPrefab(prefab);
        return go != null ? go.GetComponent<ItemDrop>() : null;
    }
}
