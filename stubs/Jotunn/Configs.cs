// Small working replacement for Jotunn's configuration classes: what an item, its recipe and a
// station conversion are made of, and the game's station names behind the friendly ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; } = 1;
        public float Weight { get; set; }
        public int StackSize { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
    }

    public abstract class ConversionConfig
    {
        public string Station { get; set; }
        public string FromItem { get; set; }
        public string ToItem { get; set; }
    }

    public class SmelterConversionConfig : ConversionConfig
    {
    }

    public class FermenterConversionConfig : ConversionConfig
    {
        public int ProducedItems { get; set; }
    }

    // Each friendly name is the name of a constant, whose value is the game's prefab name.
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
        public const string Forge = "forge";
        public const string ArtisanTable = "piece_artisanstation";

        public static string GetInternalName(string name) => StationNames.GetInternalName(typeof(CraftingStations), name);

        public static AcceptableValueList<string> GetAcceptableValueList() => StationNames.GetAcceptableValueList(typeof(CraftingStations));
    }

    public static class Smelters
    {
        public const string Smelter = "smelter";
        public const string BlastFurnace = "blastfurnace";
        public const string CharcoalKiln = "charcoal_kiln";

        public static string GetInternalName(string name) => StationNames.GetInternalName(typeof(Smelters), name);

        public static AcceptableValueList<string> GetAcceptableValueList() => StationNames.GetAcceptableValueList(typeof(Smelters));
    }

    public static class Fermenters
    {
        public const string Fermenter = "fermenter";
    }

    internal static class StationNames
    {
        private static IEnumerable<FieldInfo> Names(Type stations) =>
            stations.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral);

        // A name that is not a friendly one is taken as the game's own.
        internal static string GetInternalName(Type stations, string name) =>
            (string)Names(stations).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? name;

        internal static AcceptableValueList<string> GetAcceptableValueList(Type stations) =>
            new AcceptableValueList<string>(Names(stations).Select(f => f.Name).ToArray());
    }
}
