// The rules that the jobs rest on: OBJ reading, what is retimed, when coal drops, and the
// vanilla look that any missing art falls back to.
using System.IO;
using System.Linq;
using TarDistillation;
using UnityEngine;
using Xunit;

public class RuleTests
{
    public RuleTests() => Game.Load();

    /// <summary>
    /// Writes the OBJ text to a temporary file, loads it and deletes the file even when loading
    /// throws.
    /// </summary>
    private static Mesh Obj(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        try
        {
            return ObjMesh.Load(path, "test");
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Obj_faces_are_fanned_and_indices_resolved_with_the_files_normals()
    {
        // Five vertices and one five-corner face; -2 and -1 count back from the last vertex, so
        // they name vertices 4 and 5, and -1 as a normal names the only normal.
        Mesh mesh = Obj("v 0 0 0\nv 2 0 0\nv 2 2 0\nv 1 3 0\nv 0 2 0\nvn 0 0 1\nf 1//1 2//1 3//1 -2//-1 -1//1\n");

        // The face is fanned from its first corner into 3 triangles of 3 corners each, giving 9
        // vertices.
        Assert.Equal(9, mesh.vertexCount);
        // Positions are moved by the centre of their bounds, (1, 1.5, 0), so corner 1 at (0, 0, 0)
        // becomes (-1, -1.5, 0).
        Assert.Equal(new Vector3(-1, -1.5f, 0), mesh.vertices[6]);
        // Index 4 holds vertex 4 and index 7 holds vertex 5, so each fanned triangle (1, i, i+1)
        // is stored as (1, i+1, i).
        Assert.Equal(new Vector3(0, 1.5f, 0), mesh.vertices[4]);
        Assert.Equal(new Vector3(-1, 0.5f, 0), mesh.vertices[7]);
        // With no vt lines, every uv is zero.
        Assert.All(mesh.uv, uv => Assert.Equal(Vector2.zero, uv));
        // The file's normal (0, 0, 1) comes out with z negated.
        Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, -1), n));
    }

    [Fact]
    public void Obj_normals_are_smoothed_within_60_degrees_and_a_file_without_faces_is_refused()
    {
        // Two triangles folded along a shared edge: by about 35 degrees, then by about 70.
        Mesh shallow = Obj("v 0 0 0\nv 1 0 0\nv 0 1 0\nv 1 1 0.5\nf 1 2 3\nf 2 4 3\n");
        Mesh sharp = Obj("v 0 0 0\nv 1 0 0\nv 0 1 0\nv 1 1 2\nf 1 2 3\nf 2 4 3\n");

        // Indices 1 and 3 are corners on the shared edge and get the same averaged normal in the
        // shallow fold, while corner 0 lies in one triangle only and keeps that face's normal.
        Assert.Equal(shallow.normals[1], shallow.normals[3]);
        Assert.NotEqual(shallow.normals[0], shallow.normals[1]);
        // In the sharp fold nothing is averaged: the shared corner keeps the first face's normal,
        // (0, 0, -1) once z is negated.
        Assert.Equal(new Vector3(0, 0, -1), sharp.normals[1]);
        Assert.NotEqual(sharp.normals[1], sharp.normals[3]);
        // A face of two corners is no face, so the file has none and is refused.
        Assert.Throws<InvalidDataException>(() => Obj("v 0 0 0\nv 1 0 0\nf 1 2\n"));
    }

    [Fact]
    public void Only_tyrispik_is_retimed_and_each_time_is_restored()
    {
        ModConfig cfg = TarDistillationPlugin.Cfg;
        cfg.DryingSeconds.Value = 5;
        // Tyrispik dries in the set 5 s, then CopperOre takes the smelter's own 60 s and is done
        // at 65.
        Assert.Equal(new[] { (5.0, "TyrispikDried"), (65.0, "Copper") }, Game.Dry("Tyrispik", "CopperOre"));
        // The smelter's own 60 s per product is left in place afterwards.
        Assert.Equal(60f, Host.SmelterFor("Tyrispik").m_secPerProduct);
        // Zero keeps the smelter's 60 s for tyrispik too.
        cfg.DryingSeconds.Value = 0;
        Assert.Equal(new[] { (60.0, "TyrispikDried") }, Game.Dry("Tyrispik"));

        cfg.BurningSeconds.Value = 600;
        // Mead base keeps its 2400 s however the burning time is set, and 0 for burning keeps 2400
        // s for tyrispik as well.
        Assert.Equal(2400, Game.Burn("MeadBaseTasty").Item1);
        cfg.BurningSeconds.Value = 0;
        Assert.Equal(2400, Game.Burn("TyrispikDried").Item1);
    }

    [Fact]
    public void Coal_drops_only_for_dried_tyrispik_at_a_positive_amount_and_keeps_an_honest_tap()
    {
        ModConfig cfg = TarDistillationPlugin.Cfg;
        cfg.BurningSeconds.Value = 1;
        // An uncheated tap marks none of its drops as cheated.
        Assert.All(Game.Burn("TyrispikDried").Item2, d => Assert.False(d.m_cheated));
        var mead = Game.Burn("MeadBaseTasty").Item2;
        // Mead gives its 6 MeadTasty and no coal.
        Assert.Equal((6, 0), (mead.Count("MeadTasty"), mead.Count("Coal")));
        try
        {
            // With a coal amount of 0 no coal drops; 10 is restored afterwards.
            cfg.CoalPerBatch.Value = 0;
            Assert.Equal(0, Game.Burn("TyrispikDried").Item2.Count("Coal"));
        }
        finally
        {
            cfg.CoalPerBatch.Value = 10;
        }
    }

    [Fact]
    public void Missing_or_unreadable_art_and_custom_models_off_keep_the_vanilla_look()
    {
        // The broken art goes into the real assets folder beside the plugin, so it is deleted in
        // finally.
        string assets = Path.Combine(Path.GetDirectoryName(typeof(ItemVisuals).Assembly.Location), "assets");
        File.WriteAllText(Path.Combine(assets, "Broken_icon.png"), "not an image");
        File.WriteAllText(Path.Combine(assets, "Broken_albedo.png"), "not an image");
        File.Copy(Path.Combine(assets, "Tyrispik.obj"), Path.Combine(assets, "Broken.obj"), true);
        try
        {
            // Missing has no files, Broken has unreadable PNGs beside a valid OBJ, and Tyrispik
            // has real art; each must leave the log's icon, mesh and scale of 1 as they are.
            foreach (string art in new[] { "Missing", "Broken", "Tyrispik" })
            {
                // Custom models stay on for Missing and Broken, so only their art can refuse them;
                // for Tyrispik they are turned off, so the setting alone must.
                TarDistillationPlugin.Cfg.CustomModels.Value = art != "Tyrispik";
                // A clone of RoundLog, so that the registered prefab is not dressed.
                GameObject log = Object.Instantiate(ZNetScene.instance.GetPrefab("RoundLog"));
                ItemDrop.ItemData.SharedData shared = log.GetComponent<ItemDrop>().m_itemData.m_shared;
                ItemVisuals.Apply(log, shared, art);
                ItemVisuals.ApplyScale();

                MeshFilter model = log.GetComponentsInChildren<MeshFilter>(true)[0];
                Assert.Equal(("RoundLog_icon", "RoundLog", Vector3.one), (shared.m_icons[0].texture.name, model.sharedMesh.name, model.transform.localScale));
            }
            Assert.Contains("Missing: keeping the vanilla model (no assets folder", Game.Log.ToString());
            Assert.Contains("Broken: keeping the vanilla icon (Broken_icon.png is not a readable image)", Game.Log.ToString());
            Assert.Contains("Broken: keeping the vanilla model (Broken_albedo.png is not a readable image)", Game.Log.ToString());
        }
        finally
        {
            TarDistillationPlugin.Cfg.CustomModels.Value = true;
            // Removes every Broken file, the copied OBJ included.
            foreach (string file in Directory.GetFiles(assets, "Broken*"))
            {
                File.Delete(file);
            }
        }
    }
}
