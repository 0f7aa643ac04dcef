using System.IO;
using System.Xml.Serialization;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnDisplay.FenceManipulation;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using ustation.NET;

namespace PavementMarkingTool
{
    /// <summary>
    /// Holds the add-in's folder paths, all worked out from AssemblyLocation, which must be set
    /// before the other properties are read.
    /// </summary>
    public class ApplicationFolders
    {
        public ApplicationFolders() { }

        public string AssemblyLocation { get; set; }

        /// <summary>
        /// Plain string concatenation: an AssemblyLocation of "C:\App\x.dll" gives
        /// "C:\App\Resources".
        /// </summary>
        public string AppResources
        { get { return AppExecutable + @"\Resources"; } }

        /// <summary>
        /// Path.GetDirectoryName returns null when AssemblyLocation is null, and AppResources then
        /// comes out as just "\Resources".
        /// </summary>
        public string AppExecutable { get { return Path.GetDirectoryName(AssemblyLocation); } }
    }
}
