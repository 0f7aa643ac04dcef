using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    /// <summary>
    /// Two-click command that saves the angle of the line from the first to the second point,
    /// measured against the X axis, as the separation angle setting.
    /// </summary>
    public class Angle2Points : IPrimitiveCommandEvents
    {
        // keeps track of the current data point / command stage
        int pointcount { get; set; }
        // the starting point
        Point3d startpoint;
        // the ending point
        Point3d endpoint;

        public void Keyin(string Keyin)
        {
        }

        /// <summary>
        /// First data point sets the start point; second data point sets the end point and updates the angle
        /// </summary>
        /// <param name="Point"></param>
        /// <param name="View"></param>
        public void DataPoint(ref Point3d Point, View View)
        {
            // if null - start point, if start point != null end point
            if (pointcount == 0)
            {
                // After the first point, every later point replaces the end point and recomputes
                // the angle against the same start, until Reset or Start clears it.
                pointcount = 1;
                startpoint = Point;
                Program.microstation.ShowPrompt("Select Second Point");
            }
            else
            {
                endpoint = Point;
                CalculateAndUpdateAngle();
            }

        }

        /// <summary>
        /// Clears the element data and restarts the default command
        /// </summary>
        public void Reset()
        {
            StripeUtility.ClearElementData();
            // restart the default command
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }

        /// <summary>
        /// this is the entry point for the entire command
        /// prompts the user for the first point
        /// </summary>
        public void Start()
        {
            pointcount = 0;
            Program.microstation.ActiveSettings.SnapLockEnabled = false;
            // set the menu prompt to display the command name
            Program.microstation.ShowCommand("Angle From 2 Points");
            // set the status bar prompt to prompt for information for the user
            Program.microstation.ShowPrompt("Select First Point");
        }

        /// <summary>
        /// calculates the angle from the 2 points and saves it as the user separation angle setting.
        /// </summary>
        void CalculateAndUpdateAngle()
        {
            try
            {
                // find the angle between 2 vectors : slope direction and line direction slope .... split into 2 lines
                var v1 = Program.microstation.Vector3dFromPoint3d(Program.microstation.Point3dSubtract(startpoint, endpoint));
                // A point one unit along +X gives a reference vector, so the angle is measured
                // against the X axis.
                var newstartpoint = startpoint;
                newstartpoint.X += 1;
                // Both vectors point back toward startpoint; v2 is always (-1,0,0).
                var v2 = Program.microstation.Vector3dFromPoint3d(Program.microstation.Point3dSubtract(startpoint, newstartpoint));

                // angle between vectors + z axis - y
                Properties.Settings.Default.userSeparationAngle = 180 * Program.microstation.Vector3dAngleBetweenVectors(v1, v2) / System.Math.PI;

                // The unsigned angle between vectors is 0 to 180 degrees, so a pick to the upper
                // right and one to the lower right both give 45.
                Properties.Settings.Default.Save();
            }
            catch( System.Exception ex)
            {
                // If the two points are the same, v1 is zero and the angle cannot be relied on;
                // any thrown error is only logged.
                Program.LogEx(ex);
            }
        }
    }
}
