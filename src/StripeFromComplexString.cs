/*
 * Trims the end pieces of a complex string by the user's start and end buffer distances, then
 * draws stripes along the resulting list. When point buffering is on, the first piece loses the
 * start buffer and the last piece loses the end buffer, and each trimmed piece is rebuilt as a new
 * arc or line. A buffer applies only when it is positive and shorter than the piece it trims;
 * otherwise that piece is left as it is. The list is then drawn in normal mode with a freshly
 * fetched graphic group number.
 */
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;

namespace PavementMarkingTool
{
    /// <summary>
    /// Class containing routines needed to place stripes from complex string
    /// </summary>
    public class StripeFromComplexString
    {
        private ComplexStringElement ComplexStringElement { get; set; }

        private Point3d Point { get; set; }

        public StripeFromComplexString(ComplexStringElement compexStringElement, Point3d point)
        {
            ComplexStringElement = compexStringElement;
            Point = point;
        }

        public void Draw()
        {
            // The list is read at index 0 and at Count - 1 below, so it must hold at least one
            // piece.
            var chains = ElementUtility.GetElementsFromComplexString(ComplexStringElement, true);

            if (Settings.Default.userPointBuffer)
            {
                var firstChainable = chains[0];
                var lastChainable = chains[chains.Count - 1];

                if (Settings.Default.userStripeStartBuffer > 0)
                {
                    // Any piece that is not an arc is handled as a line.
                    if (firstChainable.IsArcElement())
                    {
                        var firstArc = firstChainable.AsArcElement();

                        if (Settings.Default.userStripeStartBuffer < firstArc.Length)
                        {
                            //Adjust first chainable in complex string per buffer distance
                            var newStartPoint =
                                firstArc.PointAtDistance(Settings.Default.userStripeStartBuffer);
                            // The middle point sits halfway through the kept part. With length 100
                            // and buffer 20, the new start is at 20 and the middle point at 20 +
                            // 0.5 * 80 = 60.
                            var newPointAtDistance = firstArc.PointAtDistance(Settings.Default.userStripeStartBuffer +
                                                                              .5 *
                                                                              (firstArc.Length -
                                                                               Settings.Default
                                                                                   .userStripeStartBuffer));
                            var newEndPoint = firstArc.EndPoint;

                            // Three points taken from the original arc define the same circle, so
                            // the trimmed arc keeps its center and radius.
                            chains[0] = Program.microstation.CreateArcElement3(null, newStartPoint,
                                newPointAtDistance, newEndPoint);
                        }
                    }
                    else
                    {
                        var firstLine = firstChainable.AsLineElement();

                        if (Settings.Default.userStripeStartBuffer < firstLine.Length)
                        {
                            //Adjust first chainable in complex string per buffer distance
                            var newStartPoint =
                                firstLine.PointAtDistance(Settings.Default.userStripeStartBuffer);
                            var newEndPoint = firstLine.EndPoint;

                            chains[0] = Program.microstation.CreateLineElement2(null, newStartPoint,
                                newEndPoint);
                        }
                    }
                }

                // The end trim works on the last piece as the start trim left it.
                lastChainable = chains[chains.Count - 1];

                if (Settings.Default.userStripeEndBuffer > 0)
                {
                    if (lastChainable.IsArcElement())
                    {
                        var lastArc = lastChainable.AsArcElement();

                        if (Settings.Default.userStripeEndBuffer < lastArc.Length)
                        {
                            //Adjust last chainable in complex string per buffer distance
                            var newStartPoint = lastArc.StartPoint;
                            // With length 100 and an end buffer of 20, the kept part is 80 long,
                            // so the middle point is at 40 and the new end at 80.
                            var newPointAtDistance =
                                lastArc.PointAtDistance(
                                    .5 * (lastArc.Length - Settings.Default.userStripeEndBuffer));
                            var newEndPoint =
                                lastArc.PointAtDistance(lastArc.Length -
                                                        Settings.Default.userStripeEndBuffer);

                            chains[chains.Count - 1] = Program.microstation.CreateArcElement3(null,
                                newStartPoint, newPointAtDistance, newEndPoint);
                        }
                    }
                    else
                    {
                        var lastLine = lastChainable.AsLineElement();

                        if (Settings.Default.userStripeEndBuffer < lastLine.Length)
                        {
                            //Adjust last chainable in complex string per buffer distance
                            var newStartPoint = lastLine.StartPoint;
                            // With length 100 and an end buffer of 20, the new end is 80 along the
                            // line from the unchanged start point.
                            var newEndPoint =
                                lastLine.PointAtDistance(lastLine.Length -
                                                         Settings.Default.userStripeEndBuffer);

                            chains[chains.Count - 1] =
                                Program.microstation.CreateLineElement2(null, newStartPoint,
                                    newEndPoint);
                        }
                    }
                }
            }

            // When buffering is off, the untrimmed pieces are drawn as given.
            StripeUtility.DrawElementListStripes(chains, Point, MsdDrawingMode.msdDrawingModeNormal,
                Program.microstation.UpdateGraphicGroupNumber());
        }
    }
}
