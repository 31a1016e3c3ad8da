using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler emit a module initializer on .NET Framework.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace WiFiScanner.Tests
{
    /// <summary>
    /// Runs before any test: the program's data folder becomes a fresh temp folder of this run.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// The program's data folder for this test run.
        /// </summary>
        public static string DataFolder { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "wfs-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Classes.Utils.CommonApplicationData.TestDataFolderPath = DataFolder;
        }

        /// <summary>
        /// A new empty folder for one test.
        /// </summary>
        public static string NewTempFolder()
        {
            string path = Path.Combine(DataFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
