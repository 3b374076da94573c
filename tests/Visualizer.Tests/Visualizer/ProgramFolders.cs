// The program keeps its files in the user's folders (AppSettings under ApplicationData, the OCR data under
// LocalApplicationData): for the tests, those reads in the program's own methods give a temp folder instead. And as the
// test host has no entry assembly, AppSettings' read of it gives Visualizer.exe, as when the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.dormetro.windows.Visualizer;
using HarmonyLib;

namespace Visualizer.Tests
{
    internal static class ProgramFolders
    {
        /// <summary>
        /// One root per process; every redirected read falls under it.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "VisualizerTests-" + Guid.NewGuid().ToString("N"));

        private static readonly object _lock = new object();
        /// <summary>
        /// A method is patched only once, so further calls for it do nothing. The lock keeps tests
        /// running in parallel from patching together.
        /// </summary>
        private static readonly HashSet<MethodBase> _patched = new HashSet<MethodBase>();

        // AppSettings.Shared is made once a process: redirect its constructor before the first use
        public static void RedirectAppSettings()
        {
            Redirect(AccessTools.Constructor(typeof(AppSettings)));
        }

        public static void Redirect(MethodBase method)
        {
            lock (_lock)
            {
                if (_patched.Add(method))
                {
                    // The transpiler rewrites calls only in this method's own body, not in the
                    // methods it calls.
                    new Harmony("Visualizer.Tests.ProgramFolders").Patch(method, transpiler: new HarmonyMethod(typeof(ProgramFolders), nameof(Transpiler)));
                }
            }
        }

        // removes what the program wrote under the temp folder (it makes the folders again when it writes again)
        public static void Clean(Environment.SpecialFolder folder)
        {
            string path = GetFolderPath(folder);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            try
            {
                Directory.Delete(Root);
            }
            catch (IOException)
            {
                // another test's files are still there (or the folder is gone)
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Only the overload that takes a single SpecialFolder argument is redirected; the
                // one that also takes an option is left alone.
                if (instruction.Calls(typeof(Environment).GetMethod(nameof(Environment.GetFolderPath), new[] { typeof(Environment.SpecialFolder) })))
                {
                    // The replacement is static with the same parameters and return type, so only
                    // the call's target changes.
                    instruction.operand = typeof(ProgramFolders).GetMethod(nameof(GetFolderPath), BindingFlags.NonPublic | BindingFlags.Static);
                }
                else if (instruction.Calls(typeof(Assembly).GetMethod(nameof(Assembly.GetEntryAssembly))))
                {
                    instruction.operand = typeof(ProgramFolders).GetMethod(nameof(GetEntryAssembly), BindingFlags.NonPublic | BindingFlags.Static);
                }
                yield return instruction;
            }
        }

        private static string GetFolderPath(Environment.SpecialFolder folder)
        {
            // For example, ApplicationData gives <Root>/ApplicationData. The folder is not created
            // here.
            return Path.Combine(Root, folder.ToString());
        }

        private static Assembly GetEntryAssembly()
        {
            return typeof(AppSettings).Assembly;
        }
    }
}
