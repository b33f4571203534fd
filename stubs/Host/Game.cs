// Stand-in for the game, not the game: its classes reduced to what the plug-in touches. The item
// database holds the items the plug-in names and the vanilla bait recipes. Methods that the
// plug-in patches are kept from inlining, so no caller bypasses a patch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>The same number for the same text on every machine and run (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = (int)2166136261;
            foreach (var c in str)
            {
                hash = (hash ^ c) * 16777619;
            }

            return hash;
        }
    }
}

/// <summary>A networked object's synced values, by the hash of their names.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> _values = new();

    public void Set(string name, object value) => _values[name.GetStableHashCode()] = value;

    public string GetString(int hash, string defaultValue = "") => _values.TryGetValue(hash, out var value) && value is string text ? text : defaultValue;

    public int GetInt(int hash, int defaultValue = 0) => _values.TryGetValue(hash, out var value) && value is int number ? number : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new();

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;
}

public class Piece : MonoBehaviour
{
    private static readonly List<Piece> s_allPieces = new();

    private void Awake() => s_allPieces.Add(this);

    private void OnDestroy() => s_allPieces.Remove(this);

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        pieces.AddRange(s_allPieces.Where(piece => Vector3.Distance(p, piece.transform.position) < radius));
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
    }
}

/// <summary>An item stand piece; it needs a ZNetView beside it.</summary>
public class ItemStand : MonoBehaviour
{
    private string m_currentItemName = string.Empty;

    /// <summary>Hangs an item: the stand's ZDO keeps its name and quality, and the stand shows it.</summary>
    public void SetItem(string itemName, int quality)
    {
        var zdo = GetComponent<ZNetView>().GetZDO();
        zdo.Set("item", itemName);
        zdo.Set("quality", quality);
        m_currentItemName = itemName;
    }

    public string GetAttachedItem() => GetComponent<ZNetView>().GetZDO().GetString("item".GetStableHashCode());
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = new GameObject(item.m_dropPrefab.name).AddComponent<ItemDrop>();
        drop.transform.position = position;
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public long m_crafterID;
        public string m_crafterName = string.Empty;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        /// <summary>Every item of this stand-in lasts 100.</summary>
        public float GetMaxDurability() => 100f;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class ObjectDB : MonoBehaviour
{
    private static readonly string[] VanillaItems =
    {
        "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9", "Fish10", "Fish11", "Fish12",
        "TrophySerpent", "TrophyTroll", "TrophyAbomination", "TrophyDraugr", "TrophyGoblin", "TrophyLox", "TrophySeeker",
        "TrophyCharredWarrior", "TrophyVolture", "TrophyDragon", "TrophyFenring", "TrophyElaking", "FishingBait",
    };

    /// <summary>Each bait is made 20 at a time from 20 FishingBait and one trophy.</summary>
    private static readonly (string Bait, string Trophy)[] VanillaBaitRecipes =
    {
        ("FishingBaitForest", "TrophyTroll"), ("FishingBaitSwamp", "TrophyAbomination"),
        ("FishingBaitPlains", "TrophyGoblin"), ("FishingBaitOcean", "TrophySerpent"),
        ("FishingBaitMistlands", "TrophyLox"), ("FishingBaitAshlands", "TrophyCharredWarrior"),
        ("FishingBaitDeepNorth", "TrophyDragon"), ("FishingBaitCave", "TrophyFenring"),
    };

    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var name in VanillaItems.Concat(VanillaBaitRecipes.Select(r => r.Bait)))
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<ItemDrop>().m_itemData.m_dropPrefab = prefab;
            m_items.Add(prefab);
        }

        foreach (var (bait, trophy) in VanillaBaitRecipes)
        {
            m_recipes.Add(new Recipe
            {
                m_item = GetItemPrefab(bait).GetComponent<ItemDrop>(),
                m_amount = 20,
                m_resources = new[]
                {
                    new Piece.Requirement { m_resItem = GetItemPrefab("FishingBait").GetComponent<ItemDrop>(), m_amount = 20 },
                    new Piece.Requirement { m_resItem = GetItemPrefab(trophy).GetComponent<ItemDrop>(), m_amount = 1 },
                },
            });
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width = 8;
    private readonly int m_height = 4;

    /// <summary>False when every slot is taken.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Count >= m_width * m_height)
        {
            return false;
        }

        m_inventory.Add(item);
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public string m_playerName = string.Empty;
    public long m_playerID;

    private readonly Inventory m_inventory = new();
    private int m_comfortLevel = 0;

    public Inventory GetInventory() => m_inventory;

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    public int GetComfortLevel() => m_comfortLevel;

    /// <summary>The stand-in world has no roofs, so a player is never in shelter.</summary>
    public bool InShelter() => false;
}

public class SE_Rested
{
    /// <summary>The base comfort of 1, and 1 more in shelter; the stand-in world has no other comfort pieces.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(bool inShelter, Vector3 position) => inShelter ? 2 : 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(Player player) => CalculateComfortLevel(player.InShelter(), player.transform.position);
}

public class Terminal : MonoBehaviour
{
    private static readonly Dictionary<string, ConsoleCommand> commands = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The lines the terminal has printed.</summary>
    public readonly List<string> m_chatBuffer = new();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private void Awake() => InitTerminal();

    /// <summary>Sets up the command list; the game's own commands are not part of the stand-in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InitTerminal()
    {
    }

    public void AddString(string text) => m_chatBuffer.Add(text);

    /// <summary>Runs a typed line: its first word names the command.</summary>
    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text, this);
        if (args.Length > 0 && commands.TryGetValue(args.Args[0], out var command))
        {
            command.Action(args);
        }
    }

    /// <summary>Registers itself under its name; the stand-in has no help list and no cheat switch.</summary>
    public class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Action = action;
            commands[command] = this;
        }

        public ConsoleEvent Action { get; }
    }

    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(string line, Terminal context)
        {
            Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public string[] Args { get; }

        public int Length => Args.Length;

        public Terminal Context { get; }
    }
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType
    {
        Center = 2,
    }

    private void Awake() => instance = this;

    /// <summary>Shows the text on screen, which in this stand-in is a console line.</summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool notifyOthers = false, bool showNow = true)
    {
        Console.WriteLine($"[MessageHud {type}] {text}");
    }
}
