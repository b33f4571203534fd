/*
 * Checks, through a GameSession, that the plug-in swaps ObjectDB's bait recipes for balanced ones
 * one frame after the database is added, puts the vanilla ones back once the setting is off, and
 * that the st_spawncollection console command fills the player's inventory with the collection.
 * Each test builds its own session and disposes it at the end through using.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SeaTrophies.Tests;

public class BaitAndCommandTests
{
    /// <summary>
    /// Renders a bait's recipe as "amount = n item + n item", e.g. "20 = 20 FishingBait + 1
    /// TrophySerpent"; Single throws if the bait has no recipe or more than one, which fails the
    /// test.
    /// </summary>
    private static string Recipe(string bait)
    {
        var recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == bait);
        return $"{recipe.m_amount} = " + string.Join(" + ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name}"));
    }

    [Fact]
    public void BaitRecipesAreBalancedAFrameAfterTheItemDatabaseWakes()
    {
        using var game = new GameSession();
        game.Add<ObjectDB>("ObjectDB");
        Assert.Equal("20 = 20 FishingBait + 1 TrophySerpent", Recipe("FishingBaitOcean"));

        Time.Step(0.02f);

        Assert.Equal("40 = 40 FishingBait + 1 TrophySerpent", Recipe("FishingBaitOcean"));
        Assert.Equal("20 = 20 FishingBait + 1 TrophyDraugr", Recipe("FishingBaitSwamp"));
        Assert.Equal("30 = 30 FishingBait + 1 TrophySeeker", Recipe("FishingBaitMistlands"));
        Assert.Equal("20 = 20 FishingBait + 1 TrophyTroll", Recipe("FishingBaitForest"));
        Assert.Contains("Balanced bait recipes active (5 recipe(s) adjusted).", game.Output);
    }

    [Fact]
    public void TurnedOffTheNextSetupRestoresVanillaRecipes()
    {
        using var game = new GameSession();
        var balanced = game.Add<ObjectDB>("ObjectDB");
        Time.Step(0.02f);
        // Thirty seconds later the plug-in has reread the edited file, so the second ObjectDB,
        // seeded from the balanced one by CopyOtherDB, must still end with vanilla recipes after
        // its frame.
        game.EditConfig("Balanced Bait Recipes = true", "Balanced Bait Recipes = false");
        Time.Step(30f);

        game.Add<ObjectDB>("ObjectDB").CopyOtherDB(balanced);
        Time.Step(0.02f);

        Assert.Equal("20 = 20 FishingBait + 1 TrophySerpent", Recipe("FishingBaitOcean"));
        Assert.Equal("20 = 20 FishingBait + 1 TrophyAbomination", Recipe("FishingBaitSwamp"));
        Assert.Equal("20 = 20 FishingBait + 1 TrophyLox", Recipe("FishingBaitMistlands"));
        Assert.Contains("Vanilla bait recipes restored (5).", game.Output);
    }

    [Theory]
    [InlineData("st_spawncollection 4", 4)]
    [InlineData("st_spawncollection 7", 5)]
    public void SpawnCollectionFillsTheInventoryAtTheQualityAsked(string line, int quality)
    {
        using var game = new GameSession();
        game.Add<ObjectDB>("ObjectDB");
        var terminal = game.Add<Terminal>("Console");

        terminal.TryRunCommand(line);

        Assert.Equal($"Sea Trophies: spawned 13 item(s) at quality {quality}. Hang them on item stands to test the collection bonus.", terminal.m_chatBuffer.Last());
        var items = game.Player.GetInventory().GetAllItems();
        Assert.Equal(13, items.Count);
        Assert.All(items.Where(i => i.m_dropPrefab.name.StartsWith("Fish")), i => Assert.Equal(quality, i.m_quality));
        Assert.Equal(1, items.Single(i => i.m_dropPrefab.name == "TrophySerpent").m_quality);
    }
}
