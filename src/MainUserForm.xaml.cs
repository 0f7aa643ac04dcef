/*
 * Hosts the tool's main panel, which switches between striping, separation and diverge modes by
 * swapping the matching user control from MainForm into GridContent. At construction it loads the
 * AEC merge pay item database into Program.aecdb. It looks first at the saved path, then at a path
 * built from a machine registry value, and finally asks the user to browse. It also maintains the
 * per-mode pay item histories in Program.settings. Each history is a most-recent-first list that
 * reuses entries with the same display text and normally holds at most 10 items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Microsoft.Win32;
using PavementMarkingTool.Properties;
using Application = System.Windows.Application;

namespace PavementMarkingTool
{
    public partial class mainuserform : UserControl
    {
        public enum HistoryType
        {
            stripe00, // 0: main class
            stripe01, // 1: assigned label 1
            stripe02, // 2
            stripe03, // 3
            stripe04, // 4: assigned label 4
            stripe05, // 5
            seperator, // 6
            chevron // 7
        }

        public enum ElementType
        {
            linecomplex,
            linestring,
            line,
            arc
        }

        /// <summary>
        /// Supplies the striping, separation and diverge user controls that the Load methods place
        /// into the grid.
        /// </summary>
        private MainForm mainform { get; set; }

        public mainuserform(MainForm mainform)
        {
           
            this.InitializeComponent();

            try
            {
                // mainform is assigned first so the Load methods have their controls. Any failure
                // while loading the database is caught below, so the form is still constructed and
                // the error is logged.
                this.mainform = mainform;
                InitializeAECMergeDatabase();

                //images
                ImageStriping.Source = GetImageSourceFromResource("Striping.png");
                ImageSeparation.Source = GetImageSourceFromResource("Separation_off.png");
                ImageDiverge.Source = GetImageSourceFromResource("Diverge_off.png");


                // The user's selected alignment is cleared at every start, so no alignment choice
                // carries over from a previous session.
                Settings.Default.userSelectedAlignment = string.Empty;
                PayItemItemTypes pt = new PayItemItemTypes();
                pt.Create();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Check for last loaded database and load it if it exists.
        /// If not, search registry for default PELTELIN database
        /// If no default exists, promt user to browse for one
        /// </summary>
        private void InitializeAECMergeDatabase()
        {
            // get the last loaded db path and load it if it exists on the disk
            string fullPath = Settings.Default.userAECMergeDatabaseLocation;
            // A saved path that still exists wins, and no registry lookup or prompt happens.
            if (File.Exists(fullPath))
            {
                SetActiveAECMergeDb(fullPath);
                return;
            }

            // The stale saved path is cleared and saved at once. If every later step fails, the
            // next start does not retry the missing file.
            Settings.Default.userAECMergeDatabaseLocation = string.Empty;
            Settings.Default.Save();

            //Get default PELTELIN AECMergeDb file location
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            // When the registry key or value is missing, the missing saved path is kept and the
            // user is asked to browse.
            string peltelinRootFolder = rk?.GetValue("PELTELIN_ORGANIZATION") as string ;
            rk?.Dispose();
            // When the registry gives no folder, fullPath keeps the missing saved path or the
            // empty string. Both fail File.Exists and lead to browsing.
            if (!string.IsNullOrEmpty(peltelinRootFolder))
                fullPath = Path.Combine(peltelinRootFolder, @"PELTELIN\Asset Manager\AECMERGE.XML");

            if (File.Exists(fullPath))
            {
                // A file found through the registry is remembered, so later starts take the fast
                // path above.
                Settings.Default.userAECMergeDatabaseLocation = fullPath;
                Settings.Default.Save();
                SetActiveAECMergeDb(fullPath);
                return;
            }
            // Reached only when the registry path or its file is missing, so this check always
            // holds; the user is then asked to browse.
            if (!File.Exists(fullPath))
            {
                fullPath = BrowseForDbPath();
                // A cancelled dialog returns an empty string, which fails File.Exists. The method
                // then returns with no database loaded and nothing saved.
                if (!File.Exists(fullPath)) return;
            }

            SetActiveAECMergeDb(fullPath);

            // save the database file name in settings
            Settings.Default.userAECMergeDatabaseLocation = fullPath;
            Settings.Default.Save();
        }

        /// <summary>
        /// Loads the Deserializes the database of pay items
        /// </summary>
        /// <param name="fullPath">File name and path for database</param>
        private void SetActiveAECMergeDb(string fullPath)
        {
            // The reader is disposed even if deserialization throws. Errors from a missing element
            // or malformed XML propagate to the caller; in the constructor that is the catch that
            // logs them.
            using (TextReader reader = new StreamReader(fullPath))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(AECObjects.AECMergeDatabase));
                Program.aecdb = (AECObjects.AECMergeDatabase)deserializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Called when a new database needs to be selected
        /// </summary>
        /// <returns></returns>
        private string BrowseForDbPath()
        {
            using System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
            fd.Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*";
            fd.Multiselect = false;
            fd.Title = "Payitem Database";
            // Only a dialog confirmed with OK yields a path. Any other result gives an empty
            // string, which callers treat as "no file".
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return fd.FileName;
            }

            return string.Empty;
        }

        private ImageSource GetImageSourceFromResource(string psResourceName)
        {
            // Loads an image compiled into the PavementMarkingTool.ORD assembly under
            // Properties/images by building a WPF pack URI.
            return BitmapFrame.Create(new Uri("pack://application:,,,/PavementMarkingTool.ORD;component/Properties/images/" + psResourceName, UriKind.RelativeOrAbsolute));
        }


        /////////////striping

        private void ButtonStiping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each mode button follows the same steps: set the global mode, clear that mode's
                // saved element ids and points, show the "on" icon only for the active mode, and
                // load its control.
                Program.guimode = Program.GuiMode.stripes;
                Settings.Default.userStripeElementId = "";
                Settings.Default.userStripeStartPoint = "";
                Settings.Default.userStripeEndPoint = "";
                ImageStriping.Source = GetImageSourceFromResource("Striping.png");
                ImageSeparation.Source = GetImageSourceFromResource("Separation_off.png");
                ImageDiverge.Source = GetImageSourceFromResource("Diverge_off.png");
                LoadStripe();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        private void ButtonSeparation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.guimode = Program.GuiMode.separation;
                // Separation and diverge each keep two element ids plus start and end points.
                // Striping keeps one element id.
                Settings.Default.userSeparationElement1Id = "";
                Settings.Default.userSeparationStartPoint = "";
                Settings.Default.userSeparationEndPoint = "";
                Settings.Default.userSeparationElement2Id = "";
                ImageStriping.Source = GetImageSourceFromResource("Striping_off.png");
                ImageSeparation.Source = GetImageSourceFromResource("Separation.png");
                ImageDiverge.Source = GetImageSourceFromResource("Diverge_off.png");
                LoadSeparation();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        private void ButtonDiverge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.guimode = Program.GuiMode.diverge;
                Settings.Default.userDivergeElement1Id = "";
                Settings.Default.userDivergeStartPoint = "";
                Settings.Default.userDivergeEndPoint = "";
                Settings.Default.userDivergeElement2Id = "";
                ImageStriping.Source = GetImageSourceFromResource("Striping_off.png");
                ImageSeparation.Source = GetImageSourceFromResource("Separation_off.png");
                ImageDiverge.Source = GetImageSourceFromResource("Diverge.png");
                LoadChevron();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
            
        }
         public void LoadStripe()
        {
            // Clearing first detaches whichever mode control was shown, because a WPF element can
            // have only one parent. The same control instance from mainform is reused, so its
            // state persists across mode switches.
            GridContent.Children.Clear();
            GridContent.Children.Add(mainform.stripingUC);
        }

        public void LoadSeparation()
        {
            GridContent.Children.Clear();
            GridContent.Children.Add(mainform.separationUC);
        }

        public void LoadChevron()
        {
            GridContent.Children.Clear();
            GridContent.Children.Add(mainform.divergeUC);
        }

        /// <summary>
        /// Called to add the pavement marking to the database for the specified history type (striping, separation, chevron)
        /// </summary>
        /// <param name="historytype"></param>
        /// <param name="pm"></param>
        public static void AddPavementMarkingHistory(HistoryType historytype, PavementMarking pm)
        {
            // The settings object is created on demand, so this static method can run before any
            // settings were loaded.
            if (Program.settings == null) Program.InitSettings();

            // Each enum value maps to its own history list in settings. This method changes the
            // in-memory list only, so callers must save settings to keep the change.
            switch (historytype)
            {
                case HistoryType.stripe00:
                    UpdateHistory(Program.settings.StripePayItemHistory00, pm);
                    break;

                case HistoryType.stripe01:
                    UpdateHistory(Program.settings.StripePayItemHistory01, pm);
                    break;

                case HistoryType.stripe02:
                    UpdateHistory(Program.settings.StripePayItemHistory02, pm);
                    break;

                case HistoryType.stripe03:
                    UpdateHistory(Program.settings.StripePayItemHistory03, pm);
                    break;

                case HistoryType.stripe04:
                    UpdateHistory(Program.settings.StripePayItemHistory04, pm);
                    break;

                case HistoryType.stripe05:
                    UpdateHistory(Program.settings.StripePayItemHistory05, pm);
                    break;

                case HistoryType.seperator:
                    UpdateHistory(Program.settings.SeperatorPayItemHistory, pm);
                    break;

                case HistoryType.chevron:
                    UpdateHistory(Program.settings.ChevronPayItemHistory, pm);
                    break;

            }
        }

        /// <summary>
        /// Called to update the pavement marking database for the selected history type
        /// </summary>
        /// <param name="history"></param>
        /// <param name="pm"></param>
        private static void UpdateHistory(List<PavementMarking> history, PavementMarking pm)
        {
            // An empty history just receives the item. Otherwise an entry with the same
            // PayitemDisplay text is replaced rather than duplicated.
            if (history.Count > 0)
            {
                foreach (PavementMarking o in history)
                {
                    if (o.PayitemDisplay.Equals(pm.PayitemDisplay) == true)
                    {
                        int i = history.IndexOf(o);
                        // A match found further down moves to the front. For example, [A,B,C] with
                        // a new B' becomes [B',A,C]. A match already at the front is replaced in
                        // place.
                        if (i > 0)
                        {
                            history.RemoveAt(i);
                            history.Insert(0, pm);                           
 
                        }
                        else
                        {
                            history.RemoveAt(i);
                            history.Insert(i, pm);
                        }

                        // Returning right after changing the list also ends the foreach, which
                        // would otherwise fail because the list changed during enumeration.
                        return;
                    }
                }


                // A new item added to a full list of 10 pushes out the oldest, which is the last
                // entry, so the list stays at 10.
                if (history.Count == 10)
                {
                    history.RemoveAt(history.Count - 1);
                    history.Insert(0, pm);
                }
                else
                {
                    history.Insert(0, pm);
                }
            }
            else
            {
                history.Add(pm);
            }
        }
    }
}
