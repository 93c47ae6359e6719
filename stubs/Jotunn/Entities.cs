// Small working replacement for Jotunn's entities: a custom item cloned from a game prefab with
// its recipe, a station conversion, and a mod's translations.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        // A copy of the game's prefab under the new name.
        public CustomItem(string name, string basePrefabName)
        {
            ItemPrefab = Object.Instantiate(PrefabManager.Instance.GetPrefab(basePrefabName));
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
        }

        // With a config: its texts, weight and stack size, and a recipe at its station.
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig) : this(name, basePrefabName)
        {
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            shared.m_name = itemConfig.Name;
            shared.m_description = itemConfig.Description;
            shared.m_weight = itemConfig.Weight;
            shared.m_maxStackSize = itemConfig.StackSize;

            PrefabManager prefabs = PrefabManager.Instance;
            Recipe = new Recipe
            {
                name = "Recipe_" + name,
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_craftingStation = prefabs.GetPrefab(itemConfig.CraftingStation)?.GetComponent<CraftingStation>(),
                m_resources = itemConfig.Requirements.Select(r => new Piece.Requirement
                {
                    m_resItem = prefabs.GetPrefab(r.Item)?.GetComponent<ItemDrop>(),
                    m_amount = r.Amount
                }).ToArray()
            };
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }

        // Null for an item made without a config.
        public Recipe Recipe { get; }
    }

    public class CustomItemConversion
    {
        public CustomItemConversion(ConversionConfig config) => Config = config;

        public ConversionConfig Config { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, Dictionary<string, string> localization)
        {
            if (!languages.TryGetValue(language, out Dictionary<string, string> words))
            {
                languages[language] = words = new Dictionary<string, string>();
            }
            foreach (KeyValuePair<string, string> pair in localization)
            {
                words[pair.Key] = pair.Value;
            }
        }

        internal IEnumerable<KeyValuePair<string, string>> GetTranslations(string language) =>
            languages.GetValueOrDefault(language) ?? new Dictionary<string, string>();
    }
}
