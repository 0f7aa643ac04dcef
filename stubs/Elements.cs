// Stand-in for the host: the elements of the design file. ElementData is what a model stores;
// ElementObject is the interop view of one element, a working copy that Rewrite stores back.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.StandIn
{
    internal sealed class ElementData
    {
        public MsdElementType Type;
        public List<Point3d> Vertices = new List<Point3d>();
        public List<Piece> Curve = new List<Piece>();          // arcs and B-spline curves
        public List<ElementData> Children = new List<ElementData>(); // complex strings
        public Level Level;
        public int Color, LineWeight, GraphicGroup;
        public bool Locked;

        public ElementData Clone() => new ElementData
        {
            Type = Type, Vertices = new List<Point3d>(Vertices), Curve = new List<Piece>(Curve),
            Children = Children.Select(c => c.Clone()).ToList(), Level = Level, Color = Color,
            LineWeight = LineWeight, GraphicGroup = GraphicGroup, Locked = Locked
        };

        public IEnumerable<Piece> Pieces()
        {
            for (int i = 1; i < Vertices.Count; i++) yield return Piece.Segment(Vertices[i - 1], Vertices[i]);
            foreach (var piece in Curve) yield return piece;
            foreach (var child in Children)
                foreach (var piece in child.Pieces()) yield return piece;
        }

        public void Transform(Transform3d t)
        {
            Vertices = Vertices.Select(p => V.Apply(t, p)).ToList();
            Curve = Curve.Select(p => p.Transformed(t)).ToList();
            foreach (var child in Children) child.Transform(t);
        }
    }

    public class ElementObject : LineElement, ArcElement, ComplexStringElement, BsplineCurveElement
    {
        internal ElementData Data;
        internal ModelObject Model;
        internal long Id;
        bool highlighted;

        internal ElementObject(ElementData data, ModelObject model = null, long id = 0)
        {
            Data = data; Model = model; Id = id;
        }

        public long ID64 => Id;
        public MsdElementType Type => Data.Type;
        public Level Level { get => Data.Level; set => Data.Level = value; }
        public int Color { get => Data.Color; set => Data.Color = value; }
        public int LineWeight { get => Data.LineWeight; set => Data.LineWeight = value; }
        public int GraphicGroup { get => Data.GraphicGroup; set => Data.GraphicGroup = value; }
        /// <summary>
        /// This is always true here, while the host's gives false for non-graphic elements.
        /// </summary>
        public bool IsGraphical => true;
        public bool IsLocked { get => Data.Locked; set => Data.Locked = value; }

        /// <summary>Highlighting shows at once in the model, without a rewrite.</summary>
        public bool IsHighlighted
        {
            get => Model == null ? highlighted : Model.Highlighted.Contains(Id);
            set
            {
                if (Model == null) highlighted = value;
                else if (value) Model.Highlighted.Add(Id);
                else Model.Highlighted.Remove(Id);
            }
        }

        public bool IsLineElement() => Type == MsdElementType.Line || Type == MsdElementType.LineString;
        public bool IsArcElement() => Type == MsdElementType.Arc;
        public bool IsComplexElement() => Type == MsdElementType.ComplexString;
        public bool IsComplexStringElement() => Type == MsdElementType.ComplexString;
        public LineElement AsLineElement() => IsLineElement() ? this : throw new InvalidCastException("Not a line element.");
        public ArcElement AsArcElement() => IsArcElement() ? this : throw new InvalidCastException("Not an arc element.");
        public ComplexElement AsComplexElement() => IsComplexElement() ? this : throw new InvalidCastException("Not a complex element.");
        public ComplexStringElement AsComplexStringElement() => IsComplexStringElement() ? this : throw new InvalidCastException("Not a complex string element.");

        /// <summary>
        /// Only a mode other than normal has an effect here, and it records a copy as a temporary
        /// drawing; in the host, normal mode draws the element again in the views.
        /// </summary>
        public void Redraw(MsdDrawingMode DrawMode)
        {
            if (DrawMode != MsdDrawingMode.Normal) ApplicationClass.Current.TemporaryDrawings.Add(new ElementObject(Data.Clone()));
        }

        public void Rewrite()
        {
            if (Model == null) throw new InvalidOperationException("The element is not in a model.");
            Model.Stored[Id] = Data.Clone();
        }

        public void Transform(ref Transform3d Transform) => Data.Transform(Transform);

        List<Piece> Pieces => Data.Pieces().ToList();
        public Point3d StartPoint => Pieces.First().StartPoint;
        public Point3d EndPoint => Pieces.Last().EndPoint;
        public double Length => Pieces.Sum(p => p.Length);

        public Point3d PointAtDistance(double Distance)
        {
            var pieces = Pieces;
            foreach (var piece in pieces)
            {
                if (Distance <= piece.Length) return piece.At(Distance);
                Distance -= piece.Length;
            }
            return pieces.Last().EndPoint;
        }

        /// <summary>
        /// The matrix is ignored here: the stub always projects in plan and takes the XY-nearest
        /// point over all pieces, while the host's projects in the view the matrix gives.
        /// </summary>
        public Point3d ProjectPointOnPerpendicular(ref Point3d Point, ref Matrix3d Matrix)
        {
            var point = Point;
            return Pieces.Select(p => p.Closest(point)).OrderBy(p => V.DistanceXY(p, point)).First();
        }

        public Point3d ProjectPointOnPerpendicular2(ref Point3d Point, ref Matrix3d Matrix) => ProjectPointOnPerpendicular(ref Point, ref Matrix);

        /// <summary>
        /// The matrix is ignored here as well, so crossings are always found in plan.
        /// </summary>
        public Point3d[] GetIntersectionPoints(Element Element, ref Matrix3d Matrix)
        {
            var others = ((ElementObject)Element).Pieces;
            var result = new List<Point3d>();
            foreach (var piece in Pieces)
                result.AddRange(others.SelectMany(o => piece.IntersectXY(o)).OrderBy(x => x.Key).Select(x => x.Value));
            return result.ToArray();
        }

        public int VerticesCount => AsLineElement().GetVertices().Length;
        public Point3d[] GetVertices() => IsLineElement() ? Data.Vertices.ToArray() : throw new InvalidCastException("Not a line element.");
        public Point3d CenterPoint => Data.Curve[0].Center;

        public ElementEnumerator GetSubElements() =>
            new ElementList(Data.Children.Select(c => (Element)new ElementObject(c)).ToList());
    }

    internal sealed class ElementList : ElementEnumerator
    {
        readonly List<Element> elements;
        int index = -1;
        public ElementList(List<Element> elements) { this.elements = elements; }
        public Element Current => elements[index];
        public bool MoveNext() => ++index < elements.Count;
        public void Reset() => index = -1;
    }
}

namespace Bentley.Interop.MicroStationDGN
{
    using Bentley.StandIn;

    public class BsplineCurveClass : BsplineCurve
    {
        internal List<Piece> Curve = new List<Piece>();

        /// <summary>A curve made from an element follows it exactly; an arc stays an arc.</summary>
        public void FromElement(Element Element) => Curve = ((ElementObject)Element).Data.Pieces().ToList();

        /// <summary>The curve through the fit points, taken as the polyline through them.</summary>
        public void FromInterpolationCurve(InterpolationCurve Curve)
        {
            var points = ((InterpolationCurveClass)Curve).FitPoints;
            this.Curve = Enumerable.Range(1, points.Length - 1).Select(i => Piece.Segment(points[i - 1], points[i])).ToList();
        }
    }

    public class InterpolationCurveClass : InterpolationCurve
    {
        internal Point3d[] FitPoints = new Point3d[0];

        public void SetFitPoints(ref Point3d[] Points)
        {
            if (Points == null || Points.Length < 2) throw new ArgumentException("An interpolation curve needs at least two fit points.");
            FitPoints = (Point3d[])Points.Clone();
        }
    }
}
