using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace SeaTrophies;

// Version 1.1.0 of the plug-in, its settings, catalog and scanner; the 1.2.0 files of the same
// names replace them. Kept for reference, out of the build: no build defines this symbol.
#if SEATROPHIES_1_1_0
/// <summary>
/// Loads in both the game client and the dedicated server, so the comfort values and the lock are
/// present on the host that serves them.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInProcess("valheim.exe")]
[BepInProcess("valheim_server.exe")]
public class SeaTrophiesPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "evrevo.SeaTrophies";
    public const string PluginName = "Sea Trophies";
    public const string PluginVersion = "1.1.0";

    internal static BepInEx.Logging.ManualLogSource Log = null!;
    internal static SeaTrophiesPlugin Instance = null!;

    private readonly Harmony _harmony = new(PluginGuid);
    private ConfigSync _configSync = null!;
    private ConfigReloadWatcher? _watcher;

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // Version and minimum version are equal, so a client whose version differs from the
        // server's is refused. ModRequired false still lets clients without the mod join.
        _configSync = new ConfigSync(PluginGuid)
        {
            DisplayName = PluginName,
            CurrentVersion = PluginVersion,
            MinimumRequiredVersion = PluginVersion,
            ModRequired = false
        };
        // Config entries must be bound before the patches run, because the comfort postfix reads
        // them on every comfort calculation.
        PluginConfig.Bind(this, _configSync);
        RestedPatches.Apply(_harmony);
        TestCommands.Apply(_harmony);
        // The watcher is a component on the plugin's own object, so it lives and dies with the
        // plugin.
        _watcher = gameObject.AddComponent<ConfigReloadWatcher>();
        _watcher.Initialize(Config, _configSync);
        Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
    }

    private void OnDestroy()
    {
        // Removes only the patches made under this plugin's Harmony id.
        _harmony.UnpatchSelf();
    }

    internal ConfigEntry<T> BindSynced<T>(ConfigSync configSync, string group, string name, T value, string description, bool synchronizedSetting = true)
    {
        return BindSynced(configSync, group, name, value, new ConfigDescription(description), synchronizedSetting);
    }

    /// <summary>
    /// Binds locally and then registers the entry with ServerSync. With synchronizedSetting false,
    /// the entry stays a local value that the server does not overwrite.
    /// </summary>
    internal ConfigEntry<T> BindSynced<T>(ConfigSync configSync, string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
    {
        ConfigEntry<T> entry = Config.Bind(group, name, value, description);
        SyncedConfigEntry<T> synced = configSync.AddConfigEntry(entry);
        synced.SynchronizedConfig = synchronizedSetting;
        return entry;
    }
}

internal static class PluginConfig
{
    private static readonly AcceptableValueList<int> ComfortChoices = new(1, 2, 3);
    private static readonly AcceptableValueList<int> CollectionBonusChoices = new(0, 1, 2, 3, 4, 5);

    internal static ConfigEntry<bool> LockConfiguration = null!;

    internal static ConfigEntry<int> CollectionBonus = null!;
    internal static ConfigEntry<int> SerpentComfort = null!;

    internal static readonly Dictionary<string, ConfigEntry<int>> ComfortQuality4 = new(StringComparer.OrdinalIgnoreCase);
    internal static readonly Dictionary<string, ConfigEntry<int>> ComfortQuality5 = new(StringComparer.OrdinalIgnoreCase);

    internal static void Bind(SeaTrophiesPlugin plugin, ConfigSync configSync)
    {
        // While locked, the server's values replace each client's values.
        LockConfiguration = plugin.BindSynced(configSync, "1 - Server", "Lock Configuration", true,
            "If enabled, only the game host/server values apply. Every connected client receives these comfort values and cannot override them.");
        configSync.AddLockingConfigEntry(LockConfiguration);

        CollectionBonus = plugin.BindSynced(configSync, "2 - Comfort", "Collection Complete Bonus", 2,
            new ConfigDescription(
                "Extra comfort when every unique entry is present nearby (all 12 fish species at quality 4 or higher + Serpent trophy). Set 0 to disable.",
                CollectionBonusChoices));

        SerpentComfort = plugin.BindSynced(configSync, "2 - Comfort", "Serpent Trophy", 2,
            new ConfigDescription(
                "Extra comfort for a unique Serpent trophy on a nearby item stand. Duplicates do not stack.",
                ComfortChoices));

        // FishOnly leaves out the Serpent, so each of the 12 fish gets one quality-4 entry and one
        // quality-5 entry, keyed by prefab name and not by display name.
        foreach (CatchDefinition def in FishCatalog.FishOnly)
        {
            ConfigEntry<int> entry = plugin.BindSynced(configSync, "3 - Quality 4 Fish", def.ConfigKey, 1,
                new ConfigDescription(
                    $"Extra comfort for a unique quality-4 {def.DisplayName} on a nearby item stand. Duplicates of the same species do not stack. If a quality-5 of the same species is also present, the quality-5 value is used instead.",
                    ComfortChoices));
            ComfortQuality4[def.Prefab] = entry;
        }

        foreach (CatchDefinition def in FishCatalog.FishOnly)
        {
            ConfigEntry<int> entry = plugin.BindSynced(configSync, "4 - Quality 5 Fish", def.ConfigKey, 2,
                new ConfigDescription(
                    $"Extra comfort for a unique quality-5 {def.DisplayName} on a nearby item stand. Duplicates of the same species do not stack.",
                    ComfortChoices));
            ComfortQuality5[def.Prefab] = entry;
        }
    }

    /// <summary>
    /// Returns 0 for a fish below quality 4. Serpent ignores quality. Config values are clamped to
    /// 1..3 even if the file holds something outside the allowed list. Before Bind has run, the
    /// defaults 2 (Serpent, Q5) and 1 (Q4) are used.
    /// </summary>
    internal static int GetComfort(CatchDefinition def, int quality)
    {
        if (!def.RequiresQuality)
        {
            return SerpentComfort != null ? Mathf.Clamp(SerpentComfort.Value, 1, 3) : 2;
        }

        // Quality 5 is tested first, so any quality of 5 or more uses the Q5 value, and quality 6
        // counts as Q5.
        if (quality >= FishCatalog.Quality5)
        {
            return ComfortQuality5.TryGetValue(def.Prefab, out ConfigEntry<int>? entry) && entry != null
                ? Mathf.Clamp(entry.Value, 1, 3)
                : 2;
        }

        if (quality >= FishCatalog.Quality4)
        {
            return ComfortQuality4.TryGetValue(def.Prefab, out ConfigEntry<int>? entry) && entry != null
                ? Mathf.Clamp(entry.Value, 1, 3)
                : 1;
        }

        return 0;
    }

    /// <summary>
    /// Flattens every value into string→int so two snapshots can be compared. Lock becomes 1 or 0,
    /// and fish keys get a "Q4:" or "Q5:" prefix on the prefab name, e.g. "Q5:Fish3".
    /// </summary>
    internal static Dictionary<string, int> Snapshot()
    {
        Dictionary<string, int> map = new(ComfortQuality4.Count + ComfortQuality5.Count + 3);
        map["Lock Configuration"] = LockConfiguration != null && LockConfiguration.Value ? 1 : 0;
        map["Collection Complete Bonus"] = CollectionBonus != null ? CollectionBonus.Value : 0;
        map["Serpent Trophy"] = SerpentComfort != null ? SerpentComfort.Value : 0;

        foreach (KeyValuePair<string, ConfigEntry<int>> pair in ComfortQuality4)
        {
            map["Q4:" + pair.Key] = pair.Value.Value;
        }

        foreach (KeyValuePair<string, ConfigEntry<int>> pair in ComfortQuality5)
        {
            map["Q5:" + pair.Key] = pair.Value.Value;
        }

        return map;
    }
}

internal sealed class CatchDefinition
{
    public CatchDefinition(string prefab, string displayName, string configKey, bool requiresQuality, params string[] aliases)
    {
        Prefab = prefab;
        DisplayName = displayName;
        ConfigKey = configKey;
        RequiresQuality = requiresQuality;
        // A null params array becomes empty, so callers can loop over Aliases without a null
        // check.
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
    internal const int Quality4 = 4;
    internal const int Quality5 = 5;

    /// <summary>
    /// Search radius, in world units, around the position being scored.
    /// </summary>
    internal const float ComfortRadius = 10f;

    /// <summary>
    /// Aliases let an entry match the stand's stored name whether that is a prefab name or a
    /// localization token, with or without the leading '$'. Tetra also accepts the plain "Fish4"
    /// name.
    /// </summary>
    public static readonly CatchDefinition[] All =
    {
        new("Fish1", "Perch", "Perch", true, "$animal_fish1", "animal_fish1"),
        new("Fish2", "Pike", "Pike", true, "$animal_fish2", "animal_fish2"),
        new("Fish3", "Tuna", "Tuna", true, "$animal_fish3", "animal_fish3"),
        new("Fish4_cave", "Tetra", "Tetra", true, "$animal_fish4", "animal_fish4", "$animal_fish4_cave", "animal_fish4_cave", "Fish4"),
        new("Fish5", "Trollfish", "Trollfish", true, "$animal_fish5", "animal_fish5"),
        new("Fish6", "Giant Herring", "Giant Herring", true, "$animal_fish6", "animal_fish6"),
        new("Fish7", "Grouper", "Grouper", true, "$animal_fish7", "animal_fish7"),
        new("Fish8", "Coral Cod", "Coral Cod", true, "$animal_fish8", "animal_fish8"),
        new("Fish9", "Anglerfish", "Anglerfish", true, "$animal_fish9", "animal_fish9"),
        new("Fish10", "Northern Salmon", "Northern Salmon", true, "$animal_fish10", "animal_fish10"),
        new("Fish11", "Magmafish", "Magmafish", true, "$animal_fish11", "animal_fish11"),
        new("Fish12", "Pufferfish", "Pufferfish", true, "$animal_fish12", "animal_fish12"),
        new("TrophySerpent", "Serpent Trophy", "Serpent Trophy", false, "$item_trophy_serpent", "item_trophy_serpent", "TrophySerpent", "SerpentTrophy")
    };

    /// <summary>
    /// Built after All, which is declared above it. Static initializers run in text order, so
    /// moving this line above All would make it fail.
    /// </summary>
    public static readonly CatchDefinition[] FishOnly = All.Where(d => d.RequiresQuality).ToArray();

    private static readonly Dictionary<string, CatchDefinition> ByKey = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Later registrations overwrite earlier ones for the same key, compared case-insensitively, so
    /// two entries sharing an alias would have the later one win.
    /// </summary>
    static FishCatalog()
    {
        foreach (CatchDefinition def in All)
        {
            Register(def.Prefab, def);
            foreach (string alias in def.Aliases)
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
        // A "$token" key is also stored without the '$', so lookups work with either form.
        if (key.Length > 0 && key[0] == '$')
        {
            ByKey[key.Substring(1)] = def;
        }
    }

    /// <summary>
    /// Strips "(Clone)" and surrounding whitespace first. A null or empty input resolves to nothing
    /// and does not throw.
    /// </summary>
    public static bool TryResolve(string attachedItem, out CatchDefinition definition)
    {
        definition = null!;
        string key = NormalizePrefab(attachedItem);
        if (key.Length == 0)
        {
            return false;
        }

        if (ByKey.TryGetValue(key, out definition))
        {
            return true;
        }

        if (key[0] == '$' && ByKey.TryGetValue(key.Substring(1), out definition))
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

        string trimmed = name.Trim();
        // Cuts at the first "(Clone)", e.g. "Fish3(Clone)" → "Fish3", along with anything after
        // it.
        int cloneIndex = trimmed.IndexOf("(Clone)", StringComparison.OrdinalIgnoreCase);
        if (cloneIndex >= 0)
        {
            trimmed = trimmed.Substring(0, cloneIndex).Trim();
        }

        return trimmed;
    }
}

internal static class ComfortScanner
{
    /// <summary>
    /// These buffers are static and reused, so GetBonus allocates nothing per call but is not
    /// reentrant and must run on the main thread only.
    /// </summary>
    private static readonly List<Piece> PieceBuffer = new(128);
    private static readonly Dictionary<string, int> BestQuality = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, CatchDefinition> BestDef = new(StringComparer.OrdinalIgnoreCase);

    private static readonly int QualityHash = "quality".GetStableHashCode();
    private static readonly int ItemHash = "item".GetStableHashCode();

    private static readonly FieldInfo? CurrentItemNameField =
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

        // The search can include pieces that are not stands, and a stand may sit on a child
        // object, which is why both lookups below are used.
        Piece.GetAllPiecesInRadius(position, FishCatalog.ComfortRadius, PieceBuffer);
        for (int i = 0; i < PieceBuffer.Count; ++i)
        {
            Piece piece = PieceBuffer[i];
            if (piece == null)
            {
                continue;
            }

            ItemStand stand = piece.GetComponent<ItemStand>();
            if (stand == null)
            {
                stand = piece.GetComponentInChildren<ItemStand>();
            }

            if (stand == null || !TryReadAttachment(stand, out string attached, out int quality))
            {
                continue;
            }

            if (!FishCatalog.TryResolve(attached, out CatchDefinition def))
            {
                continue;
            }

            // Fish below quality 4 are skipped outright. Only the Serpent is counted at any
            // quality.
            if (def.RequiresQuality && quality < FishCatalog.Quality4)
            {
                continue;
            }

            // Keeps the highest quality per species, so duplicates never stack. Example: two Q4
            // Tuna and one Q5 Tuna give a single Tuna at quality 5.
            if (!BestQuality.TryGetValue(def.Prefab, out int known) || known < quality)
            {
                BestQuality[def.Prefab] = quality;
                BestDef[def.Prefab] = def;
            }
        }

        int comfort = 0;
        int distinctEntries = 0;
        foreach (KeyValuePair<string, CatchDefinition> pair in BestDef)
        {
            CatchDefinition def = pair.Value;
            int quality = BestQuality[pair.Key];
            distinctEntries++;
            comfort += PluginConfig.GetComfort(def, quality);
        }

        // Counts distinct species, so the bonus needs all 13 entries (12 fish at quality 4 or more
        // plus the Serpent). Example: 12 fish at Q5 with default 2 each, plus Serpent 2, plus
        // bonus 2 = 28.
        bool collectionComplete = distinctEntries >= FishCatalog.All.Length;
        if (collectionComplete)
        {
            // A bonus of 0 turns off the extra comfort but not the announcement.
            if (PluginConfig.CollectionBonus != null && PluginConfig.CollectionBonus.Value > 0)
            {
                comfort += Mathf.Clamp(PluginConfig.CollectionBonus.Value, 0, 5);
            }

            CollectionAnnouncement.TryAnnounce();
        }

        return comfort;
    }

    /// <summary>
    /// Runs comfort again for the local player through the patched game method, so a reloaded
    /// config shows up without waiting for the next tick. The position overload is tried first,
    /// then the Player overload, matching whichever one RestedPatches found.
    /// </summary>
    internal static void RefreshLocalPlayer()
    {
        Player? player = Player.m_localPlayer;
        if (player == null || player.transform == null)
        {
            return;
        }

        Vector3 pos = player.transform.position;
        int comfort = 0;

        MethodInfo? positionMethod = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel", new[] { typeof(bool), typeof(Vector3) });
        if (positionMethod != null)
        {
            comfort = (int)positionMethod.Invoke(null, new object[] { player.InShelter(), pos });
        }
        else
        {
            MethodInfo? playerMethod = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel", new[] { typeof(Player) });
            if (playerMethod == null)
            {
                return;
            }

            comfort = (int)playerMethod.Invoke(null, new object[] { player });
        }

        FieldInfo? field = AccessTools.Field(typeof(Player), "m_comfortLevel");
        if (field != null)
        {
            field.SetValue(player, comfort);
        }
    }

    private static bool TryReadAttachment(ItemStand stand, out string attached, out int quality)
    {
        attached = string.Empty;
        // Quality defaults to 1 when no ZDO is available, so a fish read without synced data never
        // reaches quality 4.
        quality = 1;

        // Reads the stand's field first, then the networked "item" string, then GetAttachedItem.
        // The first non-empty result wins.
        if (CurrentItemNameField != null)
        {
            string? runtime = CurrentItemNameField.GetValue(stand) as string;
            if (!string.IsNullOrEmpty(runtime))
            {
                attached = runtime;
            }
        }

        ZNetView? view = stand.GetComponent<ZNetView>();
        if (view == null)
        {
            view = stand.GetComponentInParent<ZNetView>();
        }

        ZDO? zdo = view != null && view.IsValid() ? view.GetZDO() : null;
        if (string.IsNullOrEmpty(attached) && zdo != null)
        {
            attached = zdo.GetString(ItemHash, string.Empty);
        }

        if (string.IsNullOrEmpty(attached))
        {
            try
            {
                MethodInfo? method = AccessTools.Method(typeof(ItemStand), "GetAttachedItem");
                if (method != null)
                {
                    string? result = method.Invoke(stand, null) as string;
                    if (!string.IsNullOrEmpty(result))
                    {
                        attached = result;
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        if (string.IsNullOrEmpty(attached))
        {
            return false;
        }

        // Quality comes only from the networked data. Values below 1 are raised to 1.
        if (zdo != null)
        {
            quality = zdo.GetInt(QualityHash, 1);
            if (quality < 1)
            {
                quality = 1;
            }
        }

        return true;
    }
}
#endif

internal static class RestedPatches
{
    internal static void Apply(Harmony harmony)
    {
        MethodInfo? positionMethod = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel", new[] { typeof(bool), typeof(Vector3) });
        MethodInfo? playerMethod = AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel", new[] { typeof(Player) });
        MethodInfo postfixPosition = AccessTools.Method(typeof(RestedPatches), nameof(PostfixPosition))!;
        MethodInfo postfixPlayer = AccessTools.Method(typeof(RestedPatches), nameof(PostfixPlayer))!;

        // Exactly one overload is patched, the position one by preference, so the bonus is never
        // added twice.
        if (positionMethod != null && postfixPosition != null)
        {
            harmony.Patch(positionMethod, postfix: new HarmonyMethod(postfixPosition));
            return;
        }

        if (playerMethod != null && postfixPlayer != null)
        {
            harmony.Patch(playerMethod, postfix: new HarmonyMethod(postfixPlayer));
            return;
        }

        SeaTrophiesPlugin.Log.LogError("Could not find SE_Rested.CalculateComfortLevel — comfort bonus inactive.");
    }

    private static void PostfixPosition(bool inShelter, Vector3 position, ref int __result)
    {
        // The shelter flag is received but ignored, so the bonus applies whether or not the player
        // is sheltered.
        _ = inShelter;
        __result += ComfortScanner.GetBonus(position);
    }

    private static void PostfixPlayer(Player player, ref int __result)
    {
        if (player == null)
        {
            return;
        }

        __result += ComfortScanner.GetBonus(player);
    }
}

internal static class TestCommands
{
    internal static void Apply(Harmony harmony)
    {
        MethodInfo? initTerminal = AccessTools.Method(typeof(Terminal), "InitTerminal");
        if (initTerminal == null)
        {
            SeaTrophiesPlugin.Log.LogWarning("Terminal.InitTerminal not found — st_spawncollection unavailable.");
            return;
        }

        MethodInfo postfix = AccessTools.Method(typeof(TestCommands), nameof(InitTerminalPostfix))!;
        harmony.Patch(initTerminal, postfix: new HarmonyMethod(postfix));
    }

    private static void InitTerminalPostfix()
    {
        // Registering the command in the InitTerminal postfix means it is re-created whenever the
        // terminal sets up its command list. The final true marks it as a cheat command.
        _ = new Terminal.ConsoleCommand(
            "st_spawncollection",
            "Sea Trophies (test): add all fish + Serpent trophy to inventory. Optional arg: 4 or 5 (default 5).",
            args => SpawnCollection(args),
            true);
    }

    private static void SpawnCollection(Terminal.ConsoleEventArgs args)
    {
        Player? player = Player.m_localPlayer;
        if (player == null)
        {
            args.Context.AddString("No local player.");
            return;
        }

        if (ObjectDB.instance == null)
        {
            args.Context.AddString("ObjectDB not ready.");
            return;
        }

        Inventory inv = player.GetInventory();
        if (inv == null)
        {
            args.Context.AddString("No inventory.");
            return;
        }

        int quality = FishCatalog.Quality5;
        // Any argument other than 4 or 5 silently falls back to quality 5.
        if (args.Length > 1 && int.TryParse(args.Args[1], out int requested) &&
            (requested == FishCatalog.Quality4 || requested == FishCatalog.Quality5))
        {
            quality = requested;
        }

        int spawned = 0;
        int failed = 0;

        foreach (CatchDefinition def in FishCatalog.All)
        {
            GameObject? prefab = ObjectDB.instance.GetItemPrefab(def.Prefab);
            if (prefab == null)
            {
                args.Context.AddString("Missing prefab: " + def.Prefab);
                failed++;
                continue;
            }

            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop == null)
            {
                args.Context.AddString("Not an ItemDrop: " + def.Prefab);
                failed++;
                continue;
            }

            // The Serpent trophy is always made at quality 1, since its comfort ignores quality.
            int itemQuality = def.RequiresQuality ? quality : 1;
            ItemDrop.ItemData data = drop.m_itemData.Clone();
            data.m_dropPrefab = prefab;
            data.m_stack = 1;
            data.m_quality = itemQuality;
            data.m_variant = 0;
            data.m_durability = data.GetMaxDurability();
            data.m_crafterID = player.GetPlayerID();
            data.m_crafterName = player.GetPlayerName();

            if (inv.AddItem(data))
            {
                spawned++;
            }
            else
            {
                Vector3 dropPos = player.transform.position + player.transform.forward * 1.2f + Vector3.up;
                ItemDrop.DropItem(data, 1, dropPos, Quaternion.identity);
                // Counted as spawned because the item still exists in the world, only on the
                // ground.
                spawned++;
                args.Context.AddString("Inventory full — dropped " + def.DisplayName + " on the ground.");
            }
        }

        args.Context.AddString("Sea Trophies: spawned " + spawned + " item(s) at quality " + quality +
                               (failed > 0 ? " (" + failed + " failed)" : "") +
                               ". Hang them on item stands to test the collection bonus.");
    }
}

internal sealed class ConfigReloadWatcher : MonoBehaviour
{
    private const float IntervalSeconds = 30f;

    private ConfigFile? _config;
    private ConfigSync? _configSync;
    private string _path = string.Empty;
    private DateTime _lastWriteUtc;
    private float _elapsed;

    internal void Initialize(ConfigFile config, ConfigSync configSync)
    {
        _config = config;
        _configSync = configSync;
        _path = config.ConfigFilePath;
        _lastWriteUtc = ReadWriteTime();
        _elapsed = 0f;
    }

    private void Update()
    {
        // Uses unscaled time so the 30-second poll keeps running while the game is paused or
        // time-scaled.
        _elapsed += Time.unscaledDeltaTime;
        if (_elapsed < IntervalSeconds)
        {
            return;
        }

        _elapsed = 0f;
        Poll();
    }

    private void Poll()
    {
        if (_config == null || string.IsNullOrEmpty(_path) || !File.Exists(_path))
        {
            return;
        }

        DateTime now = ReadWriteTime();
        // Only a newer write time triggers a reload. An unreadable file returns MinValue and never
        // looks newer.
        if (now <= _lastWriteUtc)
        {
            return;
        }

        // The timestamp is advanced before the source-of-truth check, so a client skips each
        // change once and does not retry it every poll.
        _lastWriteUtc = now;
        // Only the source of truth reloads from disk. On a client that is not the source, server
        // values would win anyway.
        if (_configSync != null && !_configSync.IsSourceOfTruth)
        {
            return;
        }

        Dictionary<string, int> before = PluginConfig.Snapshot();
        _config.Reload();
        Dictionary<string, int> after = PluginConfig.Snapshot();

        List<string> changes = Diff(before, after);
        if (changes.Count == 0)
        {
            return;
        }

        SeaTrophiesPlugin.Log.LogInfo("Config file changed on disk. Reloaded " + changes.Count + " value(s): " + string.Join("; ", changes));
        // Comfort is only recalculated when some tracked value actually changed.
        ComfortScanner.RefreshLocalPlayer();
    }

    private DateTime ReadWriteTime()
    {
        try
        {
            return File.GetLastWriteTimeUtc(_path);
        }
        catch
        {
            return DateTime.MinValue;
        }
    }

    private static List<string> Diff(Dictionary<string, int> before, Dictionary<string, int> after)
    {
        List<string> changes = new();
        HashSet<string> keys = new(before.Keys);
        keys.UnionWith(after.Keys);

        foreach (string key in keys)
        {
            // A key present on only one side reads as 0 on the other side.
            before.TryGetValue(key, out int a);
            after.TryGetValue(key, out int b);
            if (a == b)
            {
                continue;
            }

            string label = key;
            if (key.StartsWith("Q4:", StringComparison.OrdinalIgnoreCase) || key.StartsWith("Q5:", StringComparison.OrdinalIgnoreCase))
            {
                // Strips the 3-character "Q4:" or "Q5:" prefix to get the prefab name back.
                string prefab = key.Substring(3);
                foreach (CatchDefinition def in FishCatalog.All)
                {
                    if (string.Equals(def.Prefab, prefab, StringComparison.OrdinalIgnoreCase))
                    {
                        label = (key.StartsWith("Q4:", StringComparison.OrdinalIgnoreCase) ? "Q4 " : "Q5 ") + def.ConfigKey;
                        break;
                    }
                }
            }

            changes.Add(label + " " + a + " -> " + b);
        }

        return changes;
    }
}

internal static class CollectionAnnouncement
{
    private const string Message = "Njord smiles upon your collection";

    /// <summary>
    /// Session set avoids touching disk after the first check. The persisted set keeps the message
    /// one-time across restarts.
    /// </summary>
    private static readonly HashSet<string> SessionAnnounced = new(StringComparer.OrdinalIgnoreCase);
    private static HashSet<string>? _persisted;

    private static string SeenFilePath => Path.Combine(BepInEx.Paths.ConfigPath, "SeaTrophies.collection_seen");

    internal static void TryAnnounce()
    {
        Player? player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        // The key is name plus player id, e.g. "Astrid:12345", so different characters each get
        // their own announcement.
        string key = GetPlayerKey(player);
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (SessionAnnounced.Contains(key))
        {
            return;
        }

        EnsureLoaded();
        if (_persisted!.Contains(key))
        {
            SessionAnnounced.Add(key);
            return;
        }

        // The key is recorded and saved before the message is shown, so a failed display still
        // counts as announced.
        SessionAnnounced.Add(key);
        _persisted.Add(key);
        Save();

        if (MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Message, 0, null, false, true);
        }
        else
        {
            SeaTrophiesPlugin.Log.LogInfo(Message);
        }
    }

    private static string GetPlayerKey(Player player)
    {
        try
        {
            string name = player.GetPlayerName();
            long id = player.GetPlayerID();
            if (!string.IsNullOrEmpty(name))
            {
                return name + ":" + id;
            }

            return id.ToString();
        }
        catch
        {
            // If the name or id cannot be read, the Unity instance id is used, which only stays
            // the same within one session.
            return player.GetInstanceID().ToString();
        }
    }

    private static void EnsureLoaded()
    {
        if (_persisted != null)
        {
            return;
        }

        // The set is created before reading, so a read failure leaves an empty set and
        // announcements are still possible.
        _persisted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            string path = SeenFilePath;
            if (!File.Exists(path))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0)
                {
                    _persisted.Add(trimmed);
                }
            }
        }
        catch
        {
            // ignore
        }
    }

    private static void Save()
    {
        try
        {
            // Rewrites the whole file with every known key, one per line. Write errors are
            // ignored, so the announcement may repeat after a restart.
            File.WriteAllLines(SeenFilePath, _persisted!);
        }
        catch
        {
            // ignore
        }
    }
}
