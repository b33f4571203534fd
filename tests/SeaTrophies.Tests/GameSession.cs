using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

// Harmony patches and the game's statics are global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeaTrophies.Tests;

/// <summary>
/// The plug-in loaded as the loader does, in a config folder of its own, beside a local player
/// whose name is new for each session. Disposing destroys every object it made.
/// </summary>
internal sealed class GameSession : IDisposable
{
    private static int _sessions;

    private readonly List<GameObject> _objects = new();
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();

    /// <param name="config">Lines of the config file as it stands before the plug-in loads.</param>
    public GameSession(string config = "")
    {
        ConfigDir = Directory.CreateTempSubdirectory().FullName;
        Paths.ConfigPath = ConfigDir;
        File.WriteAllText(ConfigFile, config);
        Console.SetOut(_output);
        Plugin = Add<SeaTrophiesPlugin>("BepInEx_Manager");
        Player = Add<Player>("Player");
        Player.m_playerName = "Viking" + ++_sessions;
        Player.m_playerID = _sessions;
        Player.m_localPlayer = Player;
    }

    public string ConfigDir { get; }

    public string ConfigFile => Path.Combine(ConfigDir, "evrevo.SeaTrophies.cfg");

    public SeaTrophiesPlugin Plugin { get; }

    public Player Player { get; }

    /// <summary>What the plug-in's log and the message HUD have printed.</summary>
    public string Output => _output.ToString();

    /// <summary>The player's comfort above the game's own 1 (no shelter, no other comfort pieces).</summary>
    public int Bonus => SE_Rested.CalculateComfortLevel(Player) - 1;

    public T Add<T>(string name) where T : Component, new()
    {
        var go = new GameObject(name);
        _objects.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>An item stand piece at the given distance from the player; an empty one when item is null.</summary>
    public void Stand(string? item, int quality = 1, float distance = 2f)
    {
        var stand = Add<Piece>("itemstand");
        stand.transform.position = new Vector3(distance, 0f, 0f);
        stand.gameObject.AddComponent<ZNetView>();
        var itemStand = stand.gameObject.AddComponent<ItemStand>();
        if (item != null)
        {
            itemStand.SetItem(item, quality);
        }
    }

    /// <summary>Edits the config file on disk, with a write time the watcher sees as newer.</summary>
    public void EditConfig(string from, string to)
    {
        File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace(from, to));
        File.SetLastWriteTimeUtc(ConfigFile, DateTime.UtcNow.AddMinutes(1));
    }

    public void Dispose()
    {
        foreach (var go in _objects)
        {
            UnityEngine.Object.Destroy(go);
        }

        Console.SetOut(_console);
        Directory.Delete(ConfigDir, true);
    }
}
