// One loaded game for the whole test run, started by the example's host steps, and the player's
// steps that the tests repeat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static readonly StringWriter Log = new StringWriter();

    public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "brilato.valheim.tardistillation.cfg");

    public static bool ContentAtStartMenu { get; private set; }

    private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
    {
        Console.SetOut(Log);
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, "[1 - Splitting]\nSplitting station = Workbnch\nCore wood per batch = 4\nResin per batch = 0\n" +
            "[3 - Burning]\nTar per batch = 500\n");
        Host.LoadPlugins(AppContext.BaseDirectory);
        new GameObject("_GameMain").AddComponent<ObjectDB>();
        ContentAtStartMenu = PrefabManager.Instance.GetPrefab("Tyrispik") != null;
        Host.SignalPrefabsAvailable("English");
        Host.LoadWorld();
        return true;
    });

    public static void Load() => _ = Loaded.Value;

    // Dries the items in a new drying station; when each product came out, in seconds.
    public static List<(double, string)> Dry(params string[] items)
    {
        Smelter station = Host.Place(Host.SmelterFor("Tyrispik"));
        Array.ForEach(items, item => station.AddOre(item));
        double start = ZNet.Time;
        var products = new List<(double, string)>();
        while (products.Count < items.Length && ZNet.Time - start < 10000)
        {
            products.AddRange(Host.Tick(station.UpdateSmelter).Select(d => (ZNet.Time - start, d.name)));
        }
        return products;
    }

    // Burns the item in a new fermenter and taps it once done; when that was, and what it dropped.
    public static (double, List<ItemDrop>) Burn(string item, bool cheated = false)
    {
        Fermenter fermenter = Host.Place(Host.FermenterPrefab);
        fermenter.AddItem(item);
        double start = ZNet.Time;
        List<ItemDrop> drops;
        do
        {
            drops = Host.Tick(() => fermenter.Tap(cheated));
        }
        while (drops.Count == 0 && ZNet.Time - start < 10000);
        return (ZNet.Time - start, drops);
    }

    public static int Count(this List<ItemDrop> drops, string name) => drops.Count(d => d.name == name);

    public static Vector3 Scale(string prefab) => ZNetScene.instance.GetPrefab(prefab).GetComponentsInChildren<MeshFilter>(true)[0].transform.localScale;
}
