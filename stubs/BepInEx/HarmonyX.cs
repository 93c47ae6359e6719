// Stand-in for the one member of HarmonyX, the Harmony build that BepInEx ships, that the real
// Lib.Harmony used here lacks.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        // Removes every patch made under this instance's id, and no other.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
