using System;
using Xunit;
using System.IO;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using PavementMarkingTool;
using PavementMarkingTool.Properties;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PavementMarkingTool.Tests
{
    /// <summary>A new design file in the stand-in host with the add-in loaded as the host loads it.</summary>
    public abstract class HostTest
    {
        protected readonly ApplicationClass App;
        protected readonly string ConfigHome;

        protected HostTest()
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "pmt-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            Settings.Default.Reset();
            App = new ApplicationClass();
            Assert.Equal(0, AddIn.Load(typeof(Program)));
        }

        protected static Point3d P(double x, double y, double z = 0) => new Point3d { X = x, Y = y, Z = z };
    }
}
