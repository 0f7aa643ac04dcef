/*
 * Draws stripes along a whole given arc in normal mode, with the given data point as reference and
 * a graphic group number fetched on each Draw call.
 */
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool {
    /// <summary>
    /// Class containing routines needed to place stripes from selected arc
    /// </summary>
    public class StripeFromArc
    {
        private ArcElement ArcElement { get; set; }

        private Point3d DataPoint { get; set; }

        public StripeFromArc(ArcElement arcElement, Point3d dataPoint)
        {
            ArcElement = arcElement;
            DataPoint = dataPoint;
        }

        public void Draw()
        {
            StripeUtility.DrawArcElementStripes(ArcElement, DataPoint, MsdDrawingMode.msdDrawingModeNormal,
                Program.microstation.UpdateGraphicGroupNumber());
        }
    }
}
