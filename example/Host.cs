// The host's part, done as the game does it, for the example and the tests: load the plugins of a
// game folder, signal the game's prefabs available, load the world, join a server, place stations
// and run the game clock, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public static void LoadPlugins(string gameDirectory) => Chainloader.Start(gameDirectory);

    // As at the game's start menu.
    public static void SignalPrefabsAvailable(string language)
    {
        Localization.instance.SetupLanguage(language);
        PrefabManager.SignalVanillaPrefabsAvailable();
    }

    public static void LoadWorld()
    {
        SceneManager.LoadScene("main");
        new GameObject("_NetScene").AddComponent<ZNetScene>();
        new GameObject("_GameMain").AddComponent<ObjectDB>();
    }

    // The server sends its values from its own .cfg file.
    public static void JoinServer(string serverConfig) => SynchronizationManager.ApplyServerValues(ConfigFile.Read(serverConfig));

    public static Recipe RecipeFor(string item) => ObjectDB.instance.m_recipes.Find(r => r.m_item.name == item);

    // The station prefab of the world whose conversions take the item.
    public static Smelter SmelterFor(string item) =>
        ZNetScene.instance.m_prefabs.Select(p => p.GetComponent<Smelter>()).First(s => s != null && s.m_conversion.Exists(c => c.m_from.name == item));

    public static Fermenter FermenterPrefab => ZNetScene.instance.GetPrefab("fermenter").GetComponent<Fermenter>();

    // A station built in the world from its prefab.
    public static T Place<T>(T prefab) where T : Component => UnityEngine.Object.Instantiate(prefab);

    // Advances the game clock by a second and lets the station work; the drops it made.
    public static List<ItemDrop> Tick(Action update)
    {
        int before = ItemDrop.s_instances.Count;
        ZNet.Time += 1;
        update();
        return ItemDrop.s_instances.Skip(before).ToList();
    }

    public static void Quit() => UnityEngine.Object.Destroy(Chainloader.ManagerObject);
}
