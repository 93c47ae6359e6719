// One test for each job of the mod, run through the loaded game.
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using TarDistillation;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test, so Game.Load runs before each one; the tests share
/// static game state such as the plugin's settings, which is why several of them restore the values
/// they change.
/// </summary>
public class JobTests
{
    public JobTests() => Game.Load();

    [Fact]
    public void Loads_with_its_settings_and_patches_until_quit()
    {
        Assert.IsType<TarDistillationPlugin>(Chainloader.Plugins[TarDistillationPlugin.PluginGuid]);
        // Ten settings are written to the plugin's .cfg file.
        Assert.Equal(10, ConfigFile.Read(Game.ConfigPath).Count);
        Assert.Equal("Workbench", TarDistillationPlugin.Cfg.SplittingStation.Value);
        Assert.Equal(50, TarDistillationPlugin.Cfg.TarPerBatch.Value);
        Recipe recipe = Host.RecipeFor("Tyrispik");
        Assert.Equal("piece_workbench", recipe.m_craftingStation.name);
        Assert.Equal("4 RoundLog", string.Join(", ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name}")));
        // Four methods carry a patch owned by the plugin's GUID while the game runs.
        Assert.Equal(4, PatchCount());

        // Quitting removes every patch of the plugin; they are applied again by hand afterwards so
        // that tests running later still see a patched game.
        Host.Quit();
        Assert.Equal(0, PatchCount());
        new Harmony(TarDistillationPlugin.PluginGuid).PatchAll(typeof(TarDistillationPlugin).Assembly);
    }

    /// <summary>
    /// Counts patched methods, not patches: a method the plugin patches more than once adds one.
    /// </summary>
    private static int PatchCount() =>
        Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(TarDistillationPlugin.PluginGuid));

    [Fact]
    public void Registers_the_tar_chain_once()
    {
        // Loading the world again must not register anything twice, which the Single assertions
        // below check.
        Host.LoadWorld();

        Assert.False(Game.ContentAtStartMenu);
        // Exactly one log line reports the chain, with the default 4 core wood and 0 resin.
        Assert.Single(Game.Log.ToString().Split('\n'), l => l.Contains("Tar chain: 4 core wood + 0 resin to one spik, dried in blastfurnace"));
        Assert.Single(ZNetScene.instance.m_prefabs, p => p.name == "TyrispikDried");
        Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item.name == "Tyrispik");
        // The dried item has no recipe; it is made only by drying.
        Assert.Null(Host.RecipeFor("TyrispikDried"));
        // RoundLog keeps its vanilla name token.
        Assert.Equal("$item_roundlog", ZNetScene.instance.GetPrefab("RoundLog").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
        Assert.Single(Host.SmelterFor("Tyrispik").m_conversion, c => c.m_to.name == "TyrispikDried");
        Assert.Single(Host.FermenterPrefab.m_conversion, c => c.m_from.name == "TyrispikDried" && c.m_to.name == "Tar");
    }

    [Fact]
    public void Dries_tyrispik_in_the_drying_seconds()
    {
        // The new value takes effect at once, with no reload, and Dry returns each product with
        // the seconds it took.
        TarDistillationPlugin.Cfg.DryingSeconds.Value = 5;
        Assert.Equal(new[] { (5.0, "TyrispikDried") }, Game.Dry("Tyrispik"));
    }

    [Fact]
    public void Burns_dried_tyrispik_into_tar_in_the_burning_seconds()
    {
        TarDistillationPlugin.Cfg.BurningSeconds.Value = 600;
        (double seconds, var drops) = Game.Burn("TyrispikDried");
        Assert.Equal(600, seconds);
        Assert.Equal(TarDistillationPlugin.Cfg.TarPerBatch.Value, drops.Count("Tar"));
    }

    [Fact]
    public void Tapping_dried_tyrispik_drops_coal_marked_as_the_tap()
    {
        TarDistillationPlugin.Cfg.BurningSeconds.Value = 1;
        // Only the coal of a cheated tap is looked at.
        var drops = Game.Burn("TyrispikDried", cheated: true).Item2.Where(d => d.name == "Coal").ToList();

        Assert.Equal(TarDistillationPlugin.Cfg.CoalPerBatch.Value, drops.Count);
        // 0.0226 is just over 0.15 squared, so every coal drop must lie within about 0.15 units of
        // the point 0.3 above the output point.
        Vector3 above = Host.FermenterPrefab.m_outputPoint.position + Vector3.up * 0.3f;
        Assert.All(drops, d => Assert.True(d.m_cheated && (d.transform.position - above).sqrMagnitude <= 0.0226f));
    }

    [Fact]
    public void Live_settings_rewrite_recipe_yield_and_scale()
    {
        ModConfig cfg = TarDistillationPlugin.Cfg;
        try
        {
            // All three values change together and the checks read the live game, with no restart
            // in between.
            cfg.CoreWoodPerBatch.Value = 7;
            cfg.TarPerBatch.Value = 30;
            cfg.ModelScale.Value = 0.5f;

            Assert.Equal(7, Host.RecipeFor("Tyrispik").m_resources[0].m_amount);
            Assert.Equal(30, Host.FermenterPrefab.m_conversion.Find(c => c.m_from.name == "TyrispikDried").m_producedItems);
            // A model scale of 0.5 gives the dried item's model a local scale of 0.5 on every
            // axis.
            Assert.Equal(Vector3.one * 0.5f, Game.Scale("TyrispikDried"));
        }
        finally
        {
            // Restored to the defaults because later tests read these settings.
            cfg.CoreWoodPerBatch.Value = 4;
            cfg.TarPerBatch.Value = 50;
            cfg.ModelScale.Value = 0.25f;
        }
    }

    [Fact]
    public void Joining_a_server_takes_its_admin_only_settings()
    {
        string server = Path.Combine(Path.GetTempPath(), "td-server.cfg");
        // A server config with a tar yield of 12 and a model scale of 2.
        File.WriteAllText(server, "[3 - Burning]\nTar per batch = 12\n[4 - Appearance]\nModel scale = 2\n");
        try
        {
            Host.JoinServer(server);

            // The server's tar yield is taken but its model scale is not, so the model stays at
            // the local 0.25.
            Assert.Equal(12, Host.FermenterPrefab.m_conversion.Find(c => c.m_from.name == "TyrispikDried").m_producedItems);
            Assert.Equal(Vector3.one * 0.25f, Game.Scale("Tyrispik"));
            // The server's values are not written to the local file, which still holds 50.
            Assert.Equal("50", ConfigFile.Read(Game.ConfigPath)[new ConfigDefinition("3 - Burning", "Tar per batch")]);
        }
        finally
        {
            // Resets the tar yield to 50 for the tests that follow.
            TarDistillationPlugin.Cfg.TarPerBatch.Value = 50;
        }
    }

    [Fact]
    public void Custom_models_dress_both_items_from_the_assets()
    {
        foreach (string name in new[] { "Tyrispik", "TyrispikDried" })
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            Sprite icon = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0];
            MeshFilter model = prefab.GetComponentsInChildren<MeshFilter>(true)[0];
            Texture albedo = model.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex");

            // Each item takes its own icon and albedo from the assets, named after the item: a
            // 128-pixel-wide icon and a 256-pixel-wide albedo.
            Assert.Equal((name + "_icon", 128f), (icon.texture.name, icon.rect.width));
            // 36 vertices are 12 triangles of 3 corners each, the box of the shipped OBJ.
            Assert.Equal(36, model.sharedMesh.vertexCount);
            Assert.Equal((name + "_albedo", 256), (albedo.name, albedo.width));
            Assert.Equal(Vector3.one * TarDistillationPlugin.Cfg.ModelScale.Value, model.transform.localScale);
        }
        // RoundLog keeps its own mesh and gets no albedo texture.
        MeshFilter log = ZNetScene.instance.GetPrefab("RoundLog").GetComponentsInChildren<MeshFilter>(true)[0];
        Assert.Equal("RoundLog", log.sharedMesh.name);
        Assert.Null(log.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex"));
    }

    [Fact]
    public void Reads_the_shipped_obj_box_centred()
    {
        // Loads the OBJ shipped in the assets folder beside the plugin assembly.
        Mesh mesh = ObjMesh.Load(Path.Combine(Path.GetDirectoryName(typeof(ObjMesh).Assembly.Location), "assets", "Tyrispik.obj"), "box");

        Assert.Equal(36, mesh.vertexCount);
        // The box is 1.2 wide in x, and its z extremes cancel, so it is centred on 0 in z; both
        // hold to 4 decimals.
        Assert.Equal(1.2f, mesh.vertices.Max(v => v.x) - mesh.vertices.Min(v => v.x), 4);
        Assert.Equal(0f, mesh.vertices.Max(v => v.z) + mesh.vertices.Min(v => v.z), 4);
        // Every normal has length 1, to 4 decimals.
        Assert.All(mesh.normals, n => Assert.Equal(1f, n.x * n.x + n.y * n.y + n.z * n.z, 4));
        // Unity's front faces wind clockwise from outside, so Cross(b - a, c - a) points out of the box, as
        // do the normals.
        Vector3[] v = mesh.vertices;
        for (int i = 0; i < 36; i += 3)
        {
            Vector3 a = v[mesh.triangles[i]], b = v[mesh.triangles[i + 1]], c = v[mesh.triangles[i + 2]];
            Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), a) > 0);
        }
        // On a box centred on the origin, each vertex normal points the same way as the vertex,
        // away from the centre.
        Assert.All(Enumerable.Range(0, 36), i => Assert.True(Vector3.Dot(mesh.normals[i], v[i]) > 0));
    }

    [Fact]
    public void Localizes_both_items_in_english_and_norwegian()
    {
        try
        {
            // Switched back to English in finally, because the other tests and the checks below
            // expect English text.
            Localization.instance.SetupLanguage("Norwegian");
            Assert.Equal("Tørket tyrispik", Localization.instance.Localize("$td_tyrispik_dried"));
            Assert.StartsWith("Kvaerik kjerneved", Localization.instance.Localize("$td_tyrispik_desc"));
        }
        finally
        {
            Localization.instance.SetupLanguage("English");
        }
        Assert.Equal("Tyrispik", Localization.instance.Localize("$td_tyrispik"));
        Assert.StartsWith("Split tyri", Localization.instance.Localize("$td_tyrispik_dried_desc"));
    }
}
