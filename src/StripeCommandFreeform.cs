/*
 * Builds a polyline from clicked points and draws stripes along it, previewing the next segment to
 * the cursor. Each DataPoint adds a point, and Dynamics rebuilds the route from the stored points
 * plus the cursor point before passing it to StripeUtility.DrawFreeform. Reset draws the stored
 * route in normal mode, clears shared stripe data and ends the command.
 */
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool {
    /// <summary>
    /// Class containing routines needed to graphically draw freeform stripes
    /// </summary>
    public class StripeCommandFreeform : IPrimitiveCommandEvents
    {
        /// <summary>
        /// Points picked so far; nothing here clears them, so one instance holds one route.
        /// </summary>
        private List<Point3d> Points = new List<Point3d>();

        private LineElement RouteLine { get; set; }

        public void Keyin(string Keyin) {}

        public void DataPoint(ref Point3d point, View view)
        {
            Points.Add(point);

            if (Points.Count > 0)
            {
                // RouteLine is set here, so Reset draws a route even if no Dynamics call followed
                // the click.
                RouteLine = Program.microstation.CreateLineElement1(null, new List<Point3d>(Points) { point }.ToArray());

                Program.microstation.ShowPrompt("Select Next Point");
            }
        }

        public void Reset()
        {
            // Normal mode draws only the stored points; the cursor point is not added.
            if (RouteLine != null) { DrawStripesOnRouteLine(MsdDrawingMode.msdDrawingModeNormal); }

            StripeUtility.ClearElementData();

            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup() {}

        public void Dynamics(ref Point3d point, View view, MsdDrawingMode drawMode)
        {
            DrawStripesOnRouteLine(drawMode, point);
        }

        public void Start()
        {
            Program.microstation.ActiveSettings.SnapLockEnabled = false;
            Program.microstation.ShowCommand("Draw Stripes Freeform");
            Program.microstation.ShowPrompt("Select First Point");
            Program.microstation.CommandState.StartDynamics();
        }

        private void DrawStripesOnRouteLine(MsdDrawingMode drawMode, Point3d point = new Point3d())
        {
            // Any failure while building or drawing is logged and not rethrown, so one bad preview
            // does not end the command.
            try
            {
                if (Points.Count == 0) { return; }

                var tempPoints = new List<Point3d>(Points);

                // Only preview modes add the cursor point; in normal mode the point is the default
                // Point3d and is left out.
                if (drawMode != MsdDrawingMode.msdDrawingModeNormal) { tempPoints.Add(point); }

                RouteLine = Program.microstation.CreateLineElement1(null, tempPoints.ToArray());

                StripeUtility.DrawFreeform(RouteLine, drawMode, GraphicGroup);
            }
            catch (Exception ex) { Program.LogEx(ex); }
        }

        /// <summary>
        /// Evaluated once per instance, so previews and the final route share one number.
        /// </summary>
        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();
    }
}
