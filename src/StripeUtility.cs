/*
 * Builds parallel pavement stripe geometry in MicroStation from a route line, an arc or a list of
 * elements. Each drawing method reads the stripe layers from Program.Stripe00 to Stripe05 and the
 * enabled stripes and spacings from user settings. Each one starts at a first offset from
 * InitialStripeSpacing and adds each enabled stripe's spacing in turn, so every enabled stripe
 * lies one step further out than the one before. Line routes are offset segment by segment to one
 * side and then joined with miters per stripe, while arcs are offset by moving three points. In a
 * non-normal draw mode, arc and line routes also show temporary jig lines from the route to the
 * first stripe's ends. The similarity helpers sample points from elements and compare them within
 * PointTolerance, and the boolean properties map setting strings to modes.
 */
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public static class StripeUtility
    {
        /// <summary>
        /// Distance, in the same units as the point coordinates, within which two sampled points
        /// count as equal in ArcElementsSimilar and ComplexElementsSimilar.
        /// </summary>
        private static double PointTolerance = 50;

        /// <summary>
        /// Samples an arc into a fixed list of 52 points: the start point, 50 points at distances
        /// 0, L/50, up to 49L/50, then the end point. For example, an arc of length 100 is sampled
        /// at 0, 2, and so on up to 98. The sample at distance 0 repeats the start point, and the
        /// end point appears only as the last entry.
        /// </summary>
        public static List<Point3d> GetPointsFromArcElement(ArcElement arcElement)
        {
            List<Point3d> pointList = new List<Point3d>();

            pointList.Add(arcElement.StartPoint);

            // The arc is converted to a B-spline curve element so that PointAtDistance can walk it
            // by length.
            var arcBCurve = new BsplineCurveClass();
            arcBCurve.FromElement(arcElement);
            var bCurve = Program.microstation.CreateBsplineCurveElement1(null, arcBCurve);

            var steps = 50;
            var step = bCurve.Length / steps;

            for (int i = 0; i < steps; i++)
            {
                pointList.Add(bCurve.PointAtDistance(step*i));
            }

            pointList.Add(arcElement.EndPoint);

            return pointList;
        }

        /// <summary>
        /// Stripes the route with freeForm set. The first stripe sits on the route itself because
        /// its initial spacing is 0, the rotation stays +1, and no jig lines are drawn. The default
        /// point passed here is never read on that path.
        /// </summary>
        public static void DrawFreeform(LineElement routeLine, MsdDrawingMode drawMode, int graphicGroup)
        {
            DrawLineElementStripes(routeLine, new Point3d(), drawMode, graphicGroup, true);
        }

        /// <summary>
        /// Returns +1 or -1 to pick the side an offset arc is built on. The point is projected onto
        /// the arc's perpendicular, and a normalized cross product is built from the projected
        /// point, the offset point and the arc's end point. The sign of its Z decides the result.
        /// </summary>
        private static double GetDirectionFactor(Point3d uv, ArcElement arcElement, Point3d point) 
        {
            var directionFactor = -1.0;
            var matrix = Program.microstation.Matrix3dIdentity();

            var projectedPoint = arcElement.ProjectPointOnPerpendicular2(point, matrix);

            var uvOfProjectedPoint = Program.microstation.Point3dCrossProduct3Points(projectedPoint, point, arcElement.EndPoint);
            var normal = Program.microstation.Point3dNormalize(uvOfProjectedPoint);

            // Taken together, the branches return +1 whenever normal.Z is negative and -1 when it
            // is positive or zero. uv.Y splits the cases, but each split for the same sign of Z
            // ends with the same value.
            if (uv.Y >= 0 && normal.Z > 0)
            {
                directionFactor = -1;
            }
            else if (uv.Y >= 0 && normal.Z < 0)
            {
                directionFactor = 1;
            }
            else if (uv.Y <= 0 && normal.Z < 0)
            {
                directionFactor = 1;
            }

            return directionFactor;
        }

        /// <summary>
        /// Builds one offset arc by moving the start point, the midpoint (at half the arc length)
        /// and the end point along the arc's unit vector at each of those points by directionFactor
        /// * scale. It then fits a three-point arc through them and adds it to the drawing under
        /// the given level and side tag.
        /// </summary>
        public static ArcElement DrawArcElementAtOffset(ArcElement arc, Point3d offsetPoint, double scale, string level, string side, MsdDrawingMode drawMode, int graphicGroup)
        {
            ArcElement offsetArc = null;
            try
            {
                var uv = ElementUtility.UnitVector(arc, arc.StartPoint);
                // The direction factor is computed once and reused for all three points, so the
                // start, middle and end all move to the same side.
                var directionFactor = GetDirectionFactor(uv, arc, offsetPoint);
                
                var newStartPoint = Program.microstation.Point3dAddScaled(arc.StartPoint, uv, directionFactor * scale);

                var halfwayPoint = arc.PointAtDistance(arc.Length * 0.5);
                uv = ElementUtility.UnitVector(arc, halfwayPoint);
                var newHalfwayPoint = Program.microstation.Point3dAddScaled(halfwayPoint, uv, directionFactor * scale);

                uv = ElementUtility.UnitVector(arc, arc.EndPoint);
                var newEndPoint = Program.microstation.Point3dAddScaled(arc.EndPoint, uv, directionFactor * scale);
                offsetArc = Program.microstation.CreateArcElement3(null, newStartPoint, newHalfwayPoint, newEndPoint);
                ElementUtility.AddElementToDrawing(offsetArc, level, side, graphicGroup, drawMode);
            }
            catch (System.Exception ex)
            {
                // When the failure happens before the arc is created, the method logs the error
                // and returns null, and callers must handle that.
                Program.LogEx(ex);
            }

            return offsetArc;
        }

        /// <summary>
        /// Draws stripe00 and every enabled stripe 01 to 05 as offset arcs, each one spacing
        /// further out than the last. In a non-normal draw mode it also shows jig lines from the
        /// arc to the ends of stripe00. Any exception is logged rather than thrown.
        /// </summary>
        public static void DrawArcElementStripes(ArcElement arcElement, Point3d offsetPoint, MsdDrawingMode drawMode, int graphicGroup)
        {
            try
            {
                // A stripe without a configured pay item gets an empty layer name rather than
                // failing here.
                var layer00 = Program.Stripe00 == null ? string.Empty : Program.Stripe00.PavementPayItem.attributes.Layer;
                var layer01 = Program.Stripe01 == null ? string.Empty : Program.Stripe01.PavementPayItem.attributes.Layer;
                var layer02 = Program.Stripe02 == null ? string.Empty : Program.Stripe02.PavementPayItem.attributes.Layer;
                var layer03 = Program.Stripe03 == null ? string.Empty : Program.Stripe03.PavementPayItem.attributes.Layer;
                var layer04 = Program.Stripe04 == null ? string.Empty : Program.Stripe04.PavementPayItem.attributes.Layer;
                var layer05 = Program.Stripe05 == null ? string.Empty : Program.Stripe05.PavementPayItem.attributes.Layer;

                // Example: with Outside justification, stripes 00 to 02 enabled and spacings 4, 6
                // and 8, the stripes land at 18, 24 and 32. With Center justification they land at
                // 11, 17 and 25, and with Inside at 4, 10 and 18.
                var spacing = InitialStripeSpacing(false);
                var stripeElement00 = DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer00, "stripe00", drawMode, graphicGroup);

                if (Properties.Settings.Default.userStripe01)
                {
                    // Stripe01 always adds its own spacing; only stripes 02 to 05 switch to
                    // userStripeSpacing00 when all distances are set equal.
                    spacing += Properties.Settings.Default.userStripeSpacing01;
                    DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer01, "stripe01", drawMode, graphicGroup);
                }

                if (Properties.Settings.Default.userStripe02)
                {
                    spacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing02;
                    DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer02, "stripe02", drawMode, graphicGroup);
                }

                if (Properties.Settings.Default.userStripe03)
                {
                    spacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing03;
                    DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer03, "stripe03", drawMode, graphicGroup);
                }

                if (Properties.Settings.Default.userStripe04)
                {
                    spacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing04;
                    DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer04, "stripe04", drawMode, graphicGroup);
                }

                if (Properties.Settings.Default.userStripe05)
                {
                    spacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing05;
                    DrawArcElementAtOffset(arcElement, offsetPoint, spacing, layer05, "stripe05", drawMode, graphicGroup);
                }

                // If stripe00 could not be built, stripeElement00 is null, so reading EndPoint
                // throws into the catch below and the error is logged.
                if (drawMode != MsdDrawingMode.msdDrawingModeNormal)
                {
                    var point = stripeElement00.EndPoint;
                    DrawJigLine(arcElement.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point);

                    point = stripeElement00.StartPoint;
                    DrawJigLine(arcElement.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point);
                }
            }
            catch(System.Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Returns the segment's unit direction rotated by rotationDirection * 90 degrees about Z.
        /// For example, segment (0,0)-&gt;(10,0) gives (0,1) for +1 and (0,-1) for -1.
        /// </summary>
        private static Point3d PerpendicularUnitVector(LineElement segment, double rotationDirection)
        {
            Point3d result;
            // The rotation is applied to a new copy of the line, so the caller's segment keeps its
            // position.
            var lineElem = Program.microstation.CreateLineElement2(null, segment.StartPoint, segment.EndPoint);

            // rotate the segment 90 degrees about the start point
            result = lineElem.StartPoint;
            var transform = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(
                Program.microstation.Matrix3dFromVectorAndRotationAngle(
                    Program.microstation.Point3dFromXYZ(0, 0, 1), rotationDirection * 0.5 * System.Math.PI), result);
            lineElem.Transform(transform);

            // the result vector is the segment vector
            var lineStart = lineElem.StartPoint;
            var lineEnd = lineElem.EndPoint;
            var resultVector = Program.microstation.Point3dSubtract(lineEnd, lineStart);
            result = Program.microstation.Point3dNormalize(resultVector);
            return result;
        }

        /// <summary>
        /// Places one copy of the segment spacing away on the side chosen by rotationDirection;
        /// ElementUtility.CreateLineAtOffset builds the line on the given level.
        /// </summary>
        private static LineElement OffsetSegment(LineElement segment, double spacing, string level, double rotationDirection)
        {
            var perpendicularVector = PerpendicularUnitVector(segment, rotationDirection);

            // create a new segment at the offset
            return ElementUtility.CreateLineAtOffset(segment, perpendicularVector, spacing, level);
        }
        /// <summary>
        /// Picks the side the stripes fall on from the turn from the segment direction to the
        /// direction from the line to the offset point: it returns +1 when the z of their cross
        /// product is positive (the point is left of the segment), otherwise -1. For example,
        /// segment direction (1,0) with point direction (0,1) turns left, so it returns +1 and the
        /// perpendicular is rotated +90 degrees to (0,1).
        /// </summary>
        private static double GetRotationDirection(LineElement segment, Point3d offsetPoint)
        {
            double rotationDirection = -1.0;

            // create a vector for the line segment - the reference line
            var vectorStart = segment.StartPoint;
            var vectorEnd = segment.EndPoint;
            var vectorResult = Program.microstation.Point3dSubtract(vectorEnd, vectorStart);
            var normalVectorResult = Program.microstation.Point3dNormalize(vectorResult);

            var normalVectorForPointFromLineStart = ElementUtility.UnitVectorFromLineToPoint(segment, offsetPoint);

            // Determine the rotation direction 
            if (Program.microstation.Point3dCrossProduct(normalVectorResult, normalVectorForPointFromLineStart).Z > 0)
            {
                rotationDirection = 1;
            }
            return rotationDirection;
        }

        /// <summary>
        /// Offsets each segment of the route line string once per enabled stripe and collects the
        /// pieces in one list per stripe. Each list is then rebuilt into a mitered line under that
        /// stripe's layer and side tag. A null route returns at once, and exceptions are logged
        /// rather than thrown.
        /// </summary>
        public static void DrawLineElementStripes(LineElement routeLine, Point3d offsetPoint, MsdDrawingMode drawMode, int graphicGroup, bool freeForm = false)
        {
            try
            {
                if (routeLine == null)
                {
                    return;
                }

                var layer00 = Program.Stripe00 == null ? string.Empty : Program.Stripe00.PavementPayItem.attributes.Layer;
                var layer01 = Program.Stripe01 == null ? string.Empty : Program.Stripe01.PavementPayItem.attributes.Layer;
                var layer02 = Program.Stripe02 == null ? string.Empty : Program.Stripe02.PavementPayItem.attributes.Layer;
                var layer03 = Program.Stripe03 == null ? string.Empty : Program.Stripe03.PavementPayItem.attributes.Layer;
                var layer04 = Program.Stripe04 == null ? string.Empty : Program.Stripe04.PavementPayItem.attributes.Layer;
                var layer05 = Program.Stripe05 == null ? string.Empty : Program.Stripe05.PavementPayItem.attributes.Layer;

                var segments = ElementUtility.LinesFromLineString(routeLine);

                List<LineElement> stripeSegments00 = new List<LineElement>();
                List<LineElement> stripeSegments01 = new List<LineElement>();
                List<LineElement> stripeSegments02 = new List<LineElement>();
                List<LineElement> stripeSegments03 = new List<LineElement>();
                List<LineElement> stripeSegments04 = new List<LineElement>();
                List<LineElement> stripeSegments05 = new List<LineElement>();

                // The side is decided once, from the segment closest to the offset point, and
                // applied to every segment, so all offsets fall on the same side of the whole
                // route.
                double rotationDirection = 1;
                if (!freeForm)
                {
                    var closestLine = ElementUtility.FindClosestLineToPoint(routeLine, offsetPoint);
                    rotationDirection = GetRotationDirection(closestLine, offsetPoint);
                }

                var spacing = InitialStripeSpacing(freeForm);
                
                foreach (var segment in segments)
                {
                    LineElement offsetSegment = null;
                    // The spacing restarts for each segment, so a given stripe has the same offset
                    // along every segment.
                    var segmentSpacing = spacing;

                    offsetSegment = OffsetSegment(segment, segmentSpacing, layer00, rotationDirection);
                    stripeSegments00.Add(offsetSegment);

                    if (Properties.Settings.Default.userStripe01)
                    {
                        segmentSpacing += Properties.Settings.Default.userStripeSpacing01;
                        offsetSegment = OffsetSegment(segment, segmentSpacing, layer01, rotationDirection);
                        stripeSegments01.Add(offsetSegment);
                    }
                    if (Properties.Settings.Default.userStripe02)
                    {
                        segmentSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing02;
                        offsetSegment = OffsetSegment(segment, segmentSpacing, layer02, rotationDirection);
                        stripeSegments02.Add(offsetSegment);
                    }
                    if (Properties.Settings.Default.userStripe03)
                    {
                        segmentSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing03;
                        offsetSegment = OffsetSegment(segment, segmentSpacing, layer03, rotationDirection);
                        stripeSegments03.Add(offsetSegment);
                    }
                    if (Properties.Settings.Default.userStripe04)
                    {
                        segmentSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing04;
                        offsetSegment = OffsetSegment(segment, segmentSpacing, layer04, rotationDirection);
                        stripeSegments04.Add(offsetSegment);
                    }
                    if (Properties.Settings.Default.userStripe05)
                    {
                        segmentSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing05;
                        offsetSegment = OffsetSegment(segment, segmentSpacing, layer05, rotationDirection);
                        stripeSegments05.Add(offsetSegment);
                    }
                }

                // All six lists are passed on; a disabled stripe passes an empty list.
                ElementUtility.RebuildLinesWithMiter(stripeSegments00, layer00, "stripe00", drawMode, graphicGroup);
                ElementUtility.RebuildLinesWithMiter(stripeSegments01, layer01, "stripe01", drawMode, graphicGroup);
                ElementUtility.RebuildLinesWithMiter(stripeSegments02, layer02, "stripe02", drawMode, graphicGroup);
                ElementUtility.RebuildLinesWithMiter(stripeSegments03, layer03, "stripe03", drawMode, graphicGroup);
                ElementUtility.RebuildLinesWithMiter(stripeSegments04, layer04, "stripe04", drawMode, graphicGroup);
                ElementUtility.RebuildLinesWithMiter(stripeSegments05, layer05, "stripe05", drawMode, graphicGroup);

                // The jig lines run from the route to the start of the first stripe piece and to
                // the end of the last one. The count check keeps indexing safe when the route has
                // no segments.
                if (!freeForm && drawMode != MsdDrawingMode.msdDrawingModeNormal && stripeSegments00.Count > 0)
                {
                    var point = stripeSegments00[0].StartPoint;
                    DrawJigLine(routeLine.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point);

                    point = stripeSegments00[stripeSegments00.Count - 1].EndPoint;
                    DrawJigLine(routeLine.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point);
                }
            }
            catch(System.Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Offsets every element in the list per enabled stripe through
        /// ElementUtility.CreateElementAtOffset and then rebuilds each stripe list with miters.
        /// There is no try/catch here, so exceptions reach the caller, and no jig lines are drawn.
        /// </summary>
        public static void DrawElementListStripes(List<Element> elementList, Point3d offsetPoint, MsdDrawingMode drawMode, int graphicGroup)
        {
            List<Element> stripeElement00List = new List<Element>();
            List<Element> stripeElement01List = new List<Element>();
            List<Element> stripeElement02List = new List<Element>();
            List<Element> stripeElement03List = new List<Element>();
            List<Element> stripeElement04List = new List<Element>();
            List<Element> stripeElement05List = new List<Element>();

            var spacing = InitialStripeSpacing(false);
            
            foreach (Element element in elementList)
            {
                var lineSpacing = spacing;

                // The whole element list and the offset point go in with each element, leaving the
                // choice of side to CreateElementAtOffset.
                var offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                stripeElement00List.Add(offsetElement);
                if (Properties.Settings.Default.userStripe01)
                {
                    lineSpacing += Properties.Settings.Default.userStripeSpacing01;
                    offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                    stripeElement01List.Add(offsetElement);
                }
                if (Properties.Settings.Default.userStripe02)
                {
                    lineSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing02;
                    offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                    stripeElement02List.Add(offsetElement);
                }
                if (Properties.Settings.Default.userStripe03)
                {
                    lineSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing03;
                    offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                    stripeElement03List.Add(offsetElement);
                }
                if (Properties.Settings.Default.userStripe04)
                {
                    lineSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing04;
                    offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                    stripeElement04List.Add(offsetElement);
                }
                if (Properties.Settings.Default.userStripe05)
                {
                    lineSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing05;
                    offsetElement = ElementUtility.CreateElementAtOffset(element, elementList, offsetPoint, lineSpacing);
                    stripeElement05List.Add(offsetElement);
                }
            }

            // Layers are read only after all offsets are built, because they are needed only for
            // the rebuild calls.
            var layer00 = Program.Stripe00 == null ? string.Empty : Program.Stripe00.PavementPayItem.attributes.Layer;
            var layer01 = Program.Stripe01 == null ? string.Empty : Program.Stripe01.PavementPayItem.attributes.Layer;
            var layer02 = Program.Stripe02 == null ? string.Empty : Program.Stripe02.PavementPayItem.attributes.Layer;
            var layer03 = Program.Stripe03 == null ? string.Empty : Program.Stripe03.PavementPayItem.attributes.Layer;
            var layer04 = Program.Stripe04 == null ? string.Empty : Program.Stripe04.PavementPayItem.attributes.Layer;
            var layer05 = Program.Stripe05 == null ? string.Empty : Program.Stripe05.PavementPayItem.attributes.Layer;
            
            ElementUtility.RebuildElementsWithMiter(stripeElement00List, layer00, "stripe00", drawMode, graphicGroup);
            ElementUtility.RebuildElementsWithMiter(stripeElement01List, layer01, "stripe01", drawMode, graphicGroup);
            ElementUtility.RebuildElementsWithMiter(stripeElement02List, layer02, "stripe02", drawMode, graphicGroup);
            ElementUtility.RebuildElementsWithMiter(stripeElement03List, layer03, "stripe03", drawMode, graphicGroup);
            ElementUtility.RebuildElementsWithMiter(stripeElement04List, layer04, "stripe04", drawMode, graphicGroup);
            ElementUtility.RebuildElementsWithMiter(stripeElement05List, layer05, "stripe05", drawMode, graphicGroup);
        }

        /// <summary>
        /// The guide line is never added to the model here; it is only redrawn in temporary mode,
        /// using colour index 3.
        /// </summary>
        public static void DrawJigLine(Point3d startPoint, Point3d endPoint)
        {
            LineElement jigLine = Program.microstation.CreateLineElement2(null, startPoint, endPoint);
            jigLine.Color = 3;
            jigLine.Redraw(MsdDrawingMode.msdDrawingModeTemporary);
        }

        /// <summary>
        /// Treats two lines as colinear when their directions differ by at most 0.1 radian from
        /// parallel or anti-parallel. Only direction is compared, so parallel lines at any distance
        /// apart also return true.
        /// </summary>
        public static bool LineElementsAreColinear(LineElement firstLine, LineElement secondLine)
        {
            // calculate vectors for both elements
            var startOne = firstLine.StartPoint;
            var endOne = firstLine.EndPoint;

            var startTwo = secondLine.StartPoint;
            var endTwo = secondLine.EndPoint;

            var vectorOne = Program.microstation.Vector3dFromPoint3d(
                Program.microstation.Point3dSubtract(startOne, endOne));
            var vectorTwo = Program.microstation.Vector3dFromPoint3d(
                Program.microstation.Point3dSubtract(startTwo, endTwo));

            // determine the angle between the vectors
            var angleBetweenVectors = Program.microstation.Vector3dAngleBetweenVectors(vectorOne, vectorTwo);

            // determine if the segments are closely co-hinged
            if (System.Math.Abs(angleBetweenVectors - System.Math.PI) <= 0.1 || System.Math.Abs(angleBetweenVectors) <= 0.1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares two arcs point by point over their 52 samples, in order, within PointTolerance.
        /// The same arc traced in the opposite direction matches only if its mirrored samples
        /// happen to fall within tolerance.
        /// </summary>
        public static bool ArcElementsSimilar(ArcElement firstArc, ArcElement secondArc)
        {
            var firstPointList = StripeUtility.GetPointsFromArcElement(firstArc);
            var secondPointList = StripeUtility.GetPointsFromArcElement(secondArc);

            // Both lists always hold 52 points, so for arcs this check never fails.
            if (firstPointList.Count != secondPointList.Count)
            {
                return false;
            }

            for (int i = 0; i < firstPointList.Count; i++)
            {
                var firstPoint = firstPointList[i];
                var secondPoint = secondPointList[i];

                if (!Program.microstation.Point3dEqualTolerance(firstPoint, secondPoint, PointTolerance))
                {
                    return false;
                }
            }
            return true;
        }

        public static List<Point3d> GetPointsFromLineElement(LineElement lineElement)
        {
            return new List<Point3d> { lineElement.StartPoint, lineElement.EndPoint };
        }

        /// <summary>
        /// Concatenates sample points of the sub-elements in their order: 2 per line and 52 per
        /// arc. Sub-elements of any other type add nothing.
        /// </summary>
        public static List<Point3d> GetPointsFromComplexStringElement(ComplexStringElement complexStringElement)
        {
            List<Point3d> pointList = new List<Point3d>();

            var subElements = complexStringElement.GetSubElements();
            subElements.Reset();
            while (subElements.MoveNext())
            {
                if (subElements.Current.IsLineElement())
                {
                    pointList.AddRange(GetPointsFromLineElement(subElements.Current.AsLineElement()));
                }
                else if (subElements.Current.IsArcElement())
                {
                    pointList.AddRange(GetPointsFromArcElement(subElements.Current.AsArcElement()));
                }
            }

            return pointList;
        }

        /// <summary>
        /// Point counts differ whenever the line and arc make-up differs. For example, a line plus
        /// an arc gives 54 points but two lines give 4, so the result is false before any
        /// coordinates are compared.
        /// </summary>
        public static bool ComplexElementsSimilar(ComplexStringElement firstComplexElement, ComplexStringElement secondComplexElement)
        {
            var firstPointList = GetPointsFromComplexStringElement(firstComplexElement);
            var secondPointList = GetPointsFromComplexStringElement(secondComplexElement);

            if(firstPointList.Count != secondPointList.Count)
            {
                return false;
            }

            for (int i = 0; i < firstPointList.Count; i++)
            {
                var firstPoint = firstPointList[i];
                var secondPoint = secondPointList[i];

                if (!Program.microstation.Point3dEqualTolerance(firstPoint, secondPoint, PointTolerance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Dispatches by element type. Elements of different types, or of types other than line,
        /// arc and complex string, always return false.
        /// </summary>
        public static bool ElementsAreColinear(Element firstElement, Element secondElement)
        {
            if (firstElement.Type == secondElement.Type)
            {
                if (firstElement.Type == MsdElementType.msdElementTypeLine)
                {
                    return LineElementsAreColinear(firstElement.AsLineElement(), secondElement.AsLineElement());
                }
                else if (firstElement.Type == MsdElementType.msdElementTypeArc)
                {
                    return ArcElementsSimilar(firstElement.AsArcElement(), secondElement.AsArcElement());
                }
                else if (firstElement.Type == MsdElementType.msdElementTypeComplexString)
                {
                    return ComplexElementsSimilar(firstElement.AsComplexStringElement(), secondElement.AsComplexStringElement());
                }
            }
            return false;
        }

        /// <summary>
        /// Each mode property is an exact, case-sensitive match of the stored setting string.
        /// </summary>
        public static bool SeparationMethodDynamicPlacement
        {
            get
            {
                return Properties.Settings.Default.userSeparationMode == "Dynamic Placement";
            }
        }

        public static bool DivergeMethodDynamicPlacement
        {
            get
            {
                return Properties.Settings.Default.userDivergeMode == "Dynamic Placement";
            }
        }

        /// <summary>
        /// The four striping-method properties test distinct strings, so at most one is true; a
        /// stored value matching none leaves all four false.
        /// </summary>
        public static bool StripingMethodElementPoints
        {
            get
            {
                return Properties.Settings.Default.userStripingMethod == "Element Points";
            }
        }

        public static bool StripingMethodDynamicPlacement
        {
            get
            {
                return Properties.Settings.Default.userStripingMethod == "Dynamic Placement";
            }
        }

        public static bool StripingMethodFreeform
        {
            get
            {
                return Properties.Settings.Default.userStripingMethod == "Freeform";
            }
        }

        public static bool StripingMethodDrawPerpendicular
        {
            get
            {
                return Properties.Settings.Default.userStripingMethod == "Draw Perpendicular";
            }
        }

        /// <summary>
        /// A justification value that is none of the three strings behaves like Outside in
        /// InitialStripeSpacing, which checks only Inside and Center.
        /// </summary>
        public static bool JustificationCenter
        {
            get
            {
                return Properties.Settings.Default.userJustification == "Center";
            }
        }

        public static bool JustificationInside
        {
            get
            {
                return Properties.Settings.Default.userJustification == "Inside";
            }
        }

        public static bool JustificationOutside
        {
            get
            {
                return Properties.Settings.Default.userJustification == "Outside";
            }
        }

        /// <summary>
        /// Clears the stored stripe element id and the start and end points in the settings object;
        /// Save is not called here.
        /// </summary>
        public static void ClearElementData()
        {
            Properties.Settings.Default.userStripeElementId = string.Empty;
            Properties.Settings.Default.userStripeStartPoint = string.Empty;
            Properties.Settings.Default.userStripeEndPoint = string.Empty;
        }

        /// <summary>
        /// Gives the offset of the first stripe. Freeform returns 0 and Inside returns
        /// userStripeSpacing00. Otherwise the method sums spacing00 and the spacing of each enabled
        /// stripe using the same rules as the drawing loops. Center returns the average of
        /// spacing00 and that total, and any other justification returns the total itself.
        /// </summary>
        private static double InitialStripeSpacing(bool noInitialStripeSpacing)
        {
            if (noInitialStripeSpacing)
            {
                return 0;
            }

            if (JustificationInside)
            {
                return Properties.Settings.Default.userStripeSpacing00;
            }

            var totalSpacing = Properties.Settings.Default.userStripeSpacing00;
            if (Properties.Settings.Default.userStripe01)
            {
                totalSpacing += Properties.Settings.Default.userStripeSpacing01;
            }
            if (Properties.Settings.Default.userStripe02)
            {
                totalSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing02;
            }
            if (Properties.Settings.Default.userStripe03)
            {
                totalSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing03;
            }
            if (Properties.Settings.Default.userStripe04)
            {
                totalSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing04;
            }
            if (Properties.Settings.Default.userStripe05)
            {
                totalSpacing += Properties.Settings.Default.userMakeAllDistancesEqual ? Properties.Settings.Default.userStripeSpacing00 : Properties.Settings.Default.userStripeSpacing05;
            }

            // Example: with spacing00 = 4 and a total of 18, Center returns (4 + 18) / 2 = 11.
            if (JustificationCenter)
            {
                return (Properties.Settings.Default.userStripeSpacing00 + totalSpacing) / 2;
            }

            return totalSpacing;
        }
    }
}
