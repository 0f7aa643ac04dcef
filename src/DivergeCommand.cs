/*
 * Drives a two-pick locate command that stores two distinct line, arc or complex string elements
 * and their types on the shared form, then starts the diverge placement. Start clears earlier
 * picks and limits locating to those types. LocateFilter takes the first pick without accepting
 * it, so locating continues, and accepts the second. Accept then clears highlighting and hands
 * over to DivergePlacement. The first pick is the reference line that ChevronFromLineString
 * measures its offset from.
 */
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using System;

namespace PavementMarkingTool
{
    class DivergeCommand : ILocateCommandEvents
    {
        /// <summary>
        /// 0 before the first pick and 1 after it; tells LocateFilter which pick it is handling.
        /// </summary>
        int elementcount { get; set; }
        /// <summary>
        /// Placement starts only when both picks are stored; the counter is reset either way, so
        /// the next locate begins with a first pick.
        /// </summary>
        public void Accept(Element e, ref Point3d Point, View View)
        {
            if (Program.fdotpmt.separation_firstline != null && Program.fdotpmt.separation_secondline != null)
            {
                Program.fdotpmt.separation_firstline.IsHighlighted = false;
                Program.fdotpmt.separation_secondline.IsHighlighted = false;
                Program.microstation.CommandState.StartPrimitive(new DivergePlacement(), false);
            }


            elementcount = 0;
        }

        public void LocateFailed()
        {

        }

        /// <summary>
        /// Returns 1 for a line or complex string with more than two vertices, or for any other
        /// complex element, and 0 otherwise.
        /// </summary>
        int ElementIsMultiSegment(Element e)
        {
            if (e.IsLineElement() || e.IsComplexStringElement())
            {
                if (e.AsLineElement().VerticesCount > 2) { return 1; }
            }
            else if (e.IsComplexElement()) { return 1; }
            return 0;
        }
        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            // A rejected type only raises a warning; Accepted is left untouched here.
            if (!e.IsLineElement()
                && !e.IsComplexStringElement()
                && e.Type != MsdElementType.ComplexString
                && !e.IsArcElement())
            {
                Program.microstation.MessageCenter.AddMessage("Select a line element, line string, arc, or complex elememt. ", "", MsdMessageCenterPriority.Warning, true);
                return;
            }
            // When recording the type, the first matching test wins.
            if (elementcount == 0)
            {
                if (e.IsLineElement())
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.line;
                }
                else if (e.IsArcElement())
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.arc;
                }
                else if (e.IsComplexStringElement())
                {

                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.linestring;
                }
                else if (e.Type == MsdElementType.ComplexString)
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.linecomplex;
                }

                elementcount = 1;

                Program.fdotpmt.separation_firstline = e;
                e.IsHighlighted = true;
                // Rejecting the first pick keeps the command locating so that a second element can
                // be chosen.
                Accepted = false;
                Program.microstation.ShowPrompt("Select Second Element");
                return;

            }

            else
            {
                // Comparing ID64 stops one element from serving as both lines; the counter stays
                // at 1 so the user can pick again.
                if (e.ID64 == Program.fdotpmt.separation_firstline.ID64)
                {
                    Program.microstation.MessageCenter.AddMessage("First and second element must be different. Start over or select a second element.", "", MsdMessageCenterPriority.Warning, false);
                    Accepted = false;
                    return;
                }

                if (e.IsLineElement())
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.line;
                }
                else if (e.IsArcElement())
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.arc;
                }
                else if (e.IsComplexStringElement())
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.linestring;
                }
                else if (e.Type == MsdElementType.ComplexString)
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.linecomplex;
                }

                Program.fdotpmt.separation_secondline = e;
                e.IsHighlighted = true;
                // Accepting the second pick lets Accept run with both elements set.
                Accepted = true;
            }
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }
        /// <summary>
        /// Clearing the stored picks stops Accept from starting placement with elements left over
        /// from an earlier run.
        /// </summary>
        public void Start()
        {
            this.elementcount = 0;
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;
            LocateCriteria criteria = Program.microstation.CommandState.CreateLocateCriteria(false);
            criteria.IncludeType(MsdElementType.Line);
            criteria.IncludeType(MsdElementType.Arc);
            criteria.IncludeType(MsdElementType.ComplexString);

            Program.microstation.CommandState.SetLocateCriteria(criteria);
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Diverge/Converge");
            Program.microstation.ShowPrompt("Select First Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
