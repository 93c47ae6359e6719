using HarmonyLib;
using UnityEngine.SceneManagement;

namespace TarDistillation;

// Makes sure the mod's content exists whenever the ObjectDB of the world scene wakes up.
[HarmonyPatch(typeof(ObjectDB), "Awake")]
internal static class ObjectDbFallbackPatch
{
    // Ahead of other patches on ObjectDB.Awake, so the content is in place before they run.
    [HarmonyPriority(Priority.First)]
    private static void Prefix()
    {
        // Only in the world scene ("main").
        if (SceneManager.GetActiveScene().name != "main")
        {
            // Other scenes, such as the start menu, are skipped here.
            return;
        }

        // Called on every world load; it has to tolerate the content already being present.
        TarDistillationPlugin.EnsureContent();
    }
}
