/*
 * Holds the two elements picked for a separation measurement and the element type recorded for
 * each; SelectStripingElementTool fills them and SelectAlignment.Start sets both elements back to
 * null.
 */
using Bentley.Interop.MicroStationDGN;
using System.Resources;
using System.Windows.Media.Animation;
using static PavementMarkingTool.mainuserform;

namespace PavementMarkingTool
{
    public class FDOTPMT
    {
        /// <summary>
        /// Returns true only for attachments whose referenced file is present.
        /// </summary>
        static bool DgnAttachmentFilter(Bentley.DgnPlatformNET.DgnAttachment attachment)
        {
            return !attachment.IsMissingFile;
        }

        public ElementType firstelementtype { get; set; }
        public ElementType secondelementtype { get; set; }
        public Element separation_firstline { get; set; }
        public Element separation_secondline { get; set; }
    }
}
