/*
 * Collects the active model's attachments that pass a caller's predicate, walking them through a
 * callback helper.
 */
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;

namespace PavementMarkingTool
{
    public class DesignModelUtility
    {
        /// <summary>
        /// Each model reference is converted to an attachment before the callback sees it.
        /// </summary>
        static void ForEachDgnAttachmentInActiveDgnModel(Action<DgnAttachment> onDgnAttachment)
        {
            DgnModelRefList dgnAttachments = Program.ActiveDgnModel.GetDgnAttachments();
            foreach (DgnModelRef dgnModelRef in dgnAttachments)
                onDgnAttachment(dgnModelRef.AsDgnAttachment());
        }
        /// <summary>
        /// Matches come back in enumeration order, or as an empty list when none pass.
        /// </summary>
        public static List<DgnAttachment> GetFilteredDgnAttachmentsFromActiveDgnModel(Predicate<DgnAttachment> dgnAttachmentFilter)
        {
            List<DgnAttachment> filteredAttachments = new List<DgnAttachment>();
            ForEachDgnAttachmentInActiveDgnModel(attachment => {
                if (dgnAttachmentFilter(attachment)) filteredAttachments.Add(attachment);
            });
            return filteredAttachments;
        }
    }
}
