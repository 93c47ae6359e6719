/*
 * Binds ten entries across four sections of a BepInEx config file, and tags each one with a
 * ConfigurationManagerAttributes object that says whether it is admin-only. Five of the entries
 * forward their SettingChanged into the single ValuesChanged event, so other code can re-apply
 * live values by subscribing once. The station choices and Custom models are read only while the
 * game loads. The two seconds settings are read by the smelter and fermenter patches on every
 * call, so none of these need the event.
 */
using System;
using BepInEx.Configuration;
using Jotunn.Configs;

namespace TarDistillation;

// The settings of the mod: which stations the chain uses, the per-station timings in
// real seconds, the yields and the look of the items.
//
// Gameplay settings are marked admin-only, so the server's values are the ones that
// count; the appearance settings are local to each machine.
internal class ModConfig
{
    /// <summary>
    /// The numeric prefixes make any listing sorted by section name follow the chain's order:
    /// splitting, then drying, then burning, then appearance.
    /// </summary>
    private const string Splitting = "1 - Splitting";
    private const string Drying = "2 - Drying";
    private const string Burning = "3 - Burning";
    private const string Appearance = "4 - Appearance";

    // Local settings: purely cosmetic, nothing players or a server have to agree on.
    private static ConfigEntry<T> BindLocal<T>(ConfigFile file, string section, string key,
        T value, string description, AcceptableValueBase acceptableValues)
    {
        return file.Bind(section, key, value, new ConfigDescription(description, acceptableValues,
            new ConfigurationManagerAttributes { IsAdminOnly = false }));
    }

    /// <summary>
    /// Used for every gameplay entry; it differs from BindLocal only in the IsAdminOnly flag, which
    /// ConfigurationManager reads from the attributes object by field name.
    /// </summary>
    private static ConfigEntry<T> Bind<T>(ConfigFile file, string section, string key,
        T value, string description, AcceptableValueBase acceptableValues)
    {
        return file.Bind(section, key, value, new ConfigDescription(description, acceptableValues,
            new ConfigurationManagerAttributes { IsAdminOnly = true }));
    }

    /// <summary>
    /// Carries no arguments, so a subscriber cannot tell which entry changed and has to re-read
    /// whatever it depends on from the config.
    /// </summary>
    public event Action ValuesChanged;

    /// <summary>
    /// Readonly and assigned once in the constructor; the entry objects stay the same while their
    /// Value changes.
    /// </summary>
    public readonly ConfigEntry<string> SplittingStation;
    public readonly ConfigEntry<int> CoreWoodPerBatch;
    public readonly ConfigEntry<int> ResinPerBatch;
    public readonly ConfigEntry<string> DryingStation;
    public readonly ConfigEntry<int> DryingSeconds;
    public readonly ConfigEntry<int> TarPerBatch;
    public readonly ConfigEntry<int> CoalPerBatch;
    public readonly ConfigEntry<int> BurningSeconds;
    public readonly ConfigEntry<bool> CustomModels;
    public readonly ConfigEntry<float> ModelScale;

    public ModConfig(ConfigFile file)
    {
        // The acceptable values come from Jotunn's CraftingStations list, so the entry is limited
        // to the station names that list knows.
        SplittingStation = Bind(file, Splitting, "Splitting station", "ArtisanTable",
            "Crafting station the tyrispik recipe is attached to. ArtisanTable puts the "
            + "whole chain behind Moder, so tar is never cheaper than walking into the "
            + "plains for it; Workbench or Forge move it much earlier. Read once while "
            + "the game loads, so it needs a restart - of the server and of every client.",
            CraftingStations.GetAcceptableValueList());

        // The range starts at 1, so core wood is always a nonzero requirement; only resin below
        // may drop to 0.
        CoreWoodPerBatch = Bind(file, Splitting, "Core wood per batch", 10,
            "Core wood (kjerneved) consumed per batch of tyrispik. Written straight into "
            + "the live recipe, so a new value counts the next time you open the "
            + "station - no restart.",
            new AcceptableValueRange<int>(1, 100));

        ResinPerBatch = Bind(file, Splitting, "Resin per batch", 5,
            "Resin consumed per batch of tyrispik, on top of the core wood. Takes "
            + "effect without a restart, with one exception: 0 removes resin from the "
            + "recipe entirely, and adding or removing an ingredient only happens while "
            + "the recipe is being built, so that one waits for a restart.",
            new AcceptableValueRange<int>(0, 100));

        // Limited to the names in Jotunn's Smelters list, the same way the splitting station is
        // limited to crafting stations.
        DryingStation = Bind(file, Drying, "Drying station", "BlastFurnace",
            "Smelter-type station that dries raw tyrispik into dried tyrispik, burning "
            + "fuel as it normally does. BlastFurnace is post-Moder and matches the default "
            + "splitting station; Smelter or CharcoalKiln make tar reachable in the black "
            + "forest instead. Read once while the game loads, so it needs a restart - of "
            + "the server and of every client.",
            Smelters.GetAcceptableValueList());

        // SmelterTimePatch treats 0 or less as no change; otherwise it writes this value into
        // m_secPerProduct only while tyrispik is the queued ore, and restores the old value after
        // each update.
        DryingSeconds = Bind(file, Drying, "Drying seconds", 0,
            "Real seconds one tyrispik spends drying. 0 hands the timing back to the station, "
            + "which dries a spik as fast as it smelts a bar of metal. Examples: 60 is a minute "
            + "per spik, 300 five minutes, 3600 an hour; the ceiling, 86400, is a full day. "
            + "Only tyrispik is affected - ore in the same furnace still smelts at the vanilla "
            + "speed, so you can retime the tar chain without retiming the game. Takes effect "
            + "immediately, on furnaces already running too.",
            new AcceptableValueRange<int>(0, 86400));

        TarPerBatch = Bind(file, Burning, "Tar per batch", 25,
            "Tar you get for tapping the fermenter, per batch of dried tyrispik. The default, "
            + "25, is half a stack: generous next to the real process, which gave tar worth a "
            + "fifth of the weight of the wood, but the chain is three stations long and gated "
            + "behind Moder, so a run is meant to be worth the walk. Drop it to 6 or so if you "
            + "want the historical trickle instead. Takes effect without a restart, but a "
            + "fermenter that is already placed and loaded keeps the yield it was built with "
            + "until its zone reloads.",
            new AcceptableValueRange<int>(1, 50));

        // FermenterCharcoalPatch reads this at each tap of a dried-tyrispik batch: 0 returns
        // early, and 10 instantiates ten Coal drops scattered just above the output point.
        CoalPerBatch = Bind(file, Burning, "Coal per batch", 10,
            "Charcoal left behind by the burn, handed over together with the tar. A real burn "
            + "left a lot of it, and 10 comfortably pays back what the furnace spent drying the "
            + "wood, so a tar run keeps itself in fuel; 0 turns the by-product off if you would "
            + "rather the chain cost fuel outright. Same timing as the tar: live, but placed "
            + "fermenters keep their old yield until the zone reloads.",
            new AcceptableValueRange<int>(0, 50));

        // FermenterTimePatch multiplies the reported elapsed time by the fermenter's duration
        // divided by this value. For example, with a duration of 2400 and 600 here, elapsed time
        // is multiplied by 4, so 600 real seconds read as 2400 and the batch is done.
        BurningSeconds = Bind(file, Burning, "Burning seconds", 0,
            "Real seconds one batch of dried tyrispik smoulders in the fermenter. 0 keeps the "
            + "fermenter's own duration, which is the long vanilla mead cycle and the slowest "
            + "step of the chain. Examples: 600 is ten minutes a batch, 1800 half an hour, 86400 "
            + "a full day. Only tyrispik is affected - mead still ferments at the vanilla speed. "
            + "Takes effect immediately, including on fermenters already burning, so lowering it "
            + "can finish a batch that is under way.",
            new AcceptableValueRange<int>(0, 86400));

        // Null acceptable values allow any bool. ItemVisuals.Apply checks this before loading any
        // asset, so switching it later does not undress items that are already dressed.
        CustomModels = BindLocal(file, Appearance, "Custom models", true,
            "Whether the two tyrispik items use the bundle model, wood texture and icons "
            + "shipped in the assets folder beside the plugin. Off, they fall back to the "
            + "vanilla items they are cloned from - a round log and a piece of elder bark - "
            + "which is also what happens by itself if the assets folder is missing. Purely "
            + "what this machine draws: it is not synced, a server does not care, and players "
            + "on the same server can disagree about it. Read once while the game loads, so "
            + "it needs a restart.",
            null);

        // The value becomes Vector3.one times the scale on each mesh, so 0.25 gives a local scale
        // of (0.25, 0.25, 0.25). Changed prefabs are only rewritten when ItemVisuals.ApplyScale
        // runs.
        ModelScale = BindLocal(file, Appearance, "Model scale", 0.25f,
            "How big the shipped model is where it lies on the ground, as a multiplier on "
            + "the size the model was built at. The mesh is about a metre and a fifth long "
            + "at 1, so the default 0.25 makes a bundle roughly 0.3 m across - the size the "
            + "concept art calls for - while 0.5 gives a generous armful and 0.1 a handful "
            + "of splinters. Only the look changes: weight, stack size and the collider you "
            + "walk into are untouched. Local, like the setting above. Takes effect without "
            + "a restart, but tyrispik already lying on the ground keeps the size it was "
            + "dropped at.",
            new AcceptableValueRange<float>(0.1f, 3f));

        // Only these five raise ValuesChanged, because they are the values that can be re-applied
        // while the game runs.
        CoreWoodPerBatch.SettingChanged += OnSettingChanged;
        ResinPerBatch.SettingChanged += OnSettingChanged;
        TarPerBatch.SettingChanged += OnSettingChanged;
        CoalPerBatch.SettingChanged += OnSettingChanged;
        ModelScale.SettingChanged += OnSettingChanged;
    }

    /// <summary>
    /// Drops the sender and the event arguments and raises the parameterless event. The null check
    /// covers the case where nothing has subscribed yet.
    /// </summary>
    private void OnSettingChanged(object sender, EventArgs e)
    {
        ValuesChanged?.Invoke();
    }
}
