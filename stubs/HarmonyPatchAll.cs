// Stand-in for the one member of the loader's Harmony that the served Lib.Harmony lacks:
// PatchAll(Type), which patches each postfix of a class by its own [HarmonyPatch], with no
// class-level attribute needed. It runs over Lib.Harmony's own Patch.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyPatchAllExtension
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(type))
            {
                if (method.GetCustomAttribute<HarmonyPostfix>() == null) continue;
                HarmonyMethod target = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromMethod(method));
                harmony.Patch(AccessTools.Method(target.declaringType, target.methodName, target.argumentTypes), postfix: new HarmonyMethod(method));
            }
        }
    }
}
