/*
 * Totals extra comfort from catches shown on item stands within FishCatalog.ComfortRadius of a
 * position. GetBonus gathers pieces and reads each stand's attached item name and quality with
 * TryReadAttachment. It resolves the name through FishCatalog, keeps the best quality per catch,
 * and sums PluginConfig.GetComfort, adding the collection bonus when every catalog entry is
 * present. RefreshLocalPlayer recomputes the game's own comfort level by reflection and writes it
 * into the local player. The piece list and both result dictionaries are static and cleared on
 * each GetBonus call.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SeaTrophies;

/// <summary>Scans nearby pieces for fish, Serpent trophy, and collection-complete bonus.</summary>
internal static class ComfortScanner
{
    /// <summary>
    /// Reused and cleared by every GetBonus call, so results from one call do not survive the next.
    /// </summary>
    private static readonly List<Piece> PieceBuffer = new(128);
    /// <summary>
    /// Best quality seen per catch prefab; BestDef holds the matching definition under the same
    /// key.
    /// </summary>
    private static readonly Dictionary<string, int> BestQuality = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, CatchDefinition> BestDef = new(StringComparer.OrdinalIgnoreCase);

    private static readonly int QualityHash = "quality".GetStableHashCode();
    private static readonly int ItemHash = "item".GetStableHashCode();

    /// <summary>
    /// Null when the field does not exist; TryReadAttachment then falls back to the ZDO and to
    /// GetAttachedItem.
    /// </summary>
    private static readonly System.Reflection.FieldInfo? CurrentItemNameField =
        AccessTools.Field(typeof(ItemStand), "m_currentItemName");

    internal static int GetBonus(Player player)
    {
        if (player == null || player.transform == null)
        {
            return 0;
        }

        return GetBonus(player.transform.position);
    }

    internal static int GetBonus(Vector3 position)
    {
        PieceBuffer.Clear();
        BestQuality.Clear();
        BestDef.Clear();

        Piece.GetAllPiecesInRadius(position, FishCatalog.ComfortRadius, PieceBuffer);

        for (var i = 0; i < PieceBuffer.Count; i++)
        {
            var piece = PieceBuffer[i];
            if (piece == null)
            {
                continue;
            }

            // Also finds stands nested in a child of the piece.
            var stand = piece.GetComponent<ItemStand>();
            if (stand == null)
            {
                stand = piece.GetComponentInChildren<ItemStand>();
            }

            if (stand == null || !TryReadAttachment(stand, out var attached, out var quality))
            {
                continue;
            }

            if (!FishCatalog.TryResolve(attached, out var def) || def == null)
            {
                continue;
            }

            // Fish below quality 4 add nothing. The Serpent trophy has RequiresQuality false and
            // counts at any quality.
            if (def.RequiresQuality && quality < FishCatalog.Quality4)
            {
                continue;
            }

            // Duplicates keep only the highest quality. Example: a quality 4 and a quality 5 Perch
            // leave one Perch at 5, paid at the Q5 rate, and the quality 4 one adds nothing.
            if (BestQuality.TryGetValue(def.Prefab, out var existing) && existing >= quality)
            {
                continue;
            }

            BestQuality[def.Prefab] = quality;
            BestDef[def.Prefab] = def;
        }

        var bonus = 0;
        var uniqueCount = 0;
        foreach (var pair in BestDef)
        {
            var quality = BestQuality[pair.Key];
            uniqueCount++;
            bonus += PluginConfig.GetComfort(pair.Value, quality);
        }

        // Collection complete: all 12 fish (q4+) + Serpent trophy in radius
        if (uniqueCount >= FishCatalog.All.Length)
        {
            // Each BestDef key is a distinct catalog prefab, so the count reaches All.Length only
            // with every entry present. The bonus is clamped to 0–5, and TryAnnounce below runs on
            // every complete scan, even when the bonus is 0.
            if (PluginConfig.CollectionBonus != null && PluginConfig.CollectionBonus.Value > 0)
            {
                bonus += Mathf.Clamp(PluginConfig.CollectionBonus.Value, 0, 5);
            }

            CollectionAnnouncement.TryAnnounce();
        }

        return bonus;
    }

    internal static void RefreshLocalPlayer()
    {
        var player = Player.m_localPlayer;
        if (player == null || player.transform == null)
        {
            return;
        }

        var pos = player.transform.position;
        var level = 0;

        // Prefers the (bool, Vector3) overload of CalculateComfortLevel and falls back to the
        // (Player) one. The lookup runs on every call, and if neither overload exists the comfort
        // level is left unchanged.
        var withPos = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel",
            new[] { typeof(bool), typeof(Vector3) });
        if (withPos != null)
        {
            level = (int)withPos.Invoke(null, new object[] { player.InShelter(), pos });
        }
        else
        {
            var withPlayer = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel",
                new[] { typeof(Player) });
            if (withPlayer == null)
            {
                return;
            }

            level = (int)withPlayer.Invoke(null, new object[] { player });
        }

        // Writes the computed level straight into the private field; if the field is missing,
        // nothing changes.
        var setter = AccessTools.Field(typeof(Player), "m_comfortLevel");
        setter?.SetValue(player, level);
    }

    private static bool TryReadAttachment(ItemStand stand, out string attached, out int quality)
    {
        // Quality starts at 1 and is raised only from the stand's ZDO. A stand without a valid ZDO
        // therefore reports quality 1, and GetBonus rejects its fish.
        attached = string.Empty;
        quality = 1;

        if (CurrentItemNameField != null)
        {
            var field = CurrentItemNameField.GetValue(stand) as string;
            if (!string.IsNullOrEmpty(field))
            {
                attached = field;
            }
        }

        var netView = stand.GetComponent<ZNetView>();
        if (netView == null)
        {
            netView = stand.GetComponentInParent<ZNetView>();
        }

        var zdo = netView != null && netView.IsValid() ? netView.GetZDO() : null;

        // Name sources are tried in order: the private field, the ZDO 'item' string, then
        // GetAttachedItem. Each is tried only when the earlier ones gave nothing.
        if (string.IsNullOrEmpty(attached) && zdo != null)
        {
            attached = zdo.GetString(ItemHash, string.Empty);
        }

        if (string.IsNullOrEmpty(attached))
        {
            try
            {
                var method = AccessTools.Method(typeof(ItemStand), "GetAttachedItem");
                if (method != null)
                {
                    var result = method.Invoke(stand, null) as string;
                    if (!string.IsNullOrEmpty(result))
                    {
                        attached = result;
                    }
                }
            }
            catch
            {
                // Ignore reflection errors across game versions.
            }
        }

        if (string.IsNullOrEmpty(attached))
        {
            return false;
        }

        if (zdo != null)
        {
            quality = zdo.GetInt(QualityHash, 1);
            // Stored values below 1 are raised to 1.
            if (quality < 1)
            {
                quality = 1;
            }
        }

        return true;
    }
}
