using System;
using HarmonyLib;

namespace TarDistillation;

// The drying half: while the smelter updates with tyrispik queued, its time per product
// is set to DryingSeconds, and the original value is restored afterwards. Everything
// else the station does stays vanilla.
[HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
internal static class SmelterTimePatch
{
    private static readonly Func<Smelter, string> GetQueuedOre = AccessTools.MethodDelegate<Func<Smelter, string>>(
        AccessTools.Method(typeof(Smelter), "GetQueuedOre"));

    private static void Prefix(Smelter __instance, out float __state)
    {
        // The original time is saved before any early return, so the postfix always has a value to
        // restore.
        __state = __instance.m_secPerProduct;

        // 0 leaves the vanilla time untouched.
        int seconds = TarDistillationPlugin.Cfg?.DryingSeconds.Value ?? 0;
        if (seconds <= 0)
        {
            return;
        }

        // Only the head of the queue is checked, so the time follows whatever is next to be
        // processed.
        if (GetQueuedOre(__instance) != TarDistillationPlugin.SpikPrefab)
        {
            return;
        }

        // Set only for the length of this update, so ore queued later still uses the vanilla
        // speed.
        __instance.m_secPerProduct = seconds;
    }

    private static void Postfix(Smelter __instance, float __state)
    {
        // Restored unconditionally, so the prefab's field never keeps the tyrispik time.
        __instance.m_secPerProduct = __state;
    }
}
