/*
 * Registers a three-step item chain once the base game prefabs are loaded, and keeps its amounts
 * in line with the settings. Awake builds the settings object and hooks AddContent, which
 * unsubscribes itself and calls EnsureContent. EnsureContent clones two new items from existing
 * prefabs and adds a drying conversion and a fermenter conversion, all driven by values read from
 * Cfg. A static flag makes registration run at most once. Later setting changes, whether local or
 * synchronised from the server, go through ApplyLiveSettings, which edits the registered recipe
 * and fermenter conversion in place instead of registering again.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace TarDistillation
{
    /// <summary>
    ///     TarDistillation adds a tar chain:
    ///
    ///       Crafting station: core wood (+ optional resin) -> Tyrispik.
    ///       Drying station:   Tyrispik -> dried Tyrispik.
    ///       Fermenter:        dried Tyrispik -> tar.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class TarDistillationPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "brilato.valheim.tardistillation";
        public const string PluginName = "TarDistillation";
        public const string PluginVersion = "0.0.5";

        public const string SpikPrefab = "Tyrispik";
        public const string DriedSpikPrefab = "TyrispikDried";

        private const string CoreWoodPrefab = "RoundLog";
        private const string ResinPrefab = "Resin";
        private const string ElderBarkPrefab = "ElderBark";

        /// <summary>
        /// Set when registration begins and never cleared, so EnsureContent does its work at most
        /// once however often it is called.
        /// </summary>
        private static bool contentCreated;

        private Harmony harmony;

        /// <summary>
        /// Null until Awake runs; EnsureContent returns early while it is null.
        /// </summary>
        internal static ModConfig Cfg { get; private set; }

        private void Awake()
        {
            Cfg = new ModConfig(Config);
            ModLocalization.Register();

            // Apply settings whenever they change locally and every time they arrive from the server.
            PrefabManager.OnVanillaPrefabsAvailable += AddContent;
            Cfg.ValuesChanged += ApplyLiveSettings;
            SynchronizationManager.OnConfigurationSynchronized += (_, _) => ApplyLiveSettings();

            harmony = new Harmony(PluginGuid);
            harmony.PatchAll();
        }

        private void OnDestroy()
        {
            // The null-conditional covers destruction before Awake assigned the Harmony instance;
            // only patches made under this plugin's ID are removed.
            harmony?.UnpatchSelf();
        }

        private void AddContent()
        {
            // Unsubscribing first stops a repeated prefab event from calling in again, though the
            // flag in EnsureContent would also block a second registration.
            PrefabManager.OnVanillaPrefabsAvailable -= AddContent;
            EnsureContent();
        }

        /// <summary>
        ///     Register the tar chain. Idempotent.
        /// </summary>
        internal static void EnsureContent()
        {
            if (contentCreated || Cfg == null)
            {
                return;
            }

            // Nothing can be cloned until the core wood prefab is available; a later call tries again.
            if (PrefabManager.Instance.GetPrefab(CoreWoodPrefab) == null)
            {
                return;
            }

            // Set before the work starts, so an exception in the try block leaves the chain
            // unregistered instead of being retried on a later call.
            contentCreated = true;

            try
            {
                AddSpik();
                AddDriedSpik();
                AddConversions();

                Jotunn.Logger.LogInfo(
                    $"Tar chain: {Cfg.CoreWoodPerBatch.Value} core wood + {Cfg.ResinPerBatch.Value} resin " +
                    "to one spik, dried in " + Smelters.GetInternalName(Cfg.DryingStation.Value) + ", " +
                    $"fermented into {Cfg.TarPerBatch.Value} tar and {Cfg.CoalPerBatch.Value} coal");
            }
            catch (System.Exception e)
            {
                Jotunn.Logger.LogError($"Could not register the tar chain: {e}");
            }
        }

        private static void AddSpik()
        {
            // The spik is a clone of the core wood prefab, renamed and reweighted, with a recipe
            // at the configured splitting station.
            CustomItem spik = new CustomItem(SpikPrefab, CoreWoodPrefab, new ItemConfig
            {
                Name = ModLocalization.SpikName,
                Description = ModLocalization.SpikDescription,
                Amount = 1,
                Weight = 4f,
                StackSize = 50,
                CraftingStation = CraftingStations.GetInternalName(Cfg.SplittingStation.Value),
                Requirements = BuildSpikRequirements()
            });

            ItemVisuals.Apply(spik.ItemPrefab, spik.ItemDrop.m_itemData.m_shared, SpikPrefab);

            ItemManager.Instance.AddItem(spik);
        }

        private static RequirementConfig[] BuildSpikRequirements()
        {
            // With CoreWoodPerBatch 10 and ResinPerBatch 2 the result is [RoundLog x10, Resin x2];
            // with ResinPerBatch 0 it is only [RoundLog x10].
            List<RequirementConfig> result = new List<RequirementConfig>
            {
                new RequirementConfig { Item = CoreWoodPrefab, Amount = Cfg.CoreWoodPerBatch.Value }
            };

            // Zero omits the resin.
            if (Cfg.ResinPerBatch.Value > 0)
            {
                result.Add(new RequirementConfig { Item = ResinPrefab, Amount = Cfg.ResinPerBatch.Value });
            }

            return result.ToArray();
        }

        private static void AddDriedSpik()
        {
            // Cloned from elder bark without an ItemConfig, so its name, description, weight and
            // stack size are written directly into the shared item data below.
            CustomItem dried = new CustomItem(DriedSpikPrefab, ElderBarkPrefab);

            ItemDrop.ItemData.SharedData shared = dried.ItemDrop.m_itemData.m_shared;
            shared.m_name = ModLocalization.DriedName;
            shared.m_description = ModLocalization.DriedDescription;
            shared.m_weight = 3f;
            shared.m_maxStackSize = 50;

            ItemVisuals.Apply(dried.ItemPrefab, shared, DriedSpikPrefab);

            ItemManager.Instance.AddItem(dried);
        }

        private static void AddConversions()
        {
            ItemManager itemManager = ItemManager.Instance;

            // The drying station is read from Cfg only here; ApplyLiveSettings does not move the
            // conversion if that setting changes later.
            itemManager.AddItemConversion(new CustomItemConversion(new SmelterConversionConfig
            {
                Station = Smelters.GetInternalName(Cfg.DryingStation.Value),
                FromItem = SpikPrefab,
                ToItem = DriedSpikPrefab
            }));

            // Each dried spik fermented yields TarPerBatch tar, so a value of 3 gives three tar
            // per item; UpdateFermenterYield rewrites this count on later setting changes.
            itemManager.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
            {
                Station = Fermenters.Fermenter,
                FromItem = DriedSpikPrefab,
                ToItem = TarPrefab,
                ProducedItems = Cfg.TarPerBatch.Value
            }));
        }

        /// <summary>
        ///     Push changed settings into the content assets.
        /// </summary>
        private static void ApplyLiveSettings()
        {
            // UpdateRecipe and UpdateFermenterYield return without changes when their game objects
            // or matching entries do not exist yet, so calling this early has no effect on them.
            UpdateRecipe();
            UpdateFermenterYield();
            ItemVisuals.ApplyScale();
        }

        private const string TarPrefab = "Tar";

        private static void UpdateRecipe()
        {
            ObjectDB objectDb = ObjectDB.instance;
            if (objectDb == null || objectDb.m_recipes == null)
            {
                return;
            }

            // Finds the spik recipe by the name of its output prefab. Only amounts on requirements
            // that already exist are changed. A resin requirement left out at registration because
            // ResinPerBatch was zero is not added here.
            foreach (Recipe recipe in objectDb.m_recipes)
            {
                if (recipe == null || recipe.m_item == null || recipe.m_item.name != SpikPrefab)
                {
                    continue;
                }

                foreach (Piece.Requirement requirement in recipe.m_resources)
                {
                    if (requirement?.m_resItem == null)
                    {
                        continue;
                    }

                    if (requirement.m_resItem.name == CoreWoodPrefab)
                    {
                        requirement.m_amount = Cfg.CoreWoodPerBatch.Value;
                    }
                    else if (requirement.m_resItem.name == ResinPrefab)
                    {
                        requirement.m_amount = Cfg.ResinPerBatch.Value;
                    }
                }
            }
        }

        private static void UpdateFermenterYield()
        {
            ZNetScene zNetScene = ZNetScene.instance;
            if (zNetScene == null)
            {
                return;
            }

            // Edits the conversion list on the fermenter prefab itself, matching the dried spik
            // conversion by its source prefab name.
            GameObject fermenterPrefab = zNetScene.GetPrefab(Fermenters.Fermenter);
            Fermenter fermenter = fermenterPrefab == null ? null : fermenterPrefab.GetComponent<Fermenter>();
            if (fermenter?.m_conversion == null)
            {
                return;
            }

            foreach (Fermenter.ItemConversion conversion in fermenter.m_conversion)
            {
                if (conversion?.m_from != null && conversion.m_from.name == DriedSpikPrefab)
                {
                    // Every conversion whose source is the dried spik gets the current tar count,
                    // so duplicates stay consistent.
                    conversion.m_producedItems = Cfg.TarPerBatch.Value;
                }
            }
        }
    }
}
