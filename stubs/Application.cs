// Stand-in for the host: the running CAD session. One in-memory design file with its active model,
// levels and reference attachments; the command state; and the user's part (locate, data points,
// reset, cursor moves) for tests and the example, with the messages and prompts it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.StandIn;

namespace Bentley.StandIn
{
    internal sealed class LevelObject : Bentley.Interop.MicroStationDGN.Level
    {
        public string Name { get; set; }
    }

    public sealed class DesignFileObject : Bentley.Interop.MicroStationDGN.DesignFile, Bentley.Interop.MicroStationDGN.Levels
    {
        internal readonly List<LevelObject> LevelList = new List<LevelObject>();
        internal readonly Dictionary<string, LibraryData> Libraries = new Dictionary<string, LibraryData>();
        public string FullName { get; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public Bentley.Interop.MicroStationDGN.Levels Levels => this;

        public DesignFileObject(string fileName)
        {
            // FullName here is always built as a fixed folder plus the given name, not the file's
            // real location on disk as MicroStation reports it.
            FullName = "/projects/" + fileName;
            AddLevel("Default");
        }

        public Bentley.Interop.MicroStationDGN.Level AddLevel(string name)
        {
            var level = new LevelObject { Name = name };
            LevelList.Add(level);
            return level;
        }

        /// <summary>
        /// A name with no matching level throws an ArgumentException in this stub, unlike
        /// MicroStation, whose Levels.Find returns Nothing for a level that does not exist.
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Level Find(string Name) =>
            LevelList.FirstOrDefault(l => l.Name == Name) ?? throw new ArgumentException("Level not found: " + Name);
    }

    internal sealed class Attachment
    {
        public ModelObject Model;
        public string LogicalName;
        public bool Missing;
    }

    public sealed class ModelObject : Bentley.Interop.MicroStationDGN.ModelReference
    {
        static long nextId = 1000;
        internal readonly Dictionary<long, ElementData> Stored = new Dictionary<long, ElementData>();
        internal readonly Dictionary<long, Dictionary<string, Dictionary<string, string>>> Items = new Dictionary<long, Dictionary<string, Dictionary<string, string>>>();
        internal readonly HashSet<long> Highlighted = new HashSet<long>();
        internal readonly HashSet<long> Selected = new HashSet<long>();
        internal readonly List<Attachment> Attachments = new List<Attachment>();
        internal readonly List<KeyValuePair<string, long>> Alignments = new List<KeyValuePair<string, long>>();
        public DesignFileObject File { get; }
        public string Name { get; }
        public string DefaultLogicalName { get; internal set; } = "";

        public ModelObject(DesignFileObject file, string name) { File = file; Name = name; }

        public void AddElement(Bentley.Interop.MicroStationDGN.Element Element)
        {
            var element = (ElementObject)Element;
            if (element.Model != null) throw new InvalidOperationException("The element is already in a model.");
            element.Model = this;
            element.Id = nextId++;
            Stored[element.Id] = element.Data.Clone();
        }

        /// <summary>The stored elements, each read as a new interop view.</summary>
        public IEnumerable<Bentley.Interop.MicroStationDGN.Element> Elements => Stored.Keys.ToList().Select(id => GetElementByID64(id));

        public Bentley.Interop.MicroStationDGN.Element GetElementByID64(long ElementID) =>
            Stored.TryGetValue(ElementID, out var data) ? new ElementObject(data.Clone(), this, ElementID) : null;

        public bool AnyElementsSelected => Selected.Count > 0;

        public Bentley.Interop.MicroStationDGN.ElementEnumerator GetSelectedElements() =>
            new ElementList(Selected.Select(GetElementByID64).ToList());

        /// <summary>The user's part: adds an element to the selection set.</summary>
        public void Select(Bentley.Interop.MicroStationDGN.Element element) => Selected.Add(element.ID64);

        /// <summary>Attaches another design file's model as a reference.</summary>
        public ModelObject Attach(string fileName, string logicalName, bool missingFile = false)
        {
            var model = new ModelObject(new DesignFileObject(fileName), "Default") { DefaultLogicalName = logicalName };
            Attachments.Add(new Attachment { Model = model, LogicalName = logicalName, Missing = missingFile });
            return model;
        }

        /// <summary>Elements within the locate tolerance of a point in plan, nearest first.</summary>
        internal IEnumerable<long> ElementsAt(Bentley.Interop.MicroStationDGN.Point3d point, double tolerance) =>
            Stored.Select(e => new { e.Key, Distance = e.Value.Pieces().Min(p => V.DistanceXY(p.Closest(point), point)) })
                  .Where(e => e.Distance <= tolerance).OrderBy(e => e.Distance).Select(e => e.Key).ToList();
    }
}

namespace Bentley.Interop.MicroStationDGN
{
    public sealed class ApplicationClass : Application, CommandState, MessageCenter, ActiveSettings
    {
        sealed class Criteria : LocateCriteria
        {
            public readonly HashSet<MsdElementType> Types = new HashSet<MsdElementType>();
            public void IncludeType(MsdElementType Type) => Types.Add(Type);
        }

        /// <summary>The session that Utilities.ComApp and Session.Instance give.</summary>
        public static ApplicationClass Current { get; private set; }

        public double LocateTolerance { get; set; } = 1.0;
        public DesignFileObject File { get; }
        public ModelObject Model { get; }
        public List<string> Messages { get; } = new List<string>();
        public List<string> Prompts { get; } = new List<string>();
        public List<string> Commands { get; } = new List<string>();
        public List<Element> TemporaryDrawings { get; } = new List<Element>();
        public object RunningCommand { get; private set; }
        public bool DynamicsActive { get; private set; }
        public bool AccuSnapEnabled { get; private set; }
        public bool SnapLockEnabled { get; set; } = true;
        Criteria criteria;
        int graphicGroup;

        public ApplicationClass(string fileName = "design.dgn")
        {
            File = new DesignFileObject(fileName);
            Model = new ModelObject(File, "Default");
            Current = this;
        }

        public CommandState CommandState => this;
        public MessageCenter MessageCenter => this;
        public ActiveSettings ActiveSettings => this;
        public DesignFile ActiveDesignFile => File;
        public ModelReference ActiveModelReference => Model;
        public int CurrentGraphicGroup => graphicGroup;
        public int UpdateGraphicGroupNumber() => ++graphicGroup;
        public void ShowCommand(string Command) => Commands.Add(Command);
        public void ShowPrompt(string Prompt) => Prompts.Add(Prompt);
        /// <summary>
        /// Only the brief message is recorded in this stub; the detailed text, the priority and the
        /// alert box flag are dropped, whereas MicroStation shows the detail in the message center
        /// and can open an alert box.
        /// </summary>
        public void AddMessage(string Message, string DetailedMessage, MsdMessageCenterPriority Priority, bool OpenAlertBox) => Messages.Add(Message);

        #region Elements
        static LineElement Line(IEnumerable<Point3d> vertices)
        {
            var points = vertices.ToList();
            if (points.Count < 2) throw new ArgumentException("A line needs at least two vertices.");
            return new ElementObject(new ElementData { Type = points.Count == 2 ? MsdElementType.Line : MsdElementType.LineString, Vertices = points });
        }

        static ArcElement Arc(Piece arc) => new ElementObject(new ElementData { Type = MsdElementType.Arc, Curve = { arc } });

        /// <summary>
        /// The Template argument is ignored in this stub, so new lines and line strings take no
        /// symbology from it, unlike MicroStation, which copies the template element's settings to
        /// the new element.
        /// </summary>
        public LineElement CreateLineElement1(Element Template, ref Point3d[] Vertices) => Line(Vertices);
        public LineElement CreateLineElement2(Element Template, ref Point3d StartPoint, ref Point3d EndPoint) => Line(new[] { StartPoint, EndPoint });
        public ArcElement CreateArcElement1(Element Template, ref Point3d StartPoint, ref Point3d CenterPoint, ref Point3d EndPoint) => Arc(Piece.ArcStartCenterEnd(StartPoint, CenterPoint, EndPoint));
        /// <summary>
        /// As with lines, the Template argument is ignored here, whereas MicroStation takes the new
        /// arc's symbology from a template element when one is given.
        /// </summary>
        public ArcElement CreateArcElement3(Element Template, ref Point3d StartPoint, ref Point3d PointOnCurve, ref Point3d EndPoint) => Arc(Piece.ArcThroughPoints(StartPoint, PointOnCurve, EndPoint));

        public BsplineCurveElement CreateBsplineCurveElement1(Element Template, BsplineCurve Curve) =>
            new ElementObject(new ElementData { Type = MsdElementType.BsplineCurve, Curve = new List<Piece>(((BsplineCurveClass)Curve).Curve) });

        /// <summary>For the example and tests: a complex string of lines, line strings and arcs, in path order.</summary>
        public ComplexStringElement CreateComplexString(params Element[] pieces) =>
            new ElementObject(new ElementData { Type = MsdElementType.ComplexString, Children = pieces.Select(p => ((ElementObject)p).Data.Clone()).ToList() });
        #endregion

        #region Points, vectors and matrices
        public Matrix3d Matrix3dIdentity() => new Matrix3d { RowX = V.P(1, 0, 0), RowY = V.P(0, 1, 0), RowZ = V.P(0, 0, 1) };
        public Matrix3d Matrix3dFromVectorAndRotationAngle(ref Point3d Axis, double Radians) => V.Rotation(Axis, Radians);
        public Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, ref Point3d FixedPoint) =>
            new Transform3d { Matrix = Matrix, Translation = V.Sub(FixedPoint, V.Multiply(Matrix, FixedPoint)) };
        public Point3d Point3dFromXYZ(double X, double Y, double Z) => V.P(X, Y, Z);
        public Point3d Point3dAddScaled(ref Point3d Point1, ref Point3d Point2, double Scale) => V.Add(Point1, V.Scale(Point2, Scale));
        public Point3d Point3dSubtract(ref Point3d Point1, ref Point3d Point2) => V.Sub(Point1, Point2);
        public Point3d Point3dNormalize(ref Point3d Point) => V.Normalize(Point);
        public Point3d Point3dCrossProduct(ref Point3d Point1, ref Point3d Point2) => V.Cross(Point1, Point2);
        public Point3d Point3dCrossProduct3Points(ref Point3d Origin, ref Point3d Target1, ref Point3d Target2) => V.Cross(V.Sub(Target1, Origin), V.Sub(Target2, Origin));
        public double Point3dDistance(ref Point3d Point1, ref Point3d Point2) => V.Distance(Point1, Point2);
        public bool Point3dEqual(ref Point3d Point1, ref Point3d Point2) => Point1.X == Point2.X && Point1.Y == Point2.Y && Point1.Z == Point2.Z;
        public bool Point3dEqualTolerance(ref Point3d Point1, ref Point3d Point2, double Tolerance) => V.Distance(Point1, Point2) <= Tolerance;
        public Vector3d Vector3dFromPoint3d(ref Point3d Point) => new Vector3d { X = Point.X, Y = Point.Y, Z = Point.Z };

        public double Vector3dAngleBetweenVectors(ref Vector3d Vector1, ref Vector3d Vector2)
        {
            var a = V.P(Vector1.X, Vector1.Y, Vector1.Z);
            var b = V.P(Vector2.X, Vector2.Y, Vector2.Z);
            return Math.Atan2(V.Length(V.Cross(a, b)), V.Dot(a, b));
        }

        /// <summary>1 inside the polygon, 0 on an edge (within the tolerance), -1 outside; in plan.</summary>
        public int Point3dInPolygonXY(ref Point3d Point, ref Point3d[] PolygonVertices, double Tolerance)
        {
            var p = Point;
            var poly = PolygonVertices;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if (V.DistanceXY(Piece.Segment(poly[j], poly[i]).Closest(p), p) <= Math.Max(Tolerance, 1e-9)) return 0;
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                    p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }
        #endregion

        #region Command state
        void EndRunningCommand()
        {
            var running = RunningCommand;
            RunningCommand = null;
            criteria = null;
            DynamicsActive = false;
            (running as ILocateCommandEvents)?.Cleanup();
            (running as IPrimitiveCommandEvents)?.Cleanup();
        }

        public void StartLocate(ILocateCommandEvents LocateCommandEvents)
        {
            EndRunningCommand();
            RunningCommand = LocateCommandEvents;
            LocateCommandEvents.Start();
        }

        public void StartPrimitive(IPrimitiveCommandEvents PrimitiveCommandEvents, bool IsViewCommand)
        {
            EndRunningCommand();
            RunningCommand = PrimitiveCommandEvents;
            PrimitiveCommandEvents.Start();
        }

        internal void InstallTool(DgnElementSetTool tool)
        {
            EndRunningCommand();
            RunningCommand = tool;
        }

        public void StartDefaultCommand() => EndRunningCommand();
        public void StartDynamics() => DynamicsActive = true;
        public void EnableAccuSnap() => AccuSnapEnabled = true;
        public LocateCriteria CreateLocateCriteria(bool ReplaceCurrent) => new Criteria();
        public void SetLocateCriteria(LocateCriteria Criteria) => criteria = (Criteria)Criteria;

        /// <summary>Whether the locate criteria take this type. Line takes line strings too, as
        /// both are line elements.</summary>
        bool Locatable(Element element) => criteria == null || criteria.Types.Contains(element.Type) ||
            (element.Type == MsdElementType.LineString && criteria.Types.Contains(MsdElementType.Line));
        #endregion

        #region The user's part
        /// <summary>The elements at a point, in the active model first and then in each attachment
        /// that is not missing, nearest first.</summary>
        internal IEnumerable<Element> ElementsAt(Point3d point)
        {
            var models = new[] { Model }.Concat(Model.Attachments.Where(a => !a.Missing).Select(a => a.Model));
            return models.SelectMany(m => m.ElementsAt(point, LocateTolerance).Select(m.GetElementByID64));
        }

        /// <summary>Locates the element at the point for the running locate command: the command's
        /// filter decides, and an accepted element goes to Accept. True when accepted.</summary>
        public bool Locate(Point3d point)
        {
            var command = (ILocateCommandEvents)RunningCommand;
            var element = ElementsAt(point).FirstOrDefault(Locatable);
            if (element == null)
            {
                command.LocateFailed();
                return false;
            }
            bool accepted = false;
            command.LocateFilter(element, ref point, ref accepted);
            if (accepted) command.Accept(element, ref point, null);
            return accepted;
        }

        /// <summary>A data point to whatever runs: a locate command locates, a primitive command
        /// takes the point, an element set tool gets its data button.</summary>
        public void DataPoint(Point3d point)
        {
            switch (RunningCommand)
            {
                case ILocateCommandEvents _: Locate(point); break;
                case IPrimitiveCommandEvents primitive: primitive.DataPoint(ref point, null); break;
                case DgnElementSetTool tool: tool.DataButton(new DgnButtonEvent(point)); break;
            }
        }

        public void Reset(Point3d point = default(Point3d))
        {
            switch (RunningCommand)
            {
                case ILocateCommandEvents locate: locate.LocateReset(); break;
                case IPrimitiveCommandEvents primitive: primitive.Reset(); break;
                case DgnElementSetTool tool: tool.ResetButton(new DgnButtonEvent(point)); break;
            }
        }

        /// <summary>Moves the cursor: with dynamics on, the running command draws its preview.</summary>
        public void MoveCursor(Point3d point)
        {
            if (!DynamicsActive) return;
            (RunningCommand as IPrimitiveCommandEvents)?.Dynamics(ref point, null, MsdDrawingMode.Temporary);
            (RunningCommand as ILocateCommandEvents)?.Dynamics(ref point, null, MsdDrawingMode.Temporary);
        }
        #endregion
    }
}
