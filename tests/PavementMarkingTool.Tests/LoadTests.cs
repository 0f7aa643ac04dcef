/*
 * Checks what loading the add-in sets up: the settings histories and dialog width, the log file,
 * the open keyin, the logger's argument checks, and how Create makes the item type library or
 * upgrades an older one. The base constructor gives each test a fresh design file.
 */
using System;
using System.IO;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.MstnPlatformNET;
using Xunit;

namespace PavementMarkingTool.Tests
{
    public class LoadTests : HostTest
    {
        /// <summary>
        /// Passing false leaves the PavementMarkings library uncreated, so the Create tests start
        /// from a file with no item type or with one they build themselves.
        /// </summary>
        public LoadTests() : base(false) { }

        [Fact]
        public void RunPreparesHistoriesLogAndKeyin()
        {
            Assert.NotNull(Program.settings.StripePayItemHistory00);
            Assert.NotNull(Program.settings.ChevronPayItemHistory);
            Assert.Equal(600, Program.settings.PayItemDialogWidth);
            Program.Log("hello");
            // The log folder path is joined with a backslash, the same way the add-in names its
            // log file, so the test reads the path that was written.
            Assert.Contains("hello", File.ReadAllText(Program.log.LogFolderPath + @"\PavementMarkingTool.log"));
            Assert.Equal("OpenTool", AddIn.FindKeyin("PMT OPEN").Name);
        }

        [Fact]
        public void LoggerNamesTheMissingParameter()
        {
            Assert.Equal("logFileName", Assert.Throws<ArgumentNullException>(() => new AppLogger(null, @"\Org")).ParamName);
            Assert.Equal("organizationName", Assert.Throws<ArgumentNullException>(() => new AppLogger(@"\a.log", "")).ParamName);
            // Assert.Throws matches the exact type, so a relative file name must throw
            // ArgumentException itself, not its null-argument subclass.
            Assert.Throws<ArgumentException>(() => new AppLogger("a.log", @"\Org"));
        }

        static readonly string[] Properties = { "PayItemNumber", "PayItemDescription", "UnitOfMeasure", "Pay Item", "Side", "Length", "Stripe Length", "Skip Length", "Alignment" };

        [Fact]
        public void CreateMakesTheLibraryWithItsNineProperties()
        {
            Assert.True(new PayItemItemTypes().Create());

            var itemType = ItemTypeLibrary.FindByName("PavementMarkings", Program.ActiveDgnFile).GetItemTypeByName("PMTIT");
            Assert.All(Properties, p => Assert.NotNull(itemType.GetPropertyByName(p)));
            Assert.Equal("LF", itemType.GetPropertyByName("UnitOfMeasure").DefaultValue);
        }

        [Fact]
        public void CreateAddsAlignmentToAnOlderItemTypeAndBlanksIt()
        {
            var library = ItemTypeLibrary.Create("PavementMarkings", Program.ActiveDgnFile);
            library.AddItemType("PMTIT").AddProperty("Pay Item");
            library.Write();
            var line = Add(Line(P(0, 0), P(3, 4)));
            long id = line.ID64;
            var element = Program.ActiveDgnModel.FindElementById(new Bentley.DgnPlatformNET.ElementId(ref id));
            var instance = new CustomItemHost(element, false).ApplyCustomItem(library.GetItemTypeByName("PMTIT"));
            // The EC name of "Pay Item" with its space encoded; the older item type is built by
            // hand with only this one property.
            instance.GetPropertyValue("Pay__x0020__Item").StringValue = "0711 11 125";
            instance.WriteChanges();
            // Before the upgrade the instance has no Alignment property, so Pmtit yields null.
            Assert.Null(Pmtit(line, "Alignment"));

            new PayItemItemTypes().Create();

            Assert.NotNull(ItemTypeLibrary.FindByName("PavementMarkings", Program.ActiveDgnFile).GetItemTypeByName("PMTIT").GetPropertyByName("Alignment"));
            // After Create, the existing instance gains Alignment as an empty string and keeps its
            // earlier Pay Item value.
            Assert.Equal("", Pmtit(line, "Alignment"));
            Assert.Equal("0711 11 125", Pmtit(line, "Pay Item"));
        }
    }
}
