/*
 * Checks the pay item data: the two XML databases read from the data folder, the stripe and skip
 * lengths a PavementMarking takes from its pay item, and how the settings histories come back
 * through a save and reload of the config file, including a file that holds only some of them.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PavementMarkingTool.Tests
{
    public class PayItemTests : HostTest
    {
        [Fact]
        public void DatabasesReadAndMarkingsTakeTheirLengths()
        {
            var database = Read<PayitemDatabase>("payitemdb.xml");
            Assert.Equal("Pavement Markings", database.Categories.Single().Title);
            Assert.Equal("GM", Program.aecdb.payItems.Single(p => p.payItemID.ID == "0711 11 160").unitOfMeasure.units);

            var fromDescription = new PavementMarking(Item("0711 11 160"));
            // The description of this item ends in 10/30, and the marking takes stripe 10 and skip
            // 30.
            Assert.Equal((10.0, 30.0), (fromDescription.StripeLength, fromDescription.SkipLength));
            Assert.Equal("0711 11 160-Thermoplastic, white, skip stripe, 6\" 10/30", fromDescription.PayitemDisplay);
            Assert.Equal("PM_WHITE", fromDescription.StripingLevelName);
            var fromAdhocs = new PavementMarking(Item("0711 11 224"));
            Assert.Equal((6.0, 10.0), (fromAdhocs.StripeLength, fromAdhocs.SkipLength));
            var solid = new PavementMarking(Item("0711 11 125"));
            // A solid stripe has zero for both lengths.
            Assert.Equal((0.0, 0.0), (solid.StripeLength, solid.SkipLength));
        }

        [Fact]
        public void HistorySavedIsLoadedBack()
        {
            Program.settings.StripePayItemHistory03.Add(new PavementMarking(Item("0711 11 224")));
            Program.settings.SaveSettings();

            // The history is checked only after InitSettings, so the entry's id and skip length
            // must survive the round trip through the saved file.
            Program.InitSettings();

            var loaded = Program.settings.StripePayItemHistory03.Single();
            Assert.Equal("0711 11 224", loaded.PavementPayItem.attributes.Id);
            Assert.Equal(10, loaded.SkipLength);
            // The lookup by display text returns the loaded object itself.
            Assert.Same(loaded, PavementMarking.GetPavementMarkingFromName(Program.settings.StripePayItemHistory03, loaded.PayitemDisplay));
        }

        [Fact]
        public void SettingsMissingFromTheConfigFileLeaveEmptyHistories()
        {
            Program.settings.SaveSettings();
            // The path is joined with backslashes under the config home, matching where
            // SaveSettings writes it.
            var file = ConfigHome + @"\Renvoto\PMT\" + Program.settings.VersionName + @"\PMT.config";
            Assert.True(File.Exists(file));
            // The file is overwritten with only the dialog width and one separator entry, so every
            // other history is absent from it.
            File.WriteAllText(file, "<AppSettings><PayItemDialogWidth>700</PayItemDialogWidth><SeperatorPayItemHistory><PavementMarking><PayitemDisplay>X</PayitemDisplay></PavementMarking></SeperatorPayItemHistory></AppSettings>");

            Program.InitSettings();

            Assert.Equal(700, Program.settings.PayItemDialogWidth);
            Assert.Equal("X", Program.settings.SeperatorPayItemHistory.Single().PayitemDisplay);
            // Histories missing from the file come back empty.
            Assert.Empty(Program.settings.StripePayItemHistory00);
            Assert.Empty(Program.settings.ChevronPayItemHistory);
        }
    }
}
