/*
 * Checks that loading the plug-in logs its version, writes its 28 settings to the config file and
 * applies Harmony patches under its id, and that destroying the plug-in component removes those
 * patches.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace SeaTrophies.Tests;

public class LoadingTests
{
    [Fact]
    public void LoadedPluginWritesItsSettingsAndPatchesTheGameUntilDestroyed()
    {
        using var game = new GameSession();

        Assert.Contains("Sea Trophies 1.2.0 loaded.", game.Output);
        Assert.Equal(28, File.ReadAllLines(game.ConfigFile).Count(line => line.Contains(" = ")));
        Assert.True(Harmony.HasAnyPatches("evrevo.SeaTrophies"));

        UnityEngine.Object.Destroy(game.Plugin);

        Assert.False(Harmony.HasAnyPatches("evrevo.SeaTrophies"));
    }
}
