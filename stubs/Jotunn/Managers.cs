// Small working replacement for Jotunn's managers: they put the mod's items, recipes, conversions
// and texts into the game as it loads, and apply a server's settings on joining.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager instance;

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static PrefabManager Instance => instance ??= new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        // The host calls this once the game's prefabs are loaded, as at the game's start menu.
        public static void SignalVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        // A custom item's prefab or the game's; null when there is none.
        public GameObject GetPrefab(string name) =>
            prefabs.GetValueOrDefault(name) ?? VanillaPrefabs.All.Find(p => p.name == name);

        internal void AddPrefab(GameObject prefab) => prefabs[prefab.name] = prefab;
    }

    public class ItemManager
    {
        private static ItemManager instance;

        private readonly List<CustomItem> items = new List<CustomItem>();

        private ItemManager()
        {
            Main.Postfix(typeof(ZNetScene), "Awake", typeof(ItemManager), nameof(RegisterPrefabs));
            Main.Postfix(typeof(ObjectDB), "Awake", typeof(ItemManager), nameof(RegisterItems));
        }

        public static ItemManager Instance => instance ??= new ItemManager();

        // Into ZNetScene and ObjectDB when they wake, and at once where they are awake already.
        public void AddItem(CustomItem customItem)
        {
            items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            if (ZNetScene.instance != null)
            {
                ZNetScene.instance.m_prefabs.Add(customItem.ItemPrefab);
            }
            if (ObjectDB.instance != null)
            {
                Register(ObjectDB.instance, customItem);
            }
        }

        // Adds the conversion to the station prefab that the config names.
        public void AddItemConversion(CustomItemConversion conversion)
        {
            ConversionConfig config = conversion.Config;
            PrefabManager prefabs = PrefabManager.Instance;
            GameObject station = prefabs.GetPrefab(config.Station);
            ItemDrop from = prefabs.GetPrefab(config.FromItem).GetComponent<ItemDrop>();
            ItemDrop to = prefabs.GetPrefab(config.ToItem).GetComponent<ItemDrop>();
            if (config is FermenterConversionConfig fermenter)
            {
                station.GetComponent<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion { m_from = from, m_to = to, m_producedItems = fermenter.ProducedItems });
            }
            else
            {
                station.GetComponent<Smelter>().m_conversion.Add(new Smelter.ItemConversion { m_from = from, m_to = to });
            }
        }

        private static void Register(ObjectDB objectDb, CustomItem item)
        {
            objectDb.m_items.Add(item.ItemPrefab);
            if (item.Recipe != null)
            {
                objectDb.m_recipes.Add(item.Recipe);
            }
        }

        private static void RegisterPrefabs(ZNetScene __instance) =>
            __instance.m_prefabs.AddRange(Instance.items.Select(i => i.ItemPrefab));

        private static void RegisterItems(ObjectDB __instance) => Instance.items.ForEach(i => Register(__instance, i));
    }

    public class LocalizationManager
    {
        private static LocalizationManager instance;

        private readonly CustomLocalization localization = new CustomLocalization();

        private LocalizationManager() =>
            Main.Postfix(typeof(Localization), nameof(Localization.SetupLanguage), typeof(LocalizationManager), nameof(AddWords));

        public static LocalizationManager Instance => instance ??= new LocalizationManager();

        public CustomLocalization GetLocalization() => localization;

        // The texts for the language that the game sets up reach its lookup.
        private static void AddWords(Localization __instance, string language)
        {
            foreach (KeyValuePair<string, string> word in Instance.localization.GetTranslations(language))
            {
                __instance.AddWord(word.Key, word.Value);
            }
        }
    }

    public static class SynchronizationManager
    {
        public static event EventHandler OnConfigurationSynchronized;

        // On joining a server, the host hands over the server's values as the server sends them:
        // each admin-only entry of the loaded plugins takes the server's value for this session
        // (the local file keeps its own); the other entries stay local.
        public static void ApplyServerValues(IDictionary<ConfigDefinition, string> values)
        {
            foreach (ConfigFile config in Chainloader.Plugins.Values.Select(p => p.Config))
            {
                config.SaveOnConfigSet = false;
                foreach (ConfigEntryBase entry in config.Entries.Where(IsAdminOnly))
                {
                    if (values.TryGetValue(entry.Definition, out string value))
                    {
                        entry.SetSerializedValue(value);
                    }
                }
                config.SaveOnConfigSet = true;
            }
            OnConfigurationSynchronized?.Invoke(null, EventArgs.Empty);
        }

        // Each mod declares its own attributes class, so the flag is read by its field name.
        private static bool IsAdminOnly(ConfigEntryBase entry) =>
            entry.Description.Tags.Any(tag => tag?.GetType().GetField("IsAdminOnly")?.GetValue(tag) is true);
    }
}
