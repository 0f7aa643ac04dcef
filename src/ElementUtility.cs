using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    /// <summary>
    /// Geometry helpers for the striping, separation and diverge commands: segments of line
    /// strings, offsets to the side of a point, mitered joins, and placing the result with its pay
    /// item data.
    /// </summary>
    public static class ElementUtility
    {
        /// <summary>
        /// One two-point line a segment, in order.
        /// </summary>
        public static List<LineElement> LinesFromLineString(LineElement line)
        {
            List<LineElement> lines = new List<LineElement>();
            Point3d[] vertices = line.GetVertices();
            for (int i = 1; i < vertices.Length; i++)
            {
                lines.Add(Program.microstation.CreateLineElement2(null, vertices[i - 1], vertices[i]));
            }
            return lines;
        }

        private static int ClosestSegmentIndex(List<LineElement> segments, Point3d point)
        {
            int index = 0;
            double minimum = double.MaxValue;
            for (int i = 0; i < segments.Count; i++)
            {
                double distance = Program.microstation.Point3dDistance(segments[i].ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point);
                if (distance < minimum)
                {
                    minimum = distance;
                    index = i;
                }
            }
            return index;
        }

        public static LineElement FindClosestLineToPoint(LineElement line, Point3d point)
        {
            List<LineElement> segments = LinesFromLineString(line);
            return segments[ClosestSegmentIndex(segments, point)];
        }

        /// <summary>
        /// Unit vector from the foot of the perpendicular on the segment toward the point.
        /// </summary>
        public static Point3d UnitVectorFromLineToPoint(LineElement segment, Point3d point)
        {
            return UnitVector(point, segment.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()));
        }

        /// <summary>
        /// Unit vector from origin toward point.
        /// </summary>
        public static Point3d UnitVector(Point3d point, Point3d origin)
        {
            return Program.microstation.Point3dNormalize(Program.microstation.Point3dSubtract(point, origin));
        }

        /// <summary>
        /// The radial unit vector at a point of the arc that lies to the left of its direction of
        /// travel: toward the centre on a counter-clockwise arc, away from it on a clockwise one.
        /// </summary>
        public static Point3d UnitVector(ArcElement arc, Point3d point)
        {
            Point3d center = arc.CenterPoint;
            Point3d turn = Program.microstation.Point3dCrossProduct3Points(center, arc.StartPoint, arc.PointAtDistance(0.5 * arc.Length));
            return turn.Z > 0 ? UnitVector(center, point) : UnitVector(point, center);
        }

        /// <summary>
        /// Unit vector square to the line, to the left of its direction.
        /// </summary>
        private static Point3d LeftNormal(Point3d start, Point3d end)
        {
            Point3d up = start;
            up.Z += 1;
            return Program.microstation.Point3dNormalize(Program.microstation.Point3dCrossProduct3Points(start, up, end));
        }

        /// <summary>
        /// The segment moved by unitVector times distance, on the level; not drawn.
        /// </summary>
        public static LineElement CreateLineAtOffset(LineElement segment, Point3d unitVector, double distance, string level)
        {
            LineElement line = Program.microstation.CreateLineElement2(null,
                Program.microstation.Point3dAddScaled(segment.StartPoint, unitVector, distance),
                Program.microstation.Point3dAddScaled(segment.EndPoint, unitVector, distance));
            line.Level = Levels.LevelFromName(level);
            return line;
        }

        /// <summary>
        /// The line extended 10000 units past each end, so neighbours meet even at sharp angles.
        /// </summary>
        private static LineElement ExtendLine(LineElement line)
        {
            Point3d direction = UnitVector(line.EndPoint, line.StartPoint);
            return Program.microstation.CreateLineElement2(null,
                Program.microstation.Point3dAddScaled(line.StartPoint, direction, -10000.0),
                Program.microstation.Point3dAddScaled(line.EndPoint, direction, 10000.0));
        }

        /// <summary>
        /// One line (string) from the first segment's start through the meeting points of
        /// consecutive segments to the last segment's end; parallel neighbours add no corner.
        /// </summary>
        public static void RebuildLinesWithMiter(List<LineElement> segments, string level, string side, MsdDrawingMode mode, int graphicGroup)
        {
            if (segments.Count == 0) return;

            List<Point3d> points = new List<Point3d> { segments[0].StartPoint };
            for (int i = 1; i < segments.Count; i++)
            {
                Point3d[] intersections = ExtendLine(segments[i - 1]).GetIntersectionPoints(ExtendLine(segments[i]), Program.microstation.Matrix3dIdentity());
                if (intersections.Length > 0)
                {
                    points.Add(intersections[0]);
                }
            }
            points.Add(segments[segments.Count - 1].EndPoint);

            AddElementToDrawing(Program.microstation.CreateLineElement1(null, points.ToArray()), level, side, graphicGroup, mode);
        }

        /// <summary>
        /// Puts the element on the level and draws it in the mode; in normal mode it is also added
        /// to the active model in the graphic group and tagged with the side's pay item data.
        /// </summary>
        public static void AddElementToDrawing(Element element, string level, string side, int graphicGroup, MsdDrawingMode mode)
        {
            element.Level = Levels.LevelFromName(level);
            element.Redraw(mode);

            if (mode == MsdDrawingMode.Normal)
            {
                Program.microstation.ActiveModelReference.AddElement(element);
                element.GraphicGroup = graphicGroup;
                element.Rewrite();
                new PayItemItemTypes(side).Attach(element);
            }
        }

        /// <summary>
        /// The lines and arcs of the complex string in path order, each its own element; line
        /// strings are split into their segments when splitLineStrings is set.
        /// </summary>
        public static List<Element> GetElementsFromComplexString(ComplexStringElement complexString, bool splitLineStrings)
        {
            List<Element> elements = new List<Element>();
            ElementEnumerator subElements = complexString.GetSubElements();
            subElements.Reset();
            while (subElements.MoveNext())
            {
                Element element = subElements.Current;
                if (element.IsLineElement() && splitLineStrings)
                {
                    elements.AddRange(LinesFromLineString(element.AsLineElement()));
                }
                else if (element.IsLineElement() || element.IsArcElement())
                {
                    elements.Add(element);
                }
            }
            return elements;
        }

        private static Point3d ProjectPoint(Element element, Point3d point)
        {
            if (element.IsArcElement())
                return element.AsArcElement().ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());
            return element.AsLineElement().ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());
        }

        private static Point3d StartPoint(Element element)
        {
            return element.IsArcElement() ? element.AsArcElement().StartPoint : element.AsLineElement().StartPoint;
        }

        private static Point3d EndPoint(Element element)
        {
            return element.IsArcElement() ? element.AsArcElement().EndPoint : element.AsLineElement().EndPoint;
        }

        private static Element FindClosestElementToPoint(Point3d point, List<Element> elements)
        {
            Element closest = null;
            double minimum = double.MaxValue;
            foreach (Element element in elements)
            {
                double distance = Program.microstation.Point3dDistance(ProjectPoint(element, point), point);
                if (distance < minimum)
                {
                    minimum = distance;
                    closest = element;
                }
            }
            return closest;
        }

        public static Element FindClosestElementToPoint(Point3d point, ComplexStringElement complexString)
        {
            return FindClosestElementToPoint(point, GetElementsFromComplexString(complexString, true));
        }

        /// <summary>
        /// A copy of the line or arc moved the distance sideways, lines parallel and arcs
        /// concentric, on the side of the offset point; the side is read from the list's element
        /// nearest the point, so every piece of one stripe falls on the same side. Not drawn.
        /// </summary>
        public static Element CreateElementAtOffset(Element element, List<Element> elements, Point3d offsetPoint, double distance)
        {
            Element nearest = FindClosestElementToPoint(offsetPoint, elements);
            Point3d foot = ProjectPoint(nearest, offsetPoint);
            Point3d left = nearest.IsArcElement() ? UnitVector(nearest.AsArcElement(), foot) : LeftNormal(StartPoint(nearest), EndPoint(nearest));
            Point3d toPoint = Program.microstation.Point3dSubtract(offsetPoint, foot);
            double scale = (left.X * toPoint.X + left.Y * toPoint.Y + left.Z * toPoint.Z) < 0 ? -distance : distance;

            if (element.IsArcElement())
            {
                ArcElement arc = element.AsArcElement();
                Point3d middle = arc.PointAtDistance(0.5 * arc.Length);
                return Program.microstation.CreateArcElement3(null,
                    Program.microstation.Point3dAddScaled(arc.StartPoint, UnitVector(arc, arc.StartPoint), scale),
                    Program.microstation.Point3dAddScaled(middle, UnitVector(arc, middle), scale),
                    Program.microstation.Point3dAddScaled(arc.EndPoint, UnitVector(arc, arc.EndPoint), scale));
            }

            LineElement line = element.AsLineElement();
            Point3d normal = LeftNormal(line.StartPoint, line.EndPoint);
            return Program.microstation.CreateLineElement2(null,
                Program.microstation.Point3dAddScaled(line.StartPoint, normal, scale),
                Program.microstation.Point3dAddScaled(line.EndPoint, normal, scale));
        }

        /// <summary>
        /// Joins consecutive offset pieces, two lines where their extensions cross and a line
        /// beside an arc at the arc's end, then draws each piece.
        /// </summary>
        public static void RebuildElementsWithMiter(List<Element> elements, string level, string side, MsdDrawingMode mode, int graphicGroup)
        {
            List<Element> pieces = new List<Element>(elements);
            for (int i = 1; i < pieces.Count; i++)
            {
                Element previous = pieces[i - 1];
                Element current = pieces[i];
                if (previous.IsLineElement() && current.IsLineElement())
                {
                    Point3d[] intersections = ExtendLine(previous.AsLineElement()).GetIntersectionPoints(ExtendLine(current.AsLineElement()), Program.microstation.Matrix3dIdentity());
                    if (intersections.Length > 0)
                    {
                        pieces[i - 1] = Program.microstation.CreateLineElement2(null, StartPoint(previous), intersections[0]);
                        pieces[i] = Program.microstation.CreateLineElement2(null, intersections[0], EndPoint(current));
                    }
                }
                else if (previous.IsLineElement())
                {
                    pieces[i - 1] = Program.microstation.CreateLineElement2(null, StartPoint(previous), StartPoint(current));
                }
                else if (current.IsLineElement())
                {
                    pieces[i] = Program.microstation.CreateLineElement2(null, EndPoint(previous), EndPoint(current));
                }
            }

            foreach (Element piece in pieces)
            {
                AddElementToDrawing(piece, level, side, graphicGroup, mode);
            }
        }

        /// <summary>
        /// The line's vertices from the segment nearest first to the segment nearest second, both
        /// ends included, in that order.
        /// </summary>
        public static Point3d[] GetLineVerticiesClosestToPoints(LineElement line, Point3d first, Point3d second)
        {
            Point3d[] vertices = line.GetVertices();
            List<LineElement> segments = LinesFromLineString(line);
            int firstIndex = ClosestSegmentIndex(segments, first);
            int secondIndex = ClosestSegmentIndex(segments, second);

            List<Point3d> result = new List<Point3d>();
            if (firstIndex <= secondIndex)
            {
                for (int i = firstIndex; i <= secondIndex + 1; i++) result.Add(vertices[i]);
            }
            else
            {
                for (int i = firstIndex + 1; i >= secondIndex; i--) result.Add(vertices[i]);
            }
            return result.ToArray();
        }

        public static Element GetElementByElementId(Bentley.DgnPlatformNET.ElementId id)
        {
            return Program.microstation.ActiveModelReference.GetElementByID64((long)id);
        }

        public static void HighlightElement(Bentley.DgnPlatformNET.Elements.Element element)
        {
            if (element == null) return;
            GetElementByElementId(element.ElementId).IsHighlighted = true;
        }

        public static void ClearHighlightElement(Bentley.DgnPlatformNET.Elements.Element element)
        {
            if (element == null) return;
            GetElementByElementId(element.ElementId).IsHighlighted = false;
        }

        public static void RemoveAllHighlightsFromDrawing()
        {
            foreach (Bentley.DgnPlatformNET.Elements.Element element in Program.ActiveDgnModel.GetGraphicElements())
            {
                ClearHighlightElement(element);
            }
        }
    }
}
