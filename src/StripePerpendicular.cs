/*
 * Draws one stripe perpendicular to an element at a given point. The point is projected onto the
 * element. A line is then drawn along the direction from that foot toward the point, from the
 * start offset to the end offset measured from the foot. For a complex string the foot is taken on
 * the component that ElementUtility.FindClosestElementToPoint returns.
 */
using System;
using Bentley.MicroStation.InteropServices;

namespace PavementMarkingTool
{
    public class StripePerpendicular
    {
        private Bentley.Interop.MicroStationDGN.Element Element { get; set; }
        private Bentley.Interop.MicroStationDGN.Point3d Point { get; set; }

        public StripePerpendicular(Bentley.Interop.MicroStationDGN.Element element, Bentley.Interop.MicroStationDGN.Point3d point)
        {
            Element = element;
            Point = point;
        }

        /// <summary>
        /// Recomputed on each access. Lines and arcs project directly, and any other element is
        /// read as a complex string; a component of it that is not a line is read as an arc.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Point3d OriginPoint
        {
            get
            {
                var point = Point;

                if (Element.IsLineElement())
                {
                    return Element.AsLineElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
                }
                else if (Element.IsArcElement())
                {
                    return Element.AsArcElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
                }
                else
                {
                    var closestElement = ElementUtility.FindClosestElementToPoint(Point, Element.AsComplexStringElement());

                    if (closestElement.IsLineElement())
                    {
                        return closestElement.AsLineElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
                    }
                    else
                    {
                        return closestElement.AsArcElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
                    }
                }
            }
        }
        /// <summary>
        /// Points from the foot toward Point, so positive offsets land on Point's side of the
        /// element.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Point3d UnitVector()
        {
            var origin = OriginPoint;
            var point = Point;
            var difference = Program.microstation.Point3dSubtract(ref point, ref origin);

            return Program.microstation.Point3dNormalize(ref difference);
        }

        /// <summary>
        /// Read from the saved user settings on each access, so a changed setting applies to the
        /// next Draw.
        /// </summary>
        private double StartOffset
        {
            get 
            {
                return Properties.Settings.Default.userStripeSpacing00;
            }
        }

        private double EndOffset
        {
            get
            {
                return Properties.Settings.Default.userStripeEndOffset;
            }
        }

        /// <summary>
        /// Both ends lie on the same ray from the foot: with a start offset of 2 and an end offset
        /// of 10, the stripe runs from 2 to 10 units out. Each call takes a new graphic group
        /// number, and errors are logged rather than rethrown.
        /// </summary>
        public void Draw()
        {
            try
            {
                var unitVector = UnitVector();
                var startOrigin = OriginPoint;
                var startPoint = Program.microstation.Point3dAddScaled(ref startOrigin, ref unitVector, StartOffset);
                var endOrigin = OriginPoint;
                var endPoint = Program.microstation.Point3dAddScaled(ref endOrigin, ref unitVector, EndOffset);
                Bentley.Interop.MicroStationDGN.LineElement perpendiculerLineElement = Program.microstation.CreateLineElement2(null,
                                                   ref startPoint,
                                                   ref endPoint);

                StripeUtility.DrawFreeform(perpendiculerLineElement, Bentley.Interop.MicroStationDGN.MsdDrawingMode.MsdDrawingModeNormal, Program.microstation.UpdateGraphicGroupNumber());
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }
    }
}
