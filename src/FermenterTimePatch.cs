using System;
using HarmonyLib;

namespace TarDistillation;

// Retimes a fermenter holding dried tyrispik: the elapsed time it reports is scaled so
// the batch finishes after BurningSeconds instead of the fermenter's own duration.
// Mead keeps the vanilla timing.
[HarmonyPatch(typeof(Fermenter), "GetFermentationTime")]
internal static class FermenterTimePatch
{
    /// <summary>
    /// Bound once to the private method, so a renamed method fails here when the class loads rather
    /// than on each call.
    /// </summary>
    private static readonly Func<Fermenter, int> GetContent = AccessTools.MethodDelegate<Func<Fermenter, int>>(
        AccessTools.Method(typeof(Fermenter), "GetContent"));

    private static void Postfix(Fermenter __instance, ref double __result)
    {
        int seconds = TarDistillationPlugin.Cfg?.BurningSeconds.Value ?? 0;
        // A zero or negative elapsed time is left alone, as is a 0 setting, which keeps the
        // vanilla cycle.
        if (seconds <= 0 || __result <= 0.0)
        {
            return;
        }

        float vanilla = __instance.m_fermentationDuration;
        // Guards the division below against a fermenter with no duration of its own.
        if (vanilla <= 0f)
        {
            return;
        }

        ZNetScene scene = ZNetScene.instance;
        if (scene == null)
        {
            return;
        }

        // Resolved from the content on every call, so no state has to be kept per fermenter.
        UnityEngine.GameObject fuel = scene.GetPrefab(GetContent(__instance));
        if (fuel == null || fuel.name != TarDistillationPlugin.DriedSpikPrefab)
        {
            return;
        }

        // Worked example: a vanilla duration of 2400 s and BurningSeconds 600 scales by 4, so 600
        // real seconds report 2400 and the batch counts as done.
        __result = __result * ((double)vanilla / seconds);
    }
}
