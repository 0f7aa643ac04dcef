/*
 * Finds where a crossing line meets a given element. The constructor stores its inputs and calls
 * SetPoint, which picks a helper by the element type. The line, arc and line string helpers each
 * ask MicroStation for the intersections of InterceptElement with CrossLine and store them in
 * InterceptPoints. Complex elements are scanned sub-element by sub-element through those same
 * helpers. When at least one point comes back, Found is set and Point takes the first one;
 * otherwise Point keeps the value passed to the constructor.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Linq;
using static PavementMarkingTool.mainuserform;

namespace PavementMarkingTool
{
    public class Intercept
    {
        public Point3d Point { get; set; }
        public bool Found { get; set; }
        ElementType ElementType { get; set; }
        Point3d[] InterceptPoints { get; set; }
        Element Element { get; set; }
        LineElement CrossLine { get; set; }
        Element InterceptElement { get; set; }

        /// <summary>
        /// Points InterceptElement at each sub-element in turn so the shared helpers read it, and
        /// stops at the first one with at least one intersection; sub-elements of any other kind
        /// are skipped. With no hit, InterceptPoints holds the last helper's result, or null if no
        /// helper ran.
        /// </summary>
        private void SetInterceptPointFromLineComplex()
        {
            // This is a complex element that will need to be iterated through until you find the line or lines
            //  that we are dealing with
            var complexelements = Element.AsComplexElement().GetSubElements();
            complexelements.Reset();
            while (complexelements.MoveNext())
            {
                var complexSubElement = complexelements.Current;
                InterceptElement = complexSubElement;
                if (complexSubElement.IsLineElement())
                {
                    SetInterceptPointFromLine();
                    if (InterceptPoints.Count() > 0)
                        return;
                }
                else if (complexSubElement.IsArcElement())
                {
                    SetInterceptPointFromLineArc();
                    if (InterceptPoints.Count() > 0)
                        return;
                }
                else if (complexSubElement.IsComplexStringElement())
                {
                    SetInterceptPointFromLineString();
                    if (InterceptPoints.Count() > 0)
                        return;
                }
            }
        }

        private void SetInterceptPointFromLineArc()
        {
            var arc = InterceptElement.AsArcElement();
            var nullMatrix = Program.microstation.Matrix3dIdentity();
            InterceptPoints = arc.GetIntersectionPoints((Element)CrossLine, ref nullMatrix);
        }

        private void SetInterceptPointFromLineString()
        {
            var complexString = InterceptElement.AsComplexStringElement();
            var nullMatrix = Program.microstation.Matrix3dIdentity();
            InterceptPoints = complexString.GetIntersectionPoints((Element)CrossLine, ref nullMatrix);
        }

        private void SetInterceptPointFromLine()
        {
            var line = InterceptElement.AsLineElement();
            var nullMatrix = Program.microstation.Matrix3dIdentity();
            InterceptPoints = line.GetIntersectionPoints((Element)CrossLine, ref nullMatrix);
        }

        private void SetPoint()
        {
            // Cleared first so an element type that matches no branch leaves null, and the method
            // returns with Found still false.
            InterceptPoints = null;
            if (ElementType == ElementType.line)
            {
                SetInterceptPointFromLine();
            }
            else if (ElementType == ElementType.arc)
            {
                SetInterceptPointFromLineArc();
            }
            else if (ElementType == ElementType.linestring)
            {
                SetInterceptPointFromLineString();
            }
            else if (ElementType == ElementType.linecomplex)
            {
                SetInterceptPointFromLineComplex();
            }

            if (InterceptPoints == null) return;

            // Only the first returned point is kept, so a cross line meeting an arc twice still
            // yields a single Point.
            if (InterceptPoints.Count() > 0)
            {
                Found = true;
                Point = InterceptPoints[0];
            }
        }

        public Intercept(Element element, LineElement crossLine, Point3d point, ElementType elementType)
        {
            Element = element;
            CrossLine = crossLine;
            Point = point;
            ElementType = elementType;
            Found = false;

            // For complex elements InterceptElement is set per sub-element during the scan
            // instead.
            if (elementType != ElementType.linecomplex)
            {
                InterceptElement = Element;
            }

            SetPoint();
            
        }
    }
}
