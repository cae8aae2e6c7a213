/*
 * Runs the example program inside the test process. A Play points the working directory at the
 * project root, gives PlayerPrefs a private temporary file, captures Console output as the log and
 * starts a scene; Do then passes typed command lines to the host one at a time. Start restarts
 * within the same Play by clearing engine state and static fields while keeping the prefs file.
 * Dispose restores Console and deletes that file. The working directory, Console, the environment
 * variable and the static fields are process-wide, so the assembly turns off parallel test runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The example program run in-process: its scenes, its typed commands, its printed log.
    /// </summary>
    public sealed class Play : IDisposable
    {
        /// <summary>
        /// Searched once for the whole test run.
        /// </summary>
        private static readonly string Root = FindRoot();
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console;
        private readonly string prefs;

        public Play(string scene = null)
        {
            // Relative paths resolve against the project root, which the splash rule test relies
            // on when it changes this directory.
            Directory.SetCurrentDirectory(Root);
            // A fresh file name per Play, so no test sees PlayerPrefs saved by another.
            prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
            console = Console.Out;
            // Everything the program prints lands in log until Dispose restores the saved writer.
            Console.SetOut(log);
            Start(scene);
        }

        /// <summary>Starts the program again, as a new process would, keeping the PlayerPrefs file.</summary>
        public void Start(string scene = null)
        {
            Engine.Reset();
            // These static dictionaries outlive Engine.Reset, so they are cleared to make the
            // restart behave like a new process.
            ClearStatic(typeof(IngrandisciMacchia), "macchiePosizionateP1");
            ClearStatic(typeof(IngrandisciMacchiaP2), "macchiePosizionateP2");
            MacchiaOrderManager.ordineCorrente = 0;
            // With no scene given the program starts at Splash, as S1 shows.
            Host.Start(scene);
        }

        /// <summary>
        /// Throws if the field is missing or does not hold an IDictionary.
        /// </summary>
        private static void ClearStatic(Type type, string field)
            => ((IDictionary)type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();

        public Play Do(params string[] lines)
        {
            // Lines run in order, and each finishes before the next starts.
            foreach (string line in lines) Host.Execute(line);
            return this;
        }

        public string Log => log.ToString();

        public string Show() => Host.Show();

        public GameObject Find(string name) => GameObject.Find(name);

        /// <summary>
        /// Throws if no object has the name. A missing component is returned as the engine gives
        /// it.
        /// </summary>
        public T Get<T>(string name) => Find(name).GetComponent<T>();

        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(console);
            // Only the prefs file is deleted. Objects from the last run are dropped by
            // Engine.Reset.
            if (File.Exists(prefs)) File.Delete(prefs);
        }

        private static string FindRoot()
        {
            // Walks up from the test binaries to the first folder holding both src and stubs.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src")) && Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("project root not found");
        }
    }
}
