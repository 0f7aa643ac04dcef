/*
 * Lets the user pick two points beside an arc and draws stripes on the part of that arc between
 * them. Start turns off snap lock, shows prompts and starts dynamics. The first DataPoint only
 * stores its point; after that, Dynamics redraws a preview on each cursor move, and the second
 * DataPoint draws the final stripes and returns to the default command. Both paths go through
 * Draw, which projects each point onto the arc, puts the pair in order and builds a sub-arc around
 * the original center.
 */
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool {
    /// <summary>
    /// Class containing routines needed to graphically draw stripes along the selected arc
    /// </summary>
    public class StripeArcPlacement : IPrimitiveCommandEvents
    {
        private Point3d FirstPoint { get; set; }

        private bool FirstPointEntered { get; set; }

        /// <summary>
        /// Evaluated on each access from the shared separation_firstline, so Draw always works
        /// against that current element.
        /// </summary>
        private ArcElement ArcElement => Program.fdotpmt.separation_firstline.AsArcElement();

        /// <summary>
        /// Evaluated once when this command object is created, so every preview and the final Draw
        /// of one placement pass the same number.
        /// </summary>
        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();

        public void Keyin(string Keyin) {}

        public void DataPoint(ref Point3d point, View view)
        {
            // The first click only records the anchor; Draw returns early until this flag is set,
            // so dynamics draw nothing before it.
            if (FirstPointEntered == false)
            {
                FirstPoint = point;

                FirstPointEntered = true;

                Program.microstation.ShowPrompt("Select Second Point");

                return;
            }

            // The second click runs the same Draw used for previews, but in normal mode, and then
            // ends the command, so no second pair can begin.
            Draw(ref point, view, MsdDrawingMode.msdDrawingModeNormal);

            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Reset()
        {
            StripeUtility.ClearElementData();
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup() {}

        public void Dynamics(ref Point3d point, View view, MsdDrawingMode drawMode)
        {
            Draw(ref point, view, drawMode);
        }

        public void Start()
        {
            // Cleared here so that a restarted command needs a fresh first point.
            FirstPointEntered = false;

            Program.microstation.ActiveSettings.SnapLockEnabled = false;

            Program.microstation.ShowCommand("Draw Stripes");

            Program.microstation.ShowPrompt("Select First Point");

            Program.microstation.CommandState.StartDynamics();
        }

        private void Draw(ref Point3d point, View view, MsdDrawingMode drawMode)
        {
            if (FirstPointEntered == false)
            {
                return;
            }

            // Identical points would give a zero-span arc, so nothing is drawn.
            if (Program.microstation.Point3dEqual(FirstPoint, point))
            {
                return;
            }

            // Both picks are projected onto the arc so the endpoints of the sub-arc lie on the arc
            // itself.
            var r1Point = ArcElement.ProjectPointOnPerpendicular(FirstPoint, Program.microstation.Matrix3dIdentity());
            var r2Point = ArcElement.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

            // When the first projection lies farther along the arc than the second (its distance
            // to the start, less its distance to the end, grows along the arc), the two points are
            // swapped before the arc is built from center and endpoints.
            if (Program.microstation.Point3dDistance(r1Point, ArcElement.StartPoint) - Program.microstation.Point3dDistance(r1Point, ArcElement.EndPoint) >
                Program.microstation.Point3dDistance(r2Point, ArcElement.StartPoint) - Program.microstation.Point3dDistance(r2Point, ArcElement.EndPoint))
            {
                var r2 = r1Point;
                r1Point = r2Point;
                r2Point = r2;
            }

            // The piece is built from the original center, so it keeps the radius of the selected
            // arc.
            var arcElement =
                Program.microstation.CreateArcElement1(null, r1Point, ArcElement.CenterPoint, r2Point);

            // Points that project to the same spot give a zero-length arc, which is skipped.
            if (arcElement.Length == 0)
            {
                return;
            }

            // The raw first pick, not its projection, is passed on as the reference point.
            StripeUtility.DrawArcElementStripes(arcElement, FirstPoint, drawMode, GraphicGroup);
        }
    }
}
