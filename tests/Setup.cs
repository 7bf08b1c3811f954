using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Xunit;

// The tests share static state (settings, theme, Application.Current).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Setup
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "phone-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>A fresh isolated store for the run, never the user's, and the host app's Application.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            new Application();
        }
    }
}
