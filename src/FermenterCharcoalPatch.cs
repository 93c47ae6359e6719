using HarmonyLib;
using UnityEngine;

namespace TarDistillation;

// When a batch of dried tyrispik is tapped from the fermenter, CoalPerBatch pieces of
// coal are dropped at its output point next to the tar.
[HarmonyPatch(typeof(Fermenter), "DelayedTap")]
internal static class FermenterCharcoalPatch
{
    private const string CoalPrefab = "Coal";

    private static void Postfix(Fermenter __instance, int ___m_delayedTapItem, bool ___m_delayedTapItemCheated)
    {
        // A missing config or 0 turns the by-product off; the range caps it at 50.
        int amount = TarDistillationPlugin.Cfg?.CoalPerBatch.Value ?? 0;
        if (amount <= 0 || __instance.m_outputPoint == null)
        {
            return;
        }

        ZNetScene scene = ZNetScene.instance;
        if (scene == null)
        {
            return;
        }

        // The fermenter's content is already cleared when this postfix runs, so the tapped item
        // comes from the private field captured for the delayed tap.
        GameObject taken = scene.GetPrefab(___m_delayedTapItem);
        if (taken == null || taken.name != TarDistillationPlugin.DriedSpikPrefab)
        {
            return;
        }

        GameObject coalPrefab = scene.GetPrefab(CoalPrefab);
        ItemDrop coal = coalPrefab == null ? null : coalPrefab.GetComponent<ItemDrop>();
        if (coal == null)
        {
            Jotunn.Logger.LogWarning("No Coal prefab found, skipping the charcoal by-product");
            return;
        }

        // Each piece is its own drop, so 10 coal lands as ten objects rather than one stack.
        for (int i = 0; i < amount; i++)
        {
            // Just above the output point, scattered a little.
            Vector3 spot = __instance.m_outputPoint.position + Vector3.up * 0.3f
                + Random.insideUnitSphere * 0.15f;

            // Passes the cheated flag of the tap on, so coal from a cheated batch is marked the
            // same way as the tar.
            ItemDrop.OnCreateNew(UnityEngine.Object.Instantiate(coal, spot, Quaternion.identity), ___m_delayedTapItemCheated);
        }
    }
}
