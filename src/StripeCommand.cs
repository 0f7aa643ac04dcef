/*
 * Locates a single line, arc or complex string and starts striping from it. Start clears stored
 * data, limits locating to those three types and prompts. For each candidate, LocateFilter writes
 * the element's ID, or the name of its alignment, and the element's end points into user settings.
 * It records the type, stores the element in Program.fdotpmt.separation_firstline and accepts.
 * Accept reports the alignment name and then picks a striping path from the StripeUtility flags:
 * perpendicular stripes, stripes from element points, or a type-specific placement primitive. The
 * first two paths restart locating so that another element can be striped at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public class StripeCommand : ILocateCommandEvents
    {
        /// <summary>
        /// Gets the alignment from a DGN element.
        /// </summary>
        /// <param name="dgnElement"></param>
        /// <returns></returns>
        private Alignment GetAlignment(Element dgnElement)
        {
            // Stays null when the element is found neither in the active model nor in any
            // attachment.
            Alignment alignment = null;
            long id64 = dgnElement.ID64;
            // The interop ID64 is wrapped in a DgnPlatformNET ElementId so that the element can be
            // looked up in the DgnModel.
            ElementId elementId = new ElementId(ref id64);

            Bentley.DgnPlatformNET.Elements.Element element = Program.ActiveDgnModel.FindElementById(elementId);

            if (element == null)
            {
                // When the element is not in the active model each attachment is searched, and
                // the first attachment that holds it is used.
                foreach (DgnAttachment attachment in Program.ActiveDgnModel.GetDgnAttachments())
                {
                    element = attachment.GetDgnModel().FindElementById(elementId);
                    if (element != null)
                        break;
                }
            }

            if (element == null)
                return alignment;

            ConsensusConnectionEdit connection = ConsensusConnectionEdit.GetActive();
            // When the element found has a parent, the alignment is created from the parent
            // instead of from the element itself.
            if (element.ParentElement == null)
                alignment = Alignment.CreateFromElement(connection, element);
            else
                alignment = Alignment.CreateFromElement(connection, element.ParentElement);

            return alignment;
        }

        public void Accept(Element element, ref Point3d point, View view)
        {
            // The alignment is used only for this message, and striping goes on even when it is
            // null.
            Alignment alignment = GetAlignment(element);
            if (alignment != null)
            {
                Program.microstation.MessageCenter.AddMessage(String.Format("Alignment {0} selected.", alignment.Name), "",
                    MsdMessageCenterPriority.Info, false);
            }
            // The flags are checked in order, so the perpendicular method wins when both flags are
            // true.
            if (StripeUtility.StripingMethodDrawPerpendicular == true)
            {
                var stripePerpendicular = new StripePerpendicular(element, point);
                stripePerpendicular.Draw();
                // Restarting the locate with this command lets the user stripe another element
                // without choosing the command again.
                Program.microstation.CommandState.StartLocate(this);
            }
            else if (StripeUtility.StripingMethodElementPoints == true)
            {
                if (element.IsLineElement())
                {
                    // A line with two vertices is one segment, and any other count is handled as a
                    // line string.
                    if (element.AsLineElement().VerticesCount == 2)
                    {
                        var stripeFromLinePoints = new StripeFromLinePoints(element.AsLineElement(), point);
                        stripeFromLinePoints.Draw();
                    }
                    else
                    {
                        var stripeFromLineString = new StripeFromLineString(element.AsLineElement(), point);
                        stripeFromLineString.Draw();
                    }
                }
                else if (element.IsArcElement())
                {
                    var stripeFromArc = new StripeFromArc(element.AsArcElement(), point);
                    stripeFromArc.Draw();
                }
                else if (element.Type == MsdElementType.ComplexString)
                {
                    var stripeFromComplexString = new StripeFromComplexString(element.AsComplexStringElement(), point);
                    stripeFromComplexString.Draw();
                }
                // An element of any other type draws nothing, but locating still restarts.
                Program.microstation.CommandState.StartLocate(this);
            }
            else
            {
                // This path needs the element stored by LocateFilter. The primitive started here
                // reads it and takes over from the locate.
                if (Program.fdotpmt.separation_firstline != null)
                {
                    if (element.IsLineElement())
                        Program.microstation.CommandState.StartPrimitive(new StripeLinePlacement(), false);
                    else if (element.IsArcElement())
                        Program.microstation.CommandState.StartPrimitive(new StripeArcPlacement(), false);
                    else if (element.Type == MsdElementType.ComplexString)
                        Program.microstation.CommandState.StartPrimitive(new StripeComplexStringPlacement(), false);
                    else
                    { Program.microstation.MessageCenter.AddMessage("Select a line, arc, or complex elememt. ", "", MsdMessageCenterPriority.Warning, true); return; }
                }
            }
        }

        public void LocateFailed()
        {
        }

        private void DisplayControlPoints(ComplexStringElement line)
        {
            DisplayControlPoints(line.StartPoint, line.EndPoint);
        }

        private void DisplayControlPoints(LineElement line)
        {
            DisplayControlPoints(line.StartPoint, line.EndPoint);
        }

        private void DisplayControlPoints(ArcElement arc)
        {
            DisplayControlPoints(arc.StartPoint, arc.EndPoint);
        }

        private void DisplayControlPoints(Point3d sp, Point3d ep)
        {
            // Each point is written as "x, y, z" with one decimal.
            Properties.Settings.Default.userStripeStartPoint = sp.X.ToString("F1") + ", " + sp.Y.ToString("F1") + ", " + sp.Z.ToString("F1");
            Properties.Settings.Default.userStripeEndPoint = ep.X.ToString("F1") + ", " + ep.Y.ToString("F1") + ", " + ep.Z.ToString("F1");
        }

        /// <summary>
        /// Finds the element the same way GetAlignment does. If it is found and its alignment has a
        /// non-blank name, that name replaces the ID that LocateFilter wrote. Otherwise the ID is
        /// left as it is.
        /// </summary>
        private void DisplayAlignmentName(Element e)
        {
            long id64 = e.ID64;
            ElementId elementId = new ElementId(ref id64);
            Bentley.DgnPlatformNET.Elements.Element element = Program.ActiveDgnModel.FindElementById(elementId);

            if (element == null)
            {
                foreach (DgnAttachment attachment in Program.ActiveDgnModel.GetDgnAttachments())
                {
                    element = attachment.GetDgnModel().FindElementById(elementId);
                    if (element != null)
                        break;
                }
                if (element == null)
                {
                    Program.Log("Unable to locate the alignment. Halting Place Panel command.");
                    Program.microstation.MessageCenter.AddMessage("Unable to locate the alignment. Halting Place Panel command.", "",
                        MsdMessageCenterPriority.Info, false);
                    return;
                }
            }

            ConsensusConnectionEdit connection = ConsensusConnectionEdit.GetActive();
            Alignment alignment;
            if (element.ParentElement == null)
                alignment = Alignment.CreateFromElement(connection, element);
            else
                alignment = Alignment.CreateFromElement(connection, element.ParentElement);

            if (alignment == null)
                return;

            // A blank name is skipped so that the setting keeps the element ID.
            if (alignment.Name.Trim() == String.Empty)
                return;

            Properties.Settings.Default.userStripeElementId = alignment.Name;
        }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            // The ID is written first so that it stays whenever no named alignment is found.
            Properties.Settings.Default.userStripeElementId = e.ID64.ToString();
            DisplayAlignmentName(e);

            if (e.IsLineElement())
            {
                Program.fdotpmt.firstelementtype = mainuserform.ElementType.line;
                // The first and last vertices are used, so for a line string these are the ends of
                // the whole string.
                DisplayControlPoints(e.AsLineElement().GetVertices()[0], e.AsLineElement().GetVertices()[e.AsLineElement().VerticesCount - 1]);
            }
            else if (e.IsArcElement())
            {
                Program.fdotpmt.firstelementtype = mainuserform.ElementType.arc;
                DisplayControlPoints(e.AsArcElement());
            }
            else if (e.Type == MsdElementType.ComplexString)
            {
                List<Point3d> allVertices = new List<Point3d>();
                Program.fdotpmt.firstelementtype = mainuserform.ElementType.linecomplex;
                // The start and end of each line, complex string or arc sub-element are gathered,
                // so a point shared by neighbors appears twice.
                ElementEnumerator complexElements = e.AsComplexElement().GetSubElements();
                complexElements.Reset();
                while (complexElements.MoveNext())
                {
                    if (complexElements.Current.IsLineElement())
                    {
                        allVertices.Add(complexElements.Current.AsLineElement().StartPoint);
                        allVertices.Add(complexElements.Current.AsLineElement().EndPoint);
                    }
                    else if (complexElements.Current.IsComplexStringElement())
                    {
                        allVertices.Add(complexElements.Current.AsComplexStringElement().StartPoint);
                        allVertices.Add(complexElements.Current.AsComplexStringElement().EndPoint);
                    }
                    if (complexElements.Current.IsArcElement())
                    {
                        allVertices.Add(complexElements.Current.AsArcElement().StartPoint);
                        allVertices.Add(complexElements.Current.AsArcElement().EndPoint);
                    }
                }
                if (allVertices.Count > 0)
                {
                    List<Point3d> controlPoints = new List<Point3d>();
                    // Only points that occur exactly once are kept, which are the open ends of the
                    // chain. For example, A→B and B→C give [A,B,B,C] and keep A and C. A closed
                    // chain keeps no points.
                    for (int i = 0; i < allVertices.Count; i++)
                        if (allVertices.Where(x => Program.microstation.Point3dEqual(allVertices[i], x)).ToList().Count == 1)
                            controlPoints.Add(allVertices[i]);
                    // Nothing is displayed unless at least two open ends are found, and only the
                    // first two are used.
                    if (controlPoints.Count > 1)
                        DisplayControlPoints(controlPoints[0], controlPoints[1]);
                }
            }
            else
                return;

            // Accept's placement path and the primitives read the element from this shared field.
            Program.fdotpmt.separation_firstline = e;
            Accepted = true;
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            StripeUtility.ClearElementData();
            // With the stored element cleared, Accept's placement path does nothing until
            // LocateFilter stores a new one.
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;
            LocateCriteria lc = Program.microstation.CommandState.CreateLocateCriteria(false);
            lc.IncludeType(MsdElementType.Line);
            lc.IncludeType(MsdElementType.Arc);
            lc.IncludeType(MsdElementType.ComplexString);
            Program.microstation.CommandState.SetLocateCriteria(lc);
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Stripe");
            Program.microstation.ShowPrompt("Select Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
