/*
 * Runs a two-pick locate that stores two linear elements for separation striping. Start clears any
 * stored picks and limits locating to lines, arcs and complex strings. MicroStation then calls
 * LocateFilter for each candidate. The first valid pick records its element type and the element
 * in Program.fdotpmt, highlights it and is rejected so that locating goes on. The second pick must
 * be a different element, and it is recorded and accepted. Accept then removes both highlights and
 * starts SeparationPlacement, which reads the two stored elements and types.
 */
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public class SeparationCommand : ILocateCommandEvents
    {
        /// <summary>
        /// Counts the picks so far: 0 before the first pick, 1 after it and 2 once the second pick
        /// is accepted. LocateFilter branches on it, and Start and Accept reset it to 0.
        /// </summary>
        private int ElementCount { get; set; }

        public void Accept(Element e, ref Point3d Point, View View)
        {
            // Placement starts only when both picks are stored.
            if (Program.fdotpmt.separation_firstline != null && Program.fdotpmt.separation_secondline != null)
            {
                Program.fdotpmt.separation_firstline.IsHighlighted = false;
                Program.fdotpmt.separation_secondline.IsHighlighted = false;

                // SeparationPlacement reads the stored elements and element types from
                // Program.fdotpmt, so they must be set before it starts.
                Program.microstation.CommandState.StartPrimitive(new SeparationPlacement(), false);
            }

            // Resetting means the next locate cycle treats its first candidate as a new first
            // pick.
            ElementCount = 0;
        }

        public void LocateFailed()
        {
        }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            if (ElementCount == 0)
            {
                // The tests run in order and the first match wins, so an element for which
                // IsComplexStringElement is true is recorded as linestring even if its Type is
                // ComplexString.
                if (e.IsLineElement())
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.line;
                else if (e.IsArcElement())
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.arc;
                else if (e.IsComplexStringElement())
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.linestring;
                else if (e.Type == MsdElementType.ComplexString)
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.linecomplex;
                else
                {
                    // Returning here leaves Accepted and ElementCount unchanged, so the next
                    // candidate is still handled as the first pick.
                    Program.microstation.MessageCenter.AddMessage("Select a line, arc, or complex elememt. ", "", MsdMessageCenterPriority.Warning, true);
                    return;
                }

                ElementCount = 1;
                Program.fdotpmt.separation_firstline = e;
                e.IsHighlighted = true;
                // Rejecting the first pick keeps the locate running. Accept is therefore reached
                // only through the second pick.
                Accepted = false;
                Program.microstation.ShowPrompt("Select Second Element");
            }
            else
            {
                // The two elements are compared by ID64, and ElementCount stays 1 so the user can
                // pick another second element.
                if (e.ID64 == Program.fdotpmt.separation_firstline.ID64)
                {
                    Program.microstation.MessageCenter.AddMessage("First and second element must be different. "
                        + "Start over or select a second element.", "", MsdMessageCenterPriority.Warning, false);
                    Accepted = false;
                    return;
                }

                if (e.IsLineElement())
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.line;
                else if (e.IsArcElement())
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.arc;
                else if (e.IsComplexStringElement())
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.linestring;
                else if (e.Type == MsdElementType.ComplexString)
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.linecomplex;
                else
                {
                    Program.microstation.MessageCenter.AddMessage("Select a line, arc, or complex elememt. ", "", MsdMessageCenterPriority.Warning, true);
                    return;
                }

                Program.fdotpmt.separation_secondline = e;
                ElementCount = 2;
                e.IsHighlighted = true;
                // Accepting the second pick leads MicroStation to call Accept, which starts the
                // placement.
                Accepted = true;
            }
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ElementCount = 0;
            // With both picks cleared, the null check in Accept fails until two new picks are
            // made.
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;
            LocateCriteria lc = Program.microstation.CommandState.CreateLocateCriteria(false);
            lc.IncludeType(MsdElementType.Line);
            lc.IncludeType(MsdElementType.Arc);
            lc.IncludeType(MsdElementType.ComplexString);
            Program.microstation.CommandState.SetLocateCriteria(lc);
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Separation Stripes");
            Program.microstation.ShowPrompt("Select First Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
