// Stand-in for the game (Valheim's assembly_valheim): the smelter-type and fermenter stations,
// run on the game clock, and the game's own prefabs, there before any world loads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    public float m_secPerProduct = 30f;

    public Transform m_outputPoint;

    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private readonly List<string> m_queue = new List<string>();

    private double m_lastProduct;

    // Puts an item at the back of the queue; false for one the station does not take.
    public bool AddOre(string name)
    {
        if (!m_conversion.Exists(c => c.m_from.name == name))
        {
            return false;
        }
        if (m_queue.Count == 0)
        {
            m_lastProduct = ZNet.Time;
        }
        m_queue.Add(name);
        return true;
    }

    private string GetQueuedOre() => m_queue.Count > 0 ? m_queue[0] : "";

    // Called by the game as its clock runs: once m_secPerProduct has passed since the last
    // product, the head of the queue comes out as its product.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSmelter()
    {
        string ore = GetQueuedOre();
        if (ore == "" || ZNet.Time - m_lastProduct < m_secPerProduct)
        {
            return;
        }
        m_queue.RemoveAt(0);
        m_lastProduct = ZNet.Time;
        ItemDrop product = m_conversion.Find(c => c.m_from.name == ore).m_to;
        ItemDrop.OnCreateNew(Instantiate(product, m_outputPoint.position, Quaternion.identity), false);
    }

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Fermenter : MonoBehaviour
{
    public float m_fermentationDuration = 2400f;

    public Transform m_outputPoint;

    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private string m_content = "";

    private double m_start;

    private int m_delayedTapItem;

    private bool m_delayedTapItemCheated;

    // Starts a batch; false while one is in or for an item the fermenter does not take.
    public bool AddItem(string name)
    {
        if (m_content != "" || GetConversion(name.GetStableHashCode()) == null)
        {
            return false;
        }
        m_content = name;
        m_start = ZNet.Time;
        return true;
    }

    private int GetContent() => m_content == "" ? 0 : m_content.GetStableHashCode();

    // Seconds since the batch went in; -1 when empty.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private double GetFermentationTime() => m_content == "" ? -1 : ZNet.Time - m_start;

    // A player taps a finished batch; false while there is none.
    public bool Tap(bool cheated)
    {
        if (m_content == "" || GetFermentationTime() < m_fermentationDuration)
        {
            return false;
        }
        m_delayedTapItem = GetContent();
        m_delayedTapItemCheated = cheated;
        m_content = "";
        DelayedTap();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DelayedTap()
    {
        ItemConversion conversion = GetConversion(m_delayedTapItem);
        for (int i = 0; i < conversion.m_producedItems; i++)
        {
            ItemDrop.OnCreateNew(Instantiate(conversion.m_to, m_outputPoint.position, Quaternion.identity), m_delayedTapItemCheated);
        }
    }

    private ItemConversion GetConversion(int hash) => m_conversion.Find(c => c.m_from.name.GetStableHashCode() == hash);

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }
}

public static class VanillaPrefabs
{
    public static readonly List<GameObject> All = new List<GameObject>();

    static VanillaPrefabs()
    {
        foreach (string name in new[] { "RoundLog", "Resin", "ElderBark", "Tar", "Coal" })
        {
            Item(name);
        }
        foreach (string name in new[] { "piece_workbench", "forge", "piece_artisanstation" })
        {
            Prefab<CraftingStation>(name);
        }

        ItemDrop ore = Item("CopperOre");
        ItemDrop bar = Item("Copper");
        foreach ((string name, float seconds) in new[] { ("smelter", 30f), ("blastfurnace", 60f), ("charcoal_kiln", 20f) })
        {
            Smelter smelter = Prefab<Smelter>(name);
            smelter.m_secPerProduct = seconds;
            smelter.m_outputPoint = Output(smelter);
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = ore, m_to = bar });
        }

        Fermenter fermenter = Prefab<Fermenter>("fermenter");
        fermenter.m_outputPoint = Output(fermenter);
        fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = Item("MeadBaseTasty"), m_to = Item("MeadTasty"), m_producedItems = 6 });
    }

    // An item with its icon and a model child holding a mesh and a material.
    private static ItemDrop Item(string name)
    {
        ItemDrop item = Prefab<ItemDrop>(name);
        item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        var icon = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name + "_icon" };
        item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };

        var model = new GameObject("model");
        model.transform.SetParent(item.transform);
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, vertices = new Vector3[24] };
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material("_MainTex", "_Color") { name = name };
        return item;
    }

    private static T Prefab<T>(string name) where T : Component
    {
        var prefab = new GameObject(name);
        All.Add(prefab);
        return prefab.AddComponent<T>();
    }

    private static Transform Output(Component station)
    {
        var output = new GameObject("output");
        output.transform.SetParent(station.transform);
        output.transform.position = new Vector3(0, 1, 1);
        return output.transform;
    }
}
