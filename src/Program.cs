/*
 * Starts the add-in and holds the state the rest of the tool shares. The host creates Program,
 * then calls Run, which fills the static fields the commands read: the COM application, the log,
 * the FDOTPMT state, the settings and the stripes. ApplicationFolders turns an assembly location
 * into folder paths. KeyinCommands answers the tool's keyin by opening the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation.InteropServices;
using Bentley.MstnPlatformNET;

namespace PavementMarkingTool
{
    public class ApplicationFolders
    {
        public ApplicationFolders() { }

        public string AssemblyLocation { get; set; }

        /// <summary>
        /// Both paths come from AssemblyLocation, so it must be set first; "C:\Tools\PMT.dll" gives
        /// "C:\Tools" and "C:\Tools\Resources".
        /// </summary>
        public string AppResources
        { get { return AppExecutable + @"\Resources"; } }

        public string AppExecutable { get { return Path.GetDirectoryName(AssemblyLocation); } }
    }
    /// <summary>
    /// The add-in class the host loads: it holds the session, the log, the settings and the
    /// stripes that the commands place.
    /// </summary>
    [AddIn(MdlTaskID = "PavementMarkingTool", KeyinTree = "PavementMarkingTool.commands.xml")]
    public sealed class Program : AddIn
    {
        public static Program App;
        public static Bentley.Interop.MicroStationDGN.Application microstation;
        public static AppLogger log;
        public static AppSettings settings;
        public static AECObjects.AECMergeDatabase aecdb;
        public static FDOTPMT fdotpmt;

        /// <summary>
        /// A null slot means no stripe is set; InitializeStripes returns all six to null.
        /// </summary>
        public static PavementMarking Stripe00, Stripe01, Stripe02, Stripe03, Stripe04, Stripe05;
        public static PavementMarking iStripe, oStripe;

        public enum GuiMode { stripes, separation, diverge }
        public static GuiMode guimode;

        public static DgnModel ActiveDgnModel { get { return Session.Instance.GetActiveDgnModel(); } }
        public static DgnFile ActiveDgnFile { get { return Session.Instance.GetActiveDgnFile(); } }

        private Program(IntPtr mdlDesc) : base(mdlDesc)
        {
            // App is assigned in the constructor, so it refers to the instance the host created
            // once Run is called.
            App = this;
        }

        protected override int Run(string[] commandLine)
        {
            microstation = Utilities.ComApp;
            // AppLogger requires both names to contain a backslash, and the leading one joins the
            // parts: the log becomes AppData + "\Renvoto\Logs\PavementMarkingTool.log".
            log = new AppLogger(@"\PavementMarkingTool.log", @"\Renvoto");
            fdotpmt = new FDOTPMT();
            InitSettings();
            InitializeStripes();
            return 0;
        }

        /// <summary>
        /// New settings with empty histories and the pay item dialog's own size, then whatever the
        /// config file holds.
        /// </summary>
        public static void InitSettings()
        {
            // The defaults are set before loading, so a missing or unreadable config file leaves a
            // 600 by 450 dialog and empty histories. When the file loads, its values replace all
            // of these.
            settings = new AppSettings
            {
                PayItemDialogWidth = 600,
                PayItemDialogHeight = 450,
                StripePayItemHistory00 = new List<PavementMarking>(),
                StripePayItemHistory01 = new List<PavementMarking>(),
                StripePayItemHistory02 = new List<PavementMarking>(),
                StripePayItemHistory03 = new List<PavementMarking>(),
                StripePayItemHistory04 = new List<PavementMarking>(),
                StripePayItemHistory05 = new List<PavementMarking>(),
                SeperatorPayItemHistory = new List<PavementMarking>(),
                ChevronPayItemHistory = new List<PavementMarking>()
            };
            settings.LoadSettings();
        }

        public static void InitializeStripes()
        {
            Stripe00 = null;
            Stripe01 = null;
            Stripe02 = null;
            Stripe03 = null;
            Stripe04 = null;
            Stripe05 = null;
        }

        public static void Log(string message)
        {
            // Log and LogEx build a new MessageGenerator on each call and send through LogMessage;
            // neither one writes to the log field.
            new MessageGenerator(new LogMessage()).SendMessageToUser(message);
        }

        public static void LogEx(Exception ex)
        {
            new MessageGenerator(new LogMessage()).SendExceptionToUser(ex);
        }
    }

    /// <summary>
    /// Handlers of the keyins in commands.xml.
    /// </summary>
    public static class KeyinCommands
    {
        /// <summary>
        /// PMT OPEN: opens the tool window.
        /// </summary>
        public static void OpenTool(string unparsed)
        {
            // Each keyin creates and shows a new MainForm.
            new MainForm().Show();
        }
    }
}
