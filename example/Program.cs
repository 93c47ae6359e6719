// The example host: loads the plugin from this folder's BepInEx/plugins as the game would, then
// shows the tar chain at work.  Options: --server FILE (join a server whose .cfg that file is),
// --language NAME (English by default).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // A flag given without a value counts as absent, so English is used then, as when no
        // --language is passed.
        string language = Option(args, "--language") ?? "English";
        string server = Option(args, "--server");

        // Plugins load from the folder the program runs in, then prefabs and the world are set up
        // in the chosen language; a named server is joined only after the world has loaded.
        Host.LoadPlugins(AppContext.BaseDirectory);
        Host.SignalPrefabsAvailable(language);
        Host.LoadWorld();
        if (server != null)
        {
            Host.JoinServer(server);
        }

        Recipe recipe = Host.RecipeFor("Tyrispik");
        Console.WriteLine($"Tyrispik recipe at {recipe.m_craftingStation.name}: " +
            string.Join(", ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name}")));
        Smelter drying = Host.SmelterFor("Tyrispik");
        Fermenter.ItemConversion burning = Host.FermenterPrefab.m_conversion.Find(c => c.m_from.name == "TyrispikDried");
        Console.WriteLine($"Drying at {drying.name}: Tyrispik -> TyrispikDried");
        Console.WriteLine($"Burning at {Host.FermenterPrefab.name}: {burning.m_from.name} -> {burning.m_producedItems} {burning.m_to.name}");
        foreach (string name in new[] { "Tyrispik", "TyrispikDried" })
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // Passing true includes inactive children, so the first mesh is found even when its
            // object is switched off.
            MeshFilter model = prefab.GetComponentsInChildren<MeshFilter>(true)[0];
            Sprite icon = shared.m_icons[0];
            Console.WriteLine($"{name}: \"{Localization.instance.Localize(shared.m_name)}\", icon {icon.texture.name} " +
                $"{icon.rect.width}x{icon.rect.height}, mesh {model.sharedMesh.name} of {model.sharedMesh.vertexCount} vertices at scale {model.transform.localScale.x}");
        }

        Smelter station = Host.Place(drying);
        // CopperOre goes in after the two Tyrispik, so the same smelter also shows its own
        // product.
        string[] queue = { "Tyrispik", "Tyrispik", "CopperOre" };
        Array.ForEach(queue, item => station.AddOre(item));
        Console.WriteLine($"Drying {string.Join(", ", queue)} in {station.name}:");
        double start = ZNet.Time;
        // One drop is expected per queued item, so the loop ends after three drops; made is raised
        // only inside, per drop, not in the for header.
        for (int made = 0; made < queue.Length;)
        {
            // Each tick runs UpdateSmelter and yields the drops it produced, which may be none.
            foreach (ItemDrop drop in Host.Tick(station.UpdateSmelter))
            {
                Console.WriteLine($"  after {ZNet.Time - start} s: {drop.name}");
                made++;
            }
        }

        Fermenter fermenter = Host.Place(Host.FermenterPrefab);
        fermenter.AddItem("TyrispikDried");
        Console.WriteLine($"Burning TyrispikDried in {fermenter.name}:");
        start = ZNet.Time;
        List<ItemDrop> tapped;
        do
        {
            // Tap yields no drops until the batch has finished, so ticking goes on until the first
            // non-empty list.
            tapped = Host.Tick(() => fermenter.Tap(false));
        }
        while (tapped.Count == 0);
        // Drops are grouped by name and counted, so fifty Tar drops print as "50 Tar".
        Console.WriteLine($"  done and tapped after {ZNet.Time - start} s: " +
            string.Join(", ", tapped.GroupBy(d => d.name).Select(g => $"{g.Count()} {g.Key}")));

        Host.Quit();
    }

    /// <summary>
    /// Only the first occurrence of name counts and its value is the next argument: { "--server",
    /// "a.cfg" } gives "a.cfg", while a trailing "--server" gives null, so no server is joined.
    /// </summary>
    private static string Option(string[] args, string name)
    {
        int at = Array.IndexOf(args, name);
        return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
    }
}
