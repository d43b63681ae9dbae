// Stand-in for the HarmonyX extension UnpatchSelf that BepInEx ships (Lib.Harmony 2.4.3 has none).
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes only this instance's patches, never everybody's.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
