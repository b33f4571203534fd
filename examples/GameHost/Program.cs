// The start: does the mod loader's and the game's part for the plug-in, and no more.
// Arguments are items for stands near the player, as Prefab:quality; each line typed on stdin is
// run in the game's terminal.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using SeaTrophies;
using UnityEngine;

Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<SeaTrophiesPlugin>();

new GameObject("ObjectDB").AddComponent<ObjectDB>();
var terminal = new GameObject("Console").AddComponent<Terminal>();
new GameObject("MessageHud").AddComponent<MessageHud>();
var player = new GameObject("Player").AddComponent<Player>();
player.m_playerName = "Viking";
player.m_playerID = 1;
Player.m_localPlayer = player;

for (var i = 0; i < args.Length; i++)
{
    var item = args[i].Split(':');
    var stand = new GameObject("itemstand");
    stand.transform.position = new Vector3(2f * MathF.Cos(i), 0f, 2f * MathF.Sin(i));
    stand.AddComponent<Piece>();
    stand.AddComponent<ZNetView>();
    stand.AddComponent<ItemStand>().SetItem(item[0], item.Length > 1 ? int.Parse(item[1]) : 1);
}

Time.Step(0.02f);
foreach (var recipe in ObjectDB.instance.m_recipes)
{
    Console.WriteLine($"Recipe: {recipe.m_amount}x {recipe.m_item.name} = "
                      + string.Join(" + ", recipe.m_resources.Select(r => $"{r.m_amount}x {r.m_resItem.name}")));
}

Console.WriteLine($"Comfort: {SE_Rested.CalculateComfortLevel(player)}");
var clock = Stopwatch.StartNew();
var printed = 0;
string? line;
while ((line = Console.ReadLine()) != null)
{
    terminal.TryRunCommand(line);
    Time.Step((float)clock.Elapsed.TotalSeconds);
    clock.Restart();
    foreach (var text in terminal.m_chatBuffer.Skip(printed))
    {
        Console.WriteLine(text);
    }

    printed = terminal.m_chatBuffer.Count;
    Console.WriteLine($"Comfort: {SE_Rested.CalculateComfortLevel(player)}");
}

UnityEngine.Object.Destroy(loader);
