using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace TarDistillation;

// Dresses the two tyrispik items in their own art, shipped in the assets folder beside
// the plugin: an inventory icon, and a mesh with its albedo texture for the world model.
//
// Any failure leaves the vanilla look in place with a warning.
internal static class ItemVisuals
{
    private const string AssetFolder = "assets";

    // Every prefab that wears the custom model, so the scale setting can walk them all
    // again when it is changed.
    private static readonly List<GameObject> Dressed = new List<GameObject>();

    public static void Apply(GameObject prefab, ItemDrop.ItemData.SharedData shared, string assetName)
    {
        // Custom models is read only at load, so turning it on later dresses nothing until a
        // restart.
        if (prefab == null || !TarDistillationPlugin.Cfg.CustomModels.Value)
        {
            return;
        }

        ApplyIcon(shared, assetName);
        ApplyModel(prefab, assetName);
    }

    // Writes the current model scale onto every mesh of the dressed prefabs.
    public static void ApplyScale()
    {
        // Already spawned drops are separate instances and are not walked, so they keep their old
        // size.
        float scale = TarDistillationPlugin.Cfg.ModelScale.Value;

        foreach (GameObject target in Dressed)
        {
            if (target == null)
            {
                continue;
            }

            foreach (MeshFilter filter in target.GetComponentsInChildren<MeshFilter>(true))
            {
                filter.transform.localScale = Vector3.one * scale;
            }
        }
    }

    private static void ApplyIcon(ItemDrop.ItemData.SharedData shared, string assetName)
    {
        try
        {
            Texture2D texture = LoadTexture(AssetPath(assetName + "_icon.png"));
            // Clamp keeps the sprite edges from sampling the opposite side of the icon.
            texture.wrapMode = TextureWrapMode.Clamp;
            shared.m_icons = new[] { Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };
        }
        catch (Exception e)
        {
            Jotunn.Logger.LogWarning($"{assetName}: keeping the vanilla icon ({Reason(e)})");
        }
    }

    private static void ApplyModel(GameObject prefab, string assetName)
    {
        try
        {
            // Both files are loaded before the prefab is touched, so a missing mesh or texture
            // leaves it fully vanilla.
            Mesh mesh = ObjMesh.Load(AssetPath(assetName + ".obj"), assetName);
            Texture2D albedo = LoadTexture(AssetPath(assetName + "_albedo.png"));

            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            if (filters.Length == 0)
            {
                throw new InvalidDataException("the cloned prefab has no mesh to replace");
            }

            Material material = null;
            float scale = TarDistillationPlugin.Cfg.ModelScale.Value;
            foreach (MeshFilter filter in filters)
            {
                // Every mesh filter of the prefab gets the same mesh, including any hidden child
                // filters.
                filter.sharedMesh = mesh;
                filter.transform.localScale = Vector3.one * scale;

                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (renderer == null)
                {
                    continue;
                }

                // One material shared by all renderers of the prefab.
                material ??= CloneMaterial(renderer.sharedMaterial, albedo, assetName);

                renderer.sharedMaterials = new[] { material };
            }

            // Only a fully dressed prefab is recorded, so ApplyScale never resizes a vanilla
            // model.
            Dressed.Add(prefab);
            Jotunn.Logger.LogDebug($"{assetName}: {mesh.vertexCount} vertices over {filters.Length} renderer(s)");
        }
        catch (Exception e)
        {
            Jotunn.Logger.LogWarning($"{assetName}: keeping the vanilla model ({Reason(e)})");
        }
    }

    // Duplicated from the renderer rather than built from scratch, which keeps the
    // shader and everything else the original material carried.
    private static Material CloneMaterial(Material source, Texture2D albedo, string assetName)
    {
        if (source == null)
        {
            throw new InvalidDataException("the cloned prefab has no material to borrow");
        }

        // A copy, so the vanilla item the prefab was cloned from keeps its own material.
        Material clone = new Material(source);
        clone.name = assetName + "_mat";

        SetTexture(clone, "_MainTex", albedo);

        // So the texture reads as authored.
        SetColor(clone, "_Color", Color.white);
        SetColor(clone, "_MainColor", Color.white);

        return clone;
    }

    private static void SetTexture(Material material, string property, Texture texture)
    {
        if (!material.HasProperty(property))
        {
            return;
        }

        material.SetTexture(property, texture);
        // Reset because the borrowed material may carry a tiling or offset meant for the vanilla
        // texture.
        material.SetTextureScale(property, Vector2.one);
        material.SetTextureOffset(property, Vector2.zero);
    }

    private static void SetColor(Material material, string property, Color color)
    {
        if (material.HasProperty(property))
        {
            material.SetColor(property, color);
        }
    }

    private static Texture2D LoadTexture(string path)
    {
        // A 2x2 placeholder; LoadImage resizes it to the image, and the true flag gives it mipmaps
        // for trilinear filtering.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        texture.name = Path.GetFileNameWithoutExtension(path);
        texture.wrapMode = TextureWrapMode.Repeat;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;

        // The false return is turned into an exception so the callers' catch reports it like a
        // missing file.
        if (!AssetUtils.LoadImage(texture, File.ReadAllBytes(path)))
        {
            throw new InvalidDataException(Path.GetFileName(path) + " is not a readable image");
        }

        return texture;
    }

    // The assets folder beside the plugin DLL; the current directory if that cannot be resolved.
    private static string AssetPath(string fileName)
    {
        string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        return Path.Combine(directory, AssetFolder, fileName);
    }

    private static string Reason(Exception ex)
    {
        // A missing folder gets an actionable hint; any other failure reports its own message.
        return ex is FileNotFoundException || ex is DirectoryNotFoundException
            ? "no assets folder beside the DLL - copy it from the package"
            : ex.Message;
    }
}
