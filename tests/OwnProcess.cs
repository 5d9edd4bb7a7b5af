using System;
using System.Diagnostics;
using System.IO;
using UnityStandIn;
using Xunit;

namespace Game.Tests
{
    // A park's entry leaves the game's process-wide state behind it, so a test that enters a park runs its scenario in a
    // test process of its own (a new process's state), with a data folder of its own.
    static class OwnProcess
    {
        const string Variable = "PARK_TEST_IN_OWN_PROCESS";

        public static void Run(string test, Action scenario)
        {
            if (Environment.GetEnvironmentVariable(Variable) == test)
            {
                EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "park-test-" + Guid.NewGuid().ToString("N"));
                try { scenario(); }
                finally { Directory.Delete(EngineLoop.PersistentDataPath, true); }
                return;
            }
            var start = new ProcessStartInfo("dotnet", $"test \"{typeof(OwnProcess).Assembly.Location}\" --filter FullyQualifiedName~{test}") { RedirectStandardOutput = true };
            start.Environment[Variable] = test;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output.Substring(Math.Max(0, output.Length - 3000)));
            }
        }
    }
}
