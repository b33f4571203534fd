/*
 * Plugin entry point for the game client and dedicated server. Awake sets the static Instance and
 * Log first, since BaitRecipePatches reads both. It then creates the ConfigSync, binds settings,
 * applies the rested, bait-recipe and test-command patches, and attaches a reload watcher to the
 * plugin's GameObject. OnDestroy removes the patches made under this plugin's Harmony ID.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;

namespace SeaTrophies;

[BepInPlugin(ModGuid, ModName, ModVersion)]
[BepInProcess("valheim.exe")]
[BepInProcess("valheim_server.exe")]
public class SeaTrophiesPlugin : BaseUnityPlugin
{
    private const string ModGuid = "evrevo.SeaTrophies";
    private const string ModName = "Sea Trophies";
    private const string ModVersion = "1.2.0";

    internal static ManualLogSource Log = null!;
    internal static SeaTrophiesPlugin Instance = null!;

    private readonly Harmony _harmony = new(ModGuid);
    private ConfigSync _configSync = null!;
    private ConfigReloadWatcher _watcher = null!;

    private void Awake()
    {
        Instance = this;
        Log = Logger;

        _configSync = new ConfigSync(ModGuid)
        {
            DisplayName = ModName,
            CurrentVersion = ModVersion,
            MinimumRequiredVersion = ModVersion,
            ModRequired = false,
        };

        // Binding comes before patching, so the PluginConfig entries exist before any patch code
        // reads them.
        PluginConfig.Bind(this, _configSync);

        RestedPatches.Apply(_harmony);
        BaitRecipePatches.Apply(_harmony);
        TestCommands.Apply(_harmony);

        _watcher = gameObject.AddComponent<ConfigReloadWatcher>();
        _watcher.Initialize(Config, _configSync);

        Log.LogInfo($"{ModName} {ModVersion} loaded.");
    }

    private void OnDestroy()
    {
        // Unpatches only by this plugin's own Harmony ID, leaving other plugins' patches in place.
        _harmony.UnpatchAll(_harmony.Id);
    }

    /// <summary>
    /// Wraps a plain description in a ConfigDescription and forwards to the other overload.
    /// </summary>
    internal ConfigEntry<T> BindSynced<T>(
        ConfigSync configSync,
        string group,
        string name,
        T value,
        string description,
        bool synchronizedSetting = true)
    {
        return BindSynced(
            configSync,
            group,
            name,
            value,
            new ConfigDescription(description),
            synchronizedSetting);
    }

    internal ConfigEntry<T> BindSynced<T>(
        ConfigSync configSync,
        string group,
        string name,
        T value,
        ConfigDescription description,
        bool synchronizedSetting = true)
    {
        // Binds the entry in this plugin's config file and registers it with ConfigSync;
        // synchronizedSetting sets whether it takes part in synchronization.
        var entry = Config.Bind(group, name, value, description);
        var sync = configSync.AddConfigEntry(entry);
        sync.SynchronizedConfig = synchronizedSetting;
        return entry;
    }
}
