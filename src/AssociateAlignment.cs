using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    /// <summary>
    /// Locate command that links each picked line, arc or complex string to an alignment through
    /// its pay-item data.
    /// </summary>
    public class AssociateAlignment : ILocateCommandEvents
    {
        public void Accept(Element element, ref Point3d point, View view)
        {
            // update the element's link: associate the alignment
            PayItemItemTypes PT = new PayItemItemTypes();

            // A false result means the element carries no pavement-marking data.
            if (!PT.AttachAlignment(element))
                Active.InfoMessage("Element is not a pavement marking.");

            // Restart the command to locate another element
            Program.microstation.CommandState.StartLocate(new AssociateAlignment());

        }

        /// <summary>
        /// With LocateFilter accepting everything, any element of the allowed types reaches Accept.
        /// </summary>
        public void LocateFailed() { }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            Accepted = true;
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// entry point for the command - sets up the command to assign and pavement marking item data
        /// </summary>
        public void Start()
        {
            // clear and seperation element
            StripeUtility.ClearElementData();

            // Clears any half-finished separation pick so it does not carry into this command.
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;

            // set the locate criteria parameter to support locating lines, arcs and complex strings
            LocateCriteria lc = Program.microstation.CommandState.CreateLocateCriteria(false);
            // The numbers in the trailing comments are the MicroStation element type codes.
            lc.IncludeType(MsdElementType.Line); // 3
            lc.IncludeType(MsdElementType.Arc); //16
            lc.IncludeType(MsdElementType.ComplexString); // 12
            Program.microstation.CommandState.SetLocateCriteria(lc);

            // supports snapping to the pavement marking element
            Program.microstation.CommandState.EnableAccuSnap();

            // set the menu prompt to display the command name
            Program.microstation.ShowCommand("Assoc Alignment");
            // set the status bar prompt to prompt for information for the user
            Program.microstation.ShowPrompt("Select Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode) { }
    }
}
