using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using PavementMarkingTool.AECObjects;
using PavementMarkingTool.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PavementMarkingTool.Tests
{
    /// <summary>A new design file in the stand-in host with the add-in loaded as the host loads it,
    /// the AEC merge database read and the item types made, as the tool window does when it opens.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly ApplicationClass App;
        protected readonly string ConfigHome;
        protected static readonly Matrix3d Identity = new Matrix3d { RowX = P(1, 0), RowY = P(0, 1), RowZ = P(0, 0, 1) };

        protected HostTest(bool createItemTypes = true)
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "pmt-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            Settings.Default.Reset();
            App = new ApplicationClass();
            App.File.AddLevel("PM_WHITE");
            App.File.AddLevel("PM_YELLOW");
            Assert.Equal(0, AddIn.Load(typeof(Program)));
            Program.aecdb = Read<AECMergeDatabase>("AECMERGE.XML");
            if (createItemTypes) new PayItemItemTypes().Create();
        }

        /// <summary>Removes the config home and the files and folders the add-in made beside it (its paths
        /// join names with backslashes, which are no separators here).</summary>
        public void Dispose()
        {
            foreach (var entry in Directory.GetFileSystemEntries(Path.GetDirectoryName(ConfigHome), Path.GetFileName(ConfigHome) + "*"))
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
        }

        protected static T Read<T>(string name)
        {
            using (var reader = new StreamReader(Path.Combine(AppContext.BaseDirectory, "data", name)))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>The pay items of the example's database, by id.</summary>
        protected static PayItem Item(string id) =>
            Read<PayitemDatabase>("payitemdb.xml").Categories.SelectMany(Flatten).Single(p => p.attributes.Id == id);

        static IEnumerable<PayItem> Flatten(Category c) =>
            (c.PayItems ?? new List<PayItem>()).Concat((c.Categories ?? new List<Category>()).SelectMany(Flatten));

        /// <summary>What the striping panel's Draw Stripes sets before it starts its command.</summary>
        protected static void Stripes(string method, double spacing00, double? spacing01 = null)
        {
            Settings.Default.userStripingMethod = method;
            Settings.Default.userStripeSpacing00 = spacing00;
            Settings.Default.userStripe01 = spacing01.HasValue;
            Settings.Default.userStripeSpacing01 = spacing01 ?? 0;
            Program.InitializeStripes();
            Program.Stripe00 = new PavementMarking(Item("0711 11 125"));
            if (spacing01.HasValue) Program.Stripe01 = new PavementMarking(Item("0711 11 224"));
        }

        protected static Point3d P(double x, double y, double z = 0) => new Point3d { X = x, Y = y, Z = z };

        /// <summary>A sloped line A-B, direction (0.6, 0.8); its left side is along Left.</summary>
        protected static readonly Point3d A = P(0, 0), B = P(30, 40), Left = P(-0.8, 0.6);

        /// <summary>The point moved d to the left of A-B (to the right for a negative d).</summary>
        protected static Point3d Offset(Point3d p, double d) => P(p.X + Left.X * d, p.Y + Left.Y * d);

        /// <summary>The session through its interop interface, as the add-in calls it.</summary>
        protected Application Ms => App;

        protected T Add<T>(T element) where T : Element
        {
            App.Model.AddElement(element);
            return element;
        }

        protected LineElement Line(params Point3d[] points) => App.CreateLineElement1(null, ref points);

        /// <summary>The elements placed in the active model, beyond the given ones.</summary>
        protected List<Element> Placed(params Element[] existing) =>
            App.Model.Elements.Where(e => existing.All(x => x.ID64 != e.ID64)).ToList();

        protected static string Pmtit(Element element, string property)
        {
            long id = element.ID64;
            var dgnElement = Program.ActiveDgnModel.FindElementById(new Bentley.DgnPlatformNET.ElementId(ref id));
            var instance = new CustomItemHost(dgnElement, false).GetCustomItem("PavementMarkings", "PMTIT");
            if (instance == null) return null;
            ECNameValidation.EncodeToValidName(ref property);
            return instance.GetPropertyValue(property)?.StringValue;
        }

        protected static void Near(Point3d expected, Point3d actual, double tolerance = 1e-6)
        {
            Assert.True(Math.Abs(expected.X - actual.X) < tolerance && Math.Abs(expected.Y - actual.Y) < tolerance && Math.Abs(expected.Z - actual.Z) < tolerance,
                $"expected ({expected.X}, {expected.Y}, {expected.Z}), got ({actual.X}, {actual.Y}, {actual.Z})");
        }

        protected static void Vertices(Element element, params Point3d[] expected)
        {
            var vertices = element.AsLineElement().GetVertices();
            Assert.Equal(expected.Length, vertices.Length);
            for (int i = 0; i < expected.Length; i++) Near(expected[i], vertices[i]);
        }

        protected static double Distance(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
    }
}
