using System.IO;
using Bentley.MstnPlatformNET;
using Xunit;

namespace PavementMarkingTool.Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void RunPreparesHistoriesLogAndKeyin()
        {
            Assert.NotNull(Program.settings.StripePayItemHistory00);
            Assert.NotNull(Program.settings.ChevronPayItemHistory);
            Program.Log("hello");
            var logFile = Program.log.SignsAppLogFileSpec + @"\PavementMarkingTool.log";
            Assert.Contains("hello", File.ReadAllText(logFile));
            Assert.Equal("OpenTool", AddIn.FindKeyin("PMT OPEN").Name);
        }
    }
}
