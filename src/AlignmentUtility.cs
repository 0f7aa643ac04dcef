using System;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET;

namespace PavementMarkingTool
{
    /// <summary>
    /// Looks up alignments by plain name or by a path of the form file:model:logical:name,
    /// searching every attached design file that is not missing.
    /// </summary>
    public static class AlignmentUtility
    {
        /// <summary>
        /// Filters DGN attachments that are not missing
        /// </summary>
        /// <param name="attachment">the attachment to filter</param>
        /// <returns>true if the attachment is not missing</returns>
        static bool DgnAttachmentFilter(DgnAttachment attachment)
        {
            // Missing attachments are skipped because a ConsensusConnection cannot be opened on a
            // file that is not there.
            return !attachment.IsMissingFile;
        }

        /// <summary>
        /// called during the Place Marking , place separation command to set the alignment element to be assigned to the pay items
        /// and as a controller for determining if the pay item is an longitudinal or separation item
        /// </summary>
        /// <param name="name">supports a path based alignment name or just the name</param>
        /// <returns>returns true if the name is matched</returns>
        public static bool SetCurrentAlignmentFromName(string name)
        {
            // if the name is the active model then selection from the active model geometric model and alignment group
            if (!name.Contains(":"))
            {
                // find the active design model
                var gmactive = ConsensusConnectionEdit.GetActive().GetActiveGeometricModel();

                // verify the active design model is valid 
                if (gmactive == null) return false;

                // verify alignment with the name exists from the active design model
                if (gmactive.Alignments.FirstOrDefault(x => x.Name == name) != null) return true;
            }

            // filter dgn attachments ( not missing )
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                // for each dgn attachment open the design model
                using (ConsensusConnection connection = new ConsensusConnection(dgnAttachment))
                {
                    // foreach geometric model in the design model
                    foreach (var gm in connection.GetAllGeometricModels())
                    {
                        // foreach Alignment in the geometric model
                        foreach (var alignment in gm.Alignments)
                        {
                            // name with relative path
                            var alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;  
                            // alignment path name or name matches
                            if (name == alignmentName)
                            {
                                // Returns on the first match, so when two attachments hold the
                                // same plain name the first one found wins.
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// returns the relative path based the alignment path location and alignment
        /// i. e. = 'Alignment1.dgn:Default:Logical:Alignment_A
        /// </summary>
        /// <param name="alignment">Alignment - the horizontal alignment object</param>
        /// <returns>returns path to the alignment i. e.'Alignment1.dgn:Default:Logical:Alignment_A </returns>
        public static string GetAlignmentName(Alignment alignment)
        {
            // exit if null parameter
            if (alignment == null)
            return string.Empty;

            // get the alignment model references variables
            var dgnModel = alignment.DgnModel;
            // These four parts make up the qualified name, and they are compared with the active
            // file and model to decide whether to return just the name.
            string modelname = dgnModel.GetModelInfo().Name;
            string logicalname = dgnModel.GetModelInfo().DefaultRefLogical;
            string alignmentfilename = dgnModel.GetDgnFile().GetFileName();
            // Only the file name is kept, so two files with the same name in different folders
            // produce the same qualified name.
            alignmentfilename = System.IO.Path.GetFileName(alignmentfilename); // remove the path

            string alignmentname = alignment.Name;

            // get active settings information
            string activefilename = Program.microstation.ActiveDesignFile.Name;
            // get the active settings alignment model references variables
            string activemodelname = Program.microstation.ActiveModelReference.Name;
            string activelogicalname = Program.microstation.ActiveModelReference.DefaultLogicalName;

            // path to the alignment
            if (modelname == activemodelname && logicalname == activelogicalname && alignmentfilename == activefilename)
                return alignmentname;

            // For example "Alignment1.dgn:Default:Logical:Alignment_A"; a colon in any part would
            // break the Contains(":") test that callers use.
            return $"{alignmentfilename}:{modelname}:{logicalname}:{alignmentname}";
        }

        /// <summary>
        /// attempts to find an alignment by the name including relative path with file name
        /// </summary>
        /// <param name="name">name of the alignment or the relative path name / alignment name</param>
        /// <returns>returns the alignment object or null if not found</returns>
        public static Alignment FindAlignmentByName(string name)
        {
            // filter dgn attachments ( not missing )
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                // for each dgn attachment open the design model
                using (ConsensusConnection connection = new ConsensusConnection(dgnAttachment))
                {
                    // foreach geometric model in the design model
                    foreach (var gm in connection.GetAllGeometricModels())
                    {
                        // foreach Alignment in the geometric model
                        foreach (var alignment in gm.Alignments)
                        {
                            // name with relative path
                            var alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;
                            // alignment path name or name matches
                            if (name == alignmentName)
                            {
                                // The match is exact, as in AlignmentExists.
                                return alignment;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the saved path to determine if the alignment still exists
        /// </summary>
        /// <param name="name">name of the alignment
        /// <para>alignment path i.e. - 'alignment1.dgn:dgnmodel:Logical:alignment name'</para>
        /// <para>or alignment name 'alignment name'</para>
        /// </param>
        /// <returns>true if the alignment exists in the active design model or one of its attachments </returns>
        public static bool AlignmentExists(string name)
        {
            // an alignment of the active design model is saved by its plain name
            if (!name.Contains(":") && ConsensusConnectionEdit.GetActive().GetActiveGeometricModel()?.Alignments.FirstOrDefault(x => x.Name == name) != null) return true;

            // filter dgn attachments ( not missing )
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                // for each dgn attachment open the design model
                using (ConsensusConnection connection = new ConsensusConnection(dgnAttachment))
                {
                    // foreach geometric model in the design model
                    foreach (var gm in connection.GetAllGeometricModels())
                    {
                        // foreach Alignment in the geometric model
                        foreach (var alignment in gm.Alignments)
                        {
                            // alignment path name or name matches
                            if ((name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name) == name)
                            {
                                // An exact match, as in FindAlignmentByName.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
