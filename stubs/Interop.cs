// Stand-in for the host: the COM interop types of Bentley.Interop.MicroStationDGN that the add-in
// calls. The interfaces are COM-imported so callers may pass ref arguments with or without `ref`.
using System.Runtime.InteropServices;

namespace Bentley.Interop.MicroStationDGN
{
    public struct Point3d { public double X, Y, Z; }

    public struct Vector3d { public double X, Y, Z; }

    public struct Matrix3d { public Point3d RowX, RowY, RowZ; }

    public struct Transform3d { public Matrix3d Matrix; public Point3d Translation; }

    /// <summary>
    /// The short names exist only here; the host's enum names its members with the msd prefix
    /// alone.
    /// </summary>
    public enum MsdElementType
    {
        Line = 3, msdElementTypeLine = 3,
        LineString = 4, msdElementTypeLineString = 4,
        ComplexString = 12, msdElementTypeComplexString = 12,
        Arc = 16, msdElementTypeArc = 16,
        BsplineCurve = 27, msdElementTypeBsplineCurve = 27
    }

    /// <summary>
    /// The short names and the capitalized normal alias likewise exist only here.
    /// </summary>
    public enum MsdDrawingMode
    {
        Normal = 0, msdDrawingModeNormal = 0, MsdDrawingModeNormal = 0,
        Temporary = 3, msdDrawingModeTemporary = 3
    }

    /// <summary>
    /// The host's names carry the msdMessageCenterPriority prefix; only the short names exist here.
    /// </summary>
    public enum MsdMessageCenterPriority { Error = 10, Warning = 11, Info = 12 }

    /// <summary>
    /// Only the members the add-in calls are declared here, while the host's Application has many
    /// more.
    /// </summary>
    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000001")]
    public interface Application
    {
        CommandState CommandState { get; }
        MessageCenter MessageCenter { get; }
        ActiveSettings ActiveSettings { get; }
        DesignFile ActiveDesignFile { get; }
        ModelReference ActiveModelReference { get; }
        int CurrentGraphicGroup { get; }
        int UpdateGraphicGroupNumber();
        void ShowCommand(string Command);
        void ShowPrompt(string Prompt);
        LineElement CreateLineElement1(Element Template, ref Point3d[] Vertices);
        LineElement CreateLineElement2(Element Template, ref Point3d StartPoint, ref Point3d EndPoint);
        ArcElement CreateArcElement1(Element Template, ref Point3d StartPoint, ref Point3d CenterPoint, ref Point3d EndPoint);
        ArcElement CreateArcElement3(Element Template, ref Point3d StartPoint, ref Point3d PointOnCurve, ref Point3d EndPoint);
        BsplineCurveElement CreateBsplineCurveElement1(Element Template, BsplineCurve Curve);
        Matrix3d Matrix3dIdentity();
        Matrix3d Matrix3dFromVectorAndRotationAngle(ref Point3d Axis, double Radians);
        Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, ref Point3d FixedPoint);
        Point3d Point3dFromXYZ(double X, double Y, double Z);
        Point3d Point3dAddScaled(ref Point3d Point1, ref Point3d Point2, double Scale);
        Point3d Point3dSubtract(ref Point3d Point1, ref Point3d Point2);
        Point3d Point3dNormalize(ref Point3d Point);
        Point3d Point3dCrossProduct(ref Point3d Point1, ref Point3d Point2);
        Point3d Point3dCrossProduct3Points(ref Point3d Origin, ref Point3d Target1, ref Point3d Target2);
        double Point3dDistance(ref Point3d Point1, ref Point3d Point2);
        bool Point3dEqual(ref Point3d Point1, ref Point3d Point2);
        bool Point3dEqualTolerance(ref Point3d Point1, ref Point3d Point2, double Tolerance);
        int Point3dInPolygonXY(ref Point3d Point, ref Point3d[] PolygonVertices, double Tolerance);
        Vector3d Vector3dFromPoint3d(ref Point3d Point);
        double Vector3dAngleBetweenVectors(ref Vector3d Vector1, ref Vector3d Vector2);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000002")]
    public interface CommandState
    {
        void StartLocate(ILocateCommandEvents LocateCommandEvents);
        void StartPrimitive(IPrimitiveCommandEvents PrimitiveCommandEvents, bool IsViewCommand);
        void StartDefaultCommand();
        void StartDynamics();
        void EnableAccuSnap();
        LocateCriteria CreateLocateCriteria(bool ReplaceCurrent);
        void SetLocateCriteria(LocateCriteria Criteria);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000003")]
    public interface LocateCriteria { void IncludeType(MsdElementType Type); }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000004")]
    public interface MessageCenter
    {
        void AddMessage(string Message, string DetailedMessage, MsdMessageCenterPriority Priority, bool OpenAlertBox);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000005")]
    public interface ActiveSettings { bool SnapLockEnabled { get; set; } }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000006")]
    public interface DesignFile
    {
        string Name { get; }
        Levels Levels { get; }
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000007")]
    public interface Levels { Level Find(string Name); }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000008")]
    public interface Level { string Name { get; } }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000009")]
    public interface ModelReference
    {
        string Name { get; }
        string DefaultLogicalName { get; }
        bool AnyElementsSelected { get; }
        void AddElement(Element Element);
        ElementEnumerator GetSelectedElements();
        Element GetElementByID64(long ElementID);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000A")]
    public interface ElementEnumerator
    {
        Element Current { get; }
        bool MoveNext();
        void Reset();
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000B")]
    public interface View { }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000C")]
    public interface Element
    {
        long ID64 { get; }
        MsdElementType Type { get; }
        Level Level { get; set; }
        int Color { get; set; }
        int LineWeight { get; set; }
        int GraphicGroup { get; set; }
        bool IsHighlighted { get; set; }
        bool IsGraphical { get; }
        bool IsLocked { get; set; }
        bool IsLineElement();
        bool IsArcElement();
        bool IsComplexElement();
        bool IsComplexStringElement();
        LineElement AsLineElement();
        ArcElement AsArcElement();
        ComplexElement AsComplexElement();
        ComplexStringElement AsComplexStringElement();
        void Redraw(MsdDrawingMode DrawMode);
        void Rewrite();
        void Transform(ref Transform3d Transform);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000D")]
    public interface ChainableElement : Element
    {
        Point3d StartPoint { get; }
        Point3d EndPoint { get; }
        double Length { get; }
        Point3d PointAtDistance(double Distance);
        Point3d ProjectPointOnPerpendicular(ref Point3d Point, ref Matrix3d Matrix);
        Point3d[] GetIntersectionPoints(Element Element, ref Matrix3d Matrix);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000E")]
    public interface LineElement : ChainableElement
    {
        int VerticesCount { get; }
        Point3d[] GetVertices();
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-00000000000F")]
    public interface ArcElement : ChainableElement
    {
        Point3d CenterPoint { get; }
        Point3d ProjectPointOnPerpendicular2(ref Point3d Point, ref Matrix3d Matrix);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000010")]
    public interface ComplexElement : Element { ElementEnumerator GetSubElements(); }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000011")]
    public interface ComplexStringElement : ChainableElement, ComplexElement { }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000012")]
    public interface BsplineCurveElement : ChainableElement { }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000013")]
    public interface BsplineCurve
    {
        void FromElement(Element Element);
        void FromInterpolationCurve(InterpolationCurve Curve);
    }

    [ComImport, Guid("4F3A0001-0000-4000-8000-000000000014")]
    public interface InterpolationCurve { void SetFitPoints(ref Point3d[] Points); }

    public interface ILocateCommandEvents
    {
        void Accept(Element Element, ref Point3d Point, View View);
        void LocateFailed();
        void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted);
        void LocateReset();
        void Cleanup();
        void Start();
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
    }

    public interface IPrimitiveCommandEvents
    {
        void Keyin(string Keyin);
        void DataPoint(ref Point3d Point, View View);
        void Reset();
        void Cleanup();
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
        void Start();
    }
}
