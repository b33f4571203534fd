/*
 * Places trophies on item stands around the session's player and checks the comfort bonus the
 * plug-in adds. Fish score by quality band, once each at their best band. The serpent trophy and a
 * full collection add more, while stands out of reach or holding other items add nothing. An
 * edited config is reread on a 30-second check, except when the game is a client of a server.
 */
using System.IO;
using System.Text.RegularExpressions;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using Xunit;

namespace SeaTrophies.Tests;

public class ComfortTests
{
    private static readonly string[] Collection =
    {
        "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9", "Fish10", "Fish11", "Fish12", "TrophySerpent",
    };

    [Fact]
    public void CatchesOnNearbyStandsAddComfort()
    {
        using var game = new GameSession();
        game.Stand("Fish2(Clone)", 5);
        game.Stand("$animal_fish1", 4);
        game.Stand("TrophySerpent", 1);

        // A prefab name with (Clone) and a $animal_ name both resolve to their fish: quality 5
        // gives 2 and quality 4 gives 1, while the serpent trophy at quality 1 still gives 2.
        Assert.Equal(2 + 1 + 2, game.Bonus);
    }

    [Fact]
    public void FishCountOnceAtTheirBestQualityBand()
    {
        using var game = new GameSession();
        game.Stand("Fish1", 3);
        Assert.Equal(0, game.Bonus);

        game.Stand("Fish1", 4);
        game.Stand("Fish1", 4);
        Assert.Equal(1, game.Bonus);

        game.Stand("Fish1", 5);
        game.Stand("Fish3", 6);
        // Fish1's best band rises to 2 at quality 5, and quality 6 still counts as the top band,
        // so the total is 2 + 2.
        Assert.Equal(2 + 2, game.Bonus);
    }

    [Fact]
    public void StandsOutOfReachOrEmptyCountForNothing()
    {
        using var game = new GameSession();
        game.Stand("Fish1", 5, distance: 11f);
        game.Stand(null);
        game.Stand("$item_serpentscale");
        Assert.Equal(0, game.Bonus);

        game.Stand("Fish1", 5, distance: 9f);
        Assert.Equal(2, game.Bonus);
    }

    [Fact]
    public void CompleteCollectionAddsItsBonusAndShowsTheMessageOnce()
    {
        using var game = new GameSession();
        game.Add<MessageHud>("MessageHud");
        foreach (var item in Collection)
        {
            game.Stand(item, 5);
        }

        // Twelve fish at 2 plus the serpent at 2 make 26, and the collection bonus adds 2; reading
        // Bonus twice checks that the message still appears only once.
        Assert.Equal(28, game.Bonus);
        Assert.Equal(28, game.Bonus);

        Assert.Single(Regex.Matches(game.Output, @"\[MessageHud Center\] Njord smiles upon your collection"));
        Assert.Contains(game.Player.m_playerName + ":" + game.Player.m_playerID,
            File.ReadAllLines(Path.Combine(game.ConfigDir, "SeaTrophies.collection_seen")));
    }

    [Fact]
    public void CollectionBonusOfZeroAddsNothing()
    {
        using var game = new GameSession("[2 - Comfort - General]\nCollection Complete Bonus = 0\n");
        foreach (var item in Collection)
        {
            game.Stand(item, 5);
        }

        Assert.Equal(26, game.Bonus);
    }

    [Fact]
    public void EditedConfigIsReloadedWithinThirtySeconds()
    {
        using var game = new GameSession();
        game.Stand("Fish1", 5);
        Time.Step(30f);
        // The edit comes right after a 30-second step, so 29 more seconds do not reach the next
        // check, and one more second does.
        game.EditConfig("Perch = 2", "Perch = 3");

        Time.Step(29f);
        Assert.DoesNotContain("Config file changed", game.Output);

        Time.Step(1f);
        Assert.Contains("Config file changed on disk. Reloaded 1 value(s): Q5 Perch 2 -> 3", game.Output);
        Assert.Equal(SE_Rested.CalculateComfortLevel(game.Player), game.Player.GetComfortLevel());
        Assert.Equal(3, game.Bonus);
    }

    [Fact]
    public void ClientOfAServerSkipsTheReload()
    {
        using var game = new GameSession();
        // With the sync no longer the source of truth, the same edit and a full 30 seconds must
        // leave the bonus at the old value.
        game.Stand("Fish1", 5);
        ((ConfigSync)AccessTools.Field(typeof(SeaTrophiesPlugin), "_configSync").GetValue(game.Plugin)!).IsSourceOfTruth = false;
        game.EditConfig("Perch = 2", "Perch = 3");

        Time.Step(30f);

        Assert.DoesNotContain("Config file changed", game.Output);
        Assert.Equal(2, game.Bonus);
    }
}
