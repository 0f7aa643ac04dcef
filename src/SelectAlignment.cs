/*
 * Lets the user pick a line, arc or complex string and records the alignment it belongs to. Start
 * clears the stored element data and both separation selections, limits locating to those types
 * and shows the prompts. Accept looks for the picked element in the active model, then in any
 * attachment whose file is present. It builds an Alignment from the element or its parent and
 * stores the alignment's name in the user settings. It then starts a new instance so another pick
 * can follow.
 */
using System;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET.DgnEC;

using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;
using PavementMarkingTool;

namespace PavementMarkingTool
{
    /// <summary>
    /// This class set the state for the command that identifies the alignment to use during the placing of the PMs.
    /// </summary>
    public class SelectAlignment : ILocateCommandEvents
    {
        /// <summary>
        /// Skips attachments whose file is missing, so the search in Accept only queries models
        /// that can be opened.
        /// </summary>
        static bool DgnAttachmentFilter(Bentley.DgnPlatformNET.DgnAttachment attachment)
        {
            return !attachment.IsMissingFile;
        }

        public void Accept(Element element, ref Point3d point, View view)
        {
            try
            {
                long id64 = element.ID64;
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id64);
                Bentley.DgnPlatformNET.Elements.Element e = Program.ActiveDgnModel.FindElementById(elementId);

                if (e == null)
                {
                    // Attachments are tried in the order the utility returns them, and the first
                    // one holding the ID wins.
                    foreach (Bentley.DgnPlatformNET.DgnAttachment dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
                    {
                        e = dgnAttachment.GetDgnModel().FindElementById(elementId);
                        if (e != null)
                            break;
                    }

                    if (e == null)
                    {
                        var msg = "Unable to locate the alignment. Halting Place Panel command.";
                        Program.Log(msg);
                        Active.InfoMessage(msg);
                        return;
                    }
                }

                var cce = ConsensusConnectionEdit.GetActive();

                // When the located element has a parent, the alignment is built from the parent,
                // so picking a piece of a larger element still resolves the whole alignment.
                var align = (e.ParentElement == null) ? Alignment.CreateFromElement(cce, e) : Alignment.CreateFromElement(cce, e.ParentElement);

                // Leaves the stored setting unchanged and ends the command when no alignment can
                // be built.
                if (align == null)
                    return;

                Properties.Settings.Default.userSelectedAlignment = AlignmentUtility.GetAlignmentName(align);


                // Restarting keeps the command active, and each further pick overwrites the stored
                // alignment name.
                Program.microstation.CommandState.StartLocate(new SelectAlignment());

            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }

        }

        public void LocateFailed()
        { }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            // Every element passing the type criteria set in Start is accepted without further
            // checks.
            Accepted = true;
        }

        public void LocateReset()
        { }

        public void Cleanup()
        { }

        public void Start()
        {
            StripeUtility.ClearElementData();

            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;

            LocateCriteria pLocCriteria = Program.microstation.CommandState.CreateLocateCriteria(false);
            pLocCriteria.IncludeType(MsdElementType.Line);
            pLocCriteria.IncludeType(MsdElementType.Arc);
            pLocCriteria.IncludeType(MsdElementType.ComplexString);

            Program.microstation.CommandState.SetLocateCriteria(pLocCriteria);
            Program.microstation.CommandState.EnableAccuSnap();

            Program.microstation.ShowCommand("Set Alignment");
            Program.microstation.ShowPrompt("Select Element");
        }


        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
