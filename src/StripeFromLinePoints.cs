/*
 * Draws stripes along a single line. When point buffering is on and the start and end buffers
 * together are shorter than the line, the line is first shortened at both ends. Errors are logged
 * and not rethrown.
 */
using System;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;

namespace PavementMarkingTool
{
    /// <summary>
    /// Class containing routines needed to place stripes between line points
    /// </summary>
    public class StripeFromLinePoints
    {
        private LineElement LineElement { get; set; }

        private Point3d Point { get; set; }

        /// <summary>
        /// Evaluated once when the object is created.
        /// </summary>
        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();

        public StripeFromLinePoints(LineElement line, Point3d point)
        {
            LineElement = line;
            Point = point;
        }

        private bool BuffersLessThanLength
            => Settings.Default.userStripeStartBuffer + Settings.Default.userStripeEndBuffer < LineElement.Length;

        public void Draw()
        {
            try
            {
                var lineElement = LineElement;

                if (BuffersLessThanLength && Settings.Default.userPointBuffer)
                {
                    var startPoint = LineElement.PointAtDistance(Settings.Default.userStripeStartBuffer);
                    // With those numbers, the kept segment runs from 10 to 50 - 15 = 35 along the
                    // line.
                    var endPoint = LineElement.PointAtDistance(LineElement.Length -
                                                               Settings.Default.userStripeEndBuffer);

                    lineElement = Program.microstation.CreateLineElement2(null, startPoint, endPoint);
                }

                StripeUtility.DrawLineElementStripes(lineElement, Point, MsdDrawingMode.msdDrawingModeNormal,
                    GraphicGroup, false);
            }
            catch (Exception ex) { Program.LogEx(ex); }
        }
    }
}
