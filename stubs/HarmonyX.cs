// Stand-in for HarmonyX, which no registry serves here: the Harmony.CreateAndPatchAll that
// Lib.Harmony lacks. Lib.Harmony does the patching.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type)
            {
                Harmony harmony = new Harmony(type.FullName);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
