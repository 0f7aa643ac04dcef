/*
 * Draws stripes along a line string, optionally moving its first and last vertices inward by the
 * user's start and end buffers. The first and last segments, taken from
 * ElementUtility.LinesFromLineString, set how far each end can move. A buffer applies only when it
 * is positive and shorter than its segment, and only the two end vertices change, so inner
 * vertices stay where they are. Drawing uses the same StripeUtility call as single lines, and
 * exceptions are logged.
 */
using System;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;

namespace PavementMarkingTool
{
    /// <summary>
    /// Class containing routines needed to place stripes between line string points
    /// </summary>
    public class StripeFromLineString
    {
        private LineElement LineString { get; set; }

        private Point3d Point { get; set; }

        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();

        public StripeFromLineString(LineElement line, Point3d point)
        {
            LineString = line;
            Point = point;
        }

        public void Draw()
        {
            try
            {
                var lineElement = LineString;
                // The segments are read at 0 and at Count - 1 before any buffer check, so an empty
                // result would make these reads fail before anything is drawn.
                var elementLines = ElementUtility.LinesFromLineString(LineString);
                var firstLine = elementLines[0];
                var lastLine = elementLines[elementLines.Count - 1];

                if (Settings.Default.userPointBuffer)
                {
                    if (Settings.Default.userStripeStartBuffer > 0 || Settings.Default.userStripeEndBuffer > 0)
                    {
                        var lineStringVertices = LineString.GetVertices();

                        //Adjust first shape in line string per buffer distance
                        if (Settings.Default.userStripeStartBuffer > 0 &&
                            Settings.Default.userStripeStartBuffer < firstLine.Length)
                        {
                            var newStartPoint =
                                firstLine.PointAtDistance(Settings.Default.userStripeStartBuffer);
                            // If the first segment is 12 long and the start buffer is 5, vertex 0
                            // moves five units toward vertex 1; a buffer of 12 or more leaves it
                            // unchanged.
                            lineStringVertices[0] = newStartPoint;
                        }

                        if (Settings.Default.userStripeEndBuffer > 0 &&
                            Settings.Default.userStripeEndBuffer < lastLine.Length)
                        {
                            var newEndPoint =
                                lastLine.PointAtDistance(lastLine.Length - Settings.Default.userStripeEndBuffer);
                            // The last vertex moves back to Length - buffer along the last
                            // segment, measured from that segment's start; for example, 30 - 8 =
                            // 22.
                            lineStringVertices[lineStringVertices.Length - 1] = newEndPoint;
                        }

                        // The line that is drawn is rebuilt from the edited vertex array rather
                        // than taken from LineString itself.
                        lineElement = Program.microstation.CreateLineElement1(null, lineStringVertices);
                    }
                }

                StripeUtility.DrawLineElementStripes(lineElement, Point, MsdDrawingMode.msdDrawingModeNormal,
                    GraphicGroup, false);
            }
            catch (Exception ex) { Program.LogEx(ex); }
        }
    }
}
