// Stand-in for the game (Valheim's assembly_valheim), which can't be had here: items, recipes and
// the object database, with only the members that the mod and the other stand-ins call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    // Every drop made in the world, in the order it appeared.
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    public bool m_cheated;

    // Records a new drop in the world; a cheated one is marked so.
    public static void OnCreateNew(ItemDrop item, bool cheated)
    {
        item.m_cheated = cheated;
        s_instances.Add(item);
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public float m_weight = 1f;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class CraftingStation : MonoBehaviour
{
}

// Wakes with the world ("main") scene and holds every item and recipe of the game.
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }

    public List<GameObject> m_items = new List<GameObject>();

    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_items.AddRange(VanillaPrefabs.All.Where(p => p.GetComponent<ItemDrop>() != null));
    }
}

// Wakes with the world scene and holds every prefab that can be spawned in it.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }

    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_prefabs.AddRange(VanillaPrefabs.All);
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);

    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
}

// The game clock in seconds, which the host advances as the game runs.
public static class ZNet
{
    public static double Time;
}

public static class StringExtensionMethods
{
    // A hash of the text that is the same in every run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string text)
    {
        int hash = 17;
        foreach (char c in text)
        {
            hash = unchecked(hash * 31 + c);
        }
        return hash;
    }
}

// The texts of the selected language, looked up by key.
public class Localization
{
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance { get; } = new Localization();

    // The game sets up a language at start and whenever the player picks another.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language) => m_words.Clear();

    public void AddWord(string key, string text) => m_words[key] = text;

    // "$key" becomes the text of that key where there is one.
    public string Localize(string text) =>
        text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out string word) ? word : text;
}
