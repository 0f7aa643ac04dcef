/*
 * Lets the user draw stripes along the part of a line element between two data points. The first
 * click is stored. Each later cursor move rebuilds a line from the vertices between the points,
 * with its ends moved to the points' perpendicular feet. The second click draws that line in
 * normal mode and returns to the default command.
 */
using System;
using Bentley.MicroStation.InteropServices;
using Bentley.DgnPlatformNET;
using System.Windows.Controls;

namespace PavementMarkingTool
{
    public class StripeLinePlacement : Bentley.Interop.MicroStationDGN.IPrimitiveCommandEvents
    {
        private Bentley.Interop.MicroStationDGN.Point3d FirstPoint;
        private bool FirstPointEntered;
        /// <summary>
        /// Set once at construction, so dynamics and the final draw of this instance use one
        /// graphic group number.
        /// </summary>
        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();
        /// <summary>
        /// Re-read from separation_firstline on every access, including the three reads inside each
        /// Draw call.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.LineElement LineElement => Program.fdotpmt.separation_firstline.AsLineElement();

        public void Keyin(string Keyin)
        {

        }

        public void DataPoint(ref Bentley.Interop.MicroStationDGN.Point3d point, Bentley.Interop.MicroStationDGN.View view)
        {
            if (!FirstPointEntered)
            {
                FirstPoint = point;
                FirstPointEntered = true;
                Program.microstation.ShowPrompt("Select Second Point");
                return;
            }

            Draw(ref point, view, Bentley.Interop.MicroStationDGN.MsdDrawingMode.MsdDrawingModeNormal);
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Reset()
        {
            StripeUtility.ClearElementData();
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
          
        }

        public void Dynamics(ref Bentley.Interop.MicroStationDGN.Point3d point, Bentley.Interop.MicroStationDGN.View view, Bentley.Interop.MicroStationDGN.MsdDrawingMode drawMode)
        {
            Draw(ref point, view, drawMode);
        }
        
        public void Start()
        {
            FirstPointEntered = false;
            Program.microstation.ActiveSettings.SnapLockEnabled = false;

            Program.microstation.ShowCommand("Draw Stripes");
            Program.microstation.ShowPrompt("Select First Point");
            Program.microstation.CommandState.StartDynamics();
        }

        private void Draw(ref Bentley.Interop.MicroStationDGN.Point3d point, Bentley.Interop.MicroStationDGN.View view, Bentley.Interop.MicroStationDGN.MsdDrawingMode drawMode)
        {
            if (!FirstPointEntered)
            {
                return;
            }

            // A cursor resting exactly on the first point would give a zero-length stripe, so
            // nothing is built.
            if (Program.microstation.Point3dEqual(ref FirstPoint, ref point))
            {
                return;
            }

            try
            {
                Bentley.Interop.MicroStationDGN.LineElement newElement = null;
                var verticies = ElementUtility.GetLineVerticiesClosestToPoints(LineElement, FirstPoint, point);

                if (verticies.Length < 2)
                {
                    return;
                }

                // The end vertices are replaced by the points' perpendicular feet and the interior
                // vertices stay. For v0, v1, v2, v3 the line becomes foot of FirstPoint, v1, v2,
                // foot of point.
                verticies[0] = LineElement.ProjectPointOnPerpendicular(ref FirstPoint, Program.microstation.Matrix3dIdentity());
                verticies[verticies.Length - 1] = LineElement.ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
                newElement = Program.microstation.CreateLineElement1(null, ref verticies);

                // A zero-length line, for example two vertices whose feet coincide, is not drawn.
                if (newElement.Length == 0)
                {
                    return;
                }

                StripeUtility.DrawLineElementStripes(newElement, point, drawMode, GraphicGroup, false);
            }
            catch (Exception ex)
            {
                // Failures during dynamics or the final draw are logged here rather than passed
                // back to the host.
                Program.LogEx(ex);
            }
        }
    }
}
