// Plays the host and the user: loads the add-in into the host stand-in, takes the steps the tool
// window and the striping panel take before a click, locates a line string and prints what was placed.
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using PavementMarkingTool;
using PavementMarkingTool.Properties;

static Point3d P(double x, double y) => new Point3d { X = x, Y = y };
static T Read<T>(string file)
{
    using (var reader = new StreamReader(Path.Combine(AppContext.BaseDirectory, file)))
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
}

// 1. the design file, with a sloped line string in the active model
var app = new ApplicationClass("example.dgn");
app.File.AddLevel("PM_WHITE");
app.File.AddLevel("PM_YELLOW");
Point3d[] vertices = { P(0, 0), P(30, 40), P(60, 50) };
app.Model.AddElement(app.CreateLineElement1(null, ref vertices));

// 2. the host loads the add-in
Console.WriteLine("Run returned " + AddIn.Load(typeof(PavementMarkingTool.Program)));

// 3. what the tool window does when it opens, then what Draw Stripes does
PavementMarkingTool.Program.aecdb = Read<PavementMarkingTool.AECObjects.AECMergeDatabase>("AECMERGE.XML");
new PayItemItemTypes().Create();
var payItems = Read<PayitemDatabase>("payitemdb.xml").Categories[0].Categories.SelectMany(c => c.PayItems).ToList();
PavementMarkingTool.Program.Stripe00 = new PavementMarking(payItems.Single(p => p.attributes.Id == "0711 11 160"));
PavementMarkingTool.Program.Stripe01 = new PavementMarking(payItems.Single(p => p.attributes.Id == "0711 11 224"));
Settings.Default.userStripingMethod = "Element Points";
Settings.Default.userJustification = "Inside";
Settings.Default.userStripeSpacing00 = 2;
Settings.Default.userStripe01 = true;
Settings.Default.userStripeSpacing01 = 0.5;
app.CommandState.StartLocate(new StripeCommand());

// 4. the user locates the line string on its left side
app.Locate(P(14.6, 20.3));

// 5. what was placed, and what the host was told
foreach (var element in app.Model.Elements.Skip(1))
{
    Console.WriteLine($"{element.Type} on {element.Level.Name}, graphic group {element.GraphicGroup}");
    Console.WriteLine("  vertices: " + string.Join("  ", element.AsLineElement().GetVertices().Select(v => $"({v.X:F2}, {v.Y:F2})")));
    long id = element.ID64;
    var instance = new CustomItemHost(PavementMarkingTool.Program.ActiveDgnModel.FindElementById(new Bentley.DgnPlatformNET.ElementId(ref id)), false)
        .GetCustomItem("PavementMarkings", "PMTIT");
    foreach (var name in new[] { "Pay Item", "PayItemDescription", "UnitOfMeasure", "Side", "Length", "Stripe Length", "Skip Length", "Alignment" })
    {
        var encoded = name;
        ECNameValidation.EncodeToValidName(ref encoded);
        Console.WriteLine($"  {name}: {instance.GetPropertyValue(encoded).StringValue}");
    }
}
Console.WriteLine("Messages: " + string.Join(" | ", app.Messages));
