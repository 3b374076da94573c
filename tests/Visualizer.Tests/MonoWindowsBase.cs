using System;
using System.Runtime.CompilerServices;
using System.Windows;
using HarmonyLib;

namespace Visualizer.Tests
{
    /// <summary>
    /// Mono's WindowsBase throws NotImplementedException from DependencyObject.Equals and GetHashCode, which .NET
    /// Framework seals as object's (reference) equality. Code that keeps DependencyObjects (the cameras) in lists and
    /// dictionaries needs them: under mono the tests give the two methods .NET's behaviour.
    /// </summary>
    public static class MonoWindowsBase
    {
        private static readonly object _lock = new object();
        private static bool _isPatched;

        public static void Patch()
        {
            lock (_lock)
            {
                // On .NET Framework there is no Mono.Runtime type, so nothing is patched there.
                if (_isPatched || Type.GetType("Mono.Runtime") == null)
                {
                    return;
                }
                Harmony harmony = new Harmony("Visualizer.Tests.MonoWindowsBase");
                harmony.Patch(AccessTools.Method(typeof(DependencyObject), "Equals", new[] { typeof(object) }), new HarmonyMethod(typeof(MonoWindowsBase), nameof(EqualsPrefix)));
                harmony.Patch(AccessTools.Method(typeof(DependencyObject), "GetHashCode"), new HarmonyMethod(typeof(MonoWindowsBase), nameof(GetHashCodePrefix)));
                _isPatched = true;
            }
        }

        /// <summary>
        /// A Harmony prefix that returns false skips the original method, and __result becomes the
        /// value returned.
        /// </summary>
        private static bool EqualsPrefix(object __instance, object obj, ref bool __result)
        {
            __result = ReferenceEquals(__instance, obj);
            return false;
        }

        private static bool GetHashCodePrefix(object __instance, ref int __result)
        {
            // The identity hash, consistent with the ReferenceEquals used for Equals.
            __result = RuntimeHelpers.GetHashCode(__instance);
            return false;
        }
    }
}
