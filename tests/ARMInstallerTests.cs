/*
 * Runs the installer's entry point in-process and checks the registry it leaves behind. Each test
 * starts from the registry the constructor builds. It then calls Run with ProgramFiles(Arm) set or
 * cleared to pick the platform, and reads keys back through Value.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

// The tests change ProgramFiles(Arm) and share one registry, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSScanUser.Tests
{
    public class ARMInstallerTests
    {
        /// <summary>
        /// Only First gains an AppID value on install, because Second never has a CLSID key.
        /// </summary>
        private const string First = "{9A20FC97-C885-4F41-A505-AA33928483EF}";
        private const string Second = "{E70AE636-6FAA-49F8-B390-0436FD847B3F}";
        private const string ClsidPath = @"Software\Classes\WOW6432Node\CLSID\";
        private const string AppidPath = @"Software\Classes\AppID\";

        static ARMInstallerTests()
        {
            // Mono reads this at the first registry call only, so it is set before any.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public ARMInstallerTests()
        {
            // Only the first class is registered; the second's AppID key holds a value of its own.
            Registry.LocalMachine.DeleteSubKeyTree("Software", false);
            Registry.LocalMachine.CreateSubKey(ClsidPath + First).Dispose();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppidPath + Second))
            {
                key.SetValue("RunAs", "Interactive User");
            }
        }

        private static string Run(string command, bool onArm)
        {
            // Null removes the variable from the process, which gives the installer the off-ARM
            // case.
            Environment.SetEnvironmentVariable("ProgramFiles(Arm)", onArm ? @"C:\Program Files (Arm)" : null);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Wrapping the string array in an object array passes it as Main's single args
                // parameter; Main's return code is discarded.
                Assembly.Load("ARMInstaller").EntryPoint.Invoke(null, new object[] { new[] { command } });
            }
            finally
            {
                // Restoring the original writer in finally keeps xUnit's console intact even if
                // Main throws.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static object Value(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // When the key is absent this returns null, so a missing key and a missing value
                // are asserted the same way.
                return key?.GetValue(name);
            }
        }

        [Fact]
        public void InstallOnArmAddsAppIdAndSurrogates()
        {
            string log = Run("/install", true);
            Assert.Equal(First, Value(ClsidPath + First, "AppID"));
            Assert.Equal("", Value(AppidPath + First, "DllSurrogate"));
            Assert.Equal("", Value(AppidPath + Second, "DllSurrogate"));
            Assert.Equal("Interactive User", Value(AppidPath + Second, "RunAs"));
            // Install must give Second a surrogate without creating its CLSID key, and still log
            // an error message.
            Assert.Null(Registry.LocalMachine.OpenSubKey(ClsidPath + Second));
            Assert.Contains("Error message", log);
        }

        [Fact]
        public void UninstallOnArmRemovesWhatInstallAdded()
        {
            Run("/install", true);
            Run("/uninstall", true);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ClsidPath + First))
            {
                // First's CLSID key survives uninstall with only its AppID value gone, while both
                // AppID keys are deleted whole, including Second's earlier RunAs.
                Assert.Null(key.GetValue("AppID"));
            }
            Assert.Null(Registry.LocalMachine.OpenSubKey(AppidPath + First));
            Assert.Null(Registry.LocalMachine.OpenSubKey(AppidPath + Second));
        }

        [Fact]
        public void ElsewhereInstallAndUninstallOnlyLog()
        {
            Assert.Contains("ARM not found", Run("/install", false));
            Assert.Null(Value(ClsidPath + First, "AppID"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(AppidPath + First));
            Assert.Null(Value(AppidPath + Second, "DllSurrogate"));
            // Installing on ARM first gives uninstall something to remove, so the asserts below
            // show that the off-ARM uninstall left it in place.
            Run("/install", true);
            Assert.Contains("ARM not found", Run("/uninstall", false));
            Assert.Equal(First, Value(ClsidPath + First, "AppID"));
            Assert.Equal("", Value(AppidPath + Second, "DllSurrogate"));
        }
    }
}
