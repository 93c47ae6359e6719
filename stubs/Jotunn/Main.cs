// Small working replacement for Jotunn, the Valheim modding library, which is not served here:
// its name, its logger and the utilities that the mod calls, written from the mod's callers.
using System;
using HarmonyLib;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        // The library's own patches on the game, applied by the managers that need them.
        internal static readonly Harmony Harmony = new Harmony(ModGuid);

        internal static void Postfix(Type type, string method, Type handlerType, string handler) =>
            Harmony.Patch(AccessTools.Method(type, method), postfix: new HarmonyMethod(handlerType, handler));
    }

    public static class Logger
    {
        public static void LogDebug(object data) => Log("Debug", data);

        public static void LogInfo(object data) => Log("Info", data);

        public static void LogWarning(object data) => Log("Warning", data);

        public static void LogError(object data) => Log("Error", data);

        private static void Log(string level, object data) => Console.WriteLine($"[{level,-7}] {data}");
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    // A declaration for the game server's handshake, which is not rebuilt here.
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }

    public static class AssetUtils
    {
        public static bool LoadImage(Texture2D texture, byte[] data) => texture.LoadImage(data);
    }
}
