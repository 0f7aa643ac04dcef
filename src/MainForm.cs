using System;
using System.Windows;

// For our new window
using System.Windows.Forms;
using Bentley.Windowing;

// Use this namespace to create our docking window
using System.Windows.Forms.Integration;

namespace PavementMarkingTool
{
    public partial class MainForm : Bentley.MstnPlatformNET.WinForms.Adapter
    {
        /// <summary>
        /// Access to _all_ of the pavement marking tool controls
        /// </summary>
        public mainuserform mainUC;
        public StripingControl stripingUC;
        public SeparationControl separationUC;
        public DivergeControl divergeUC;

        /// <summary>
        /// Storage for the windowContent's contents
        /// </summary>
        private WindowContent windowcontent { get; set; }

        public MainForm()
        {
            // Runs outside the try, so designer failures reach the caller instead of the log. It
            // also sets Name and Text, which the docking call below uses.
            InitializeComponent();

            try
            {
                // Attaches the form to managed lifetime management.
                this.AttachAsTopLevelForm(Program.App, true);

                // Constructs a corresponding WPF Window, but doesn't show it.
                this.NETDockable = true;

                // Secret sauce from the MicroStation team
                WindowManager windowManager = WindowManager.GetForMicroStation();
                // The panel is registered under the form's Name and titled with Text, which
                // includes the version name from AppSettings.
                windowcontent = windowManager.DockPanel(this, this.Name, Text, DockLocation.Floating);

                // Don't open this tool automatically when MicroStation starts
                AutoOpen = false;

                // Initialize our userform with a reference to this form
                mainUC = new mainuserform(this);

                // Create the other tool controls
                stripingUC = new StripingControl();
                separationUC = new SeparationControl();
                divergeUC = new DivergeControl();

                // Load "UserControl" into "ElementHost"
                ElementHostMain.Child = mainUC;
                // The striping control is loaded only after mainUC is hosted, so it goes into a
                // control that is already on the form.
                ElementHostMain.Visible = true;

                // Load the striping tool
                mainUC.LoadStripe();

                Program.Log("PELTELIN ORD PAVEMENT MARKINGS TOOL LOADED");
            }
            catch (System.Exception ex)
            {
                // Failures are logged, not rethrown, so the form can exist with the later setup
                // steps skipped.
                Program.LogEx(ex);
            }
        }

        // Custom closing for the form, useful for saving settings
        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Settings are saved on every close; closing is never cancelled here.
            Program.settings.SaveSettings();
        }
    }
}
