/*
 * A WPF control bound to Program.settings for placing separation stripes in MicroStation. It fills
 * a combo box from the separator pay item history and lets the user add to that history through
 * PayItemDatabaseWindow. Its buttons start MicroStation interactive commands: angle by two points,
 * alignment selection, alignment association, and separation placement. Drawing resolves the combo
 * text to a PavementMarking in Program.iStripe, clears the two separation lines on Program.fdotpmt
 * and any highlights, then installs the SeparationPlacement tool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public partial class SeparationControl
    {
        public SeparationControl()
        {
            InitializeComponent();
            // XAML bindings read and write the shared settings object directly.
            DataContext = Program.settings;

            // show points, hide DWG stuff
            ExpanderControlPoints.Visibility = Visibility.Visible;
            ExpanderSepPointsDWG.Visibility = Visibility.Collapsed;
            try
            {
                // Settings are saved and reloaded before the history is read, so the combo box
                // lists the history as it comes back from storage.
                Program.settings.SaveSettings();
                Program.settings.LoadSettings();

                ComboBoxSeperatorStripe.Items.Clear();
                foreach (PavementMarking pm in Program.settings.SeperatorPayItemHistory)
                {
                    ComboBoxSeperatorStripe.Items.Add(pm);
                }
                if (ComboBoxSeperatorStripe.Items.Count > 0)
                {
                    // The first history entry is preselected whenever the history is not empty.
                    ComboBoxSeperatorStripe.SelectedIndex = 0;
                }
            }
            catch (Exception ex) {Program.LogEx(ex); }

        }

        private void ButtonAngleByTwoPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.microstation.CommandState.StartPrimitive(new Angle2Points(), false);
            }
            catch (Exception ex) {Program.LogEx(ex); }
        }

        //------------------------------------DRAW STRIPES----------------------------------------------------------------------------
        private void ButtonDrawStripes_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // An empty list or blank combo text shows a message and returns before
                // Program.iStripe or any line state is changed.
                if (ComboBoxSeperatorStripe.Items.Count == 0)
                {
                    Active.InfoMessage("Select pay item and try again.");
                    return;
                }

                if (ComboBoxSeperatorStripe.Text.Trim().Length  == 0)
                {
                    Active.InfoMessage("Select pay item and try again.");
                    return;
                }

                // The marking is looked up by the combo box's text in the separator history.
                Program.iStripe = PavementMarking.GetPavementMarkingFromName(Program.settings.SeperatorPayItemHistory, ComboBoxSeperatorStripe.Text);

                //  line needs to be reset each time using the tool SeparationPlacement()
                Program.fdotpmt.separation_firstline = null;
                Program.fdotpmt.separation_secondline = null;

                // Highlights left from earlier selections are removed before the new placement
                // tool starts.
                ElementUtility.RemoveAllHighlightsFromDrawing();

                SelectStripingElementTool.InstallNewInstance("Separation Placement", new SeparationPlacement());
            }
            catch (Exception ex) {Program.LogEx(ex); }

        }

        private void ButtonSelectPayItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal. On true, the selected pay item is wrapped in a new PavementMarking, added
                // to the separator history, settings are saved and reloaded, and the combo box is
                // rebuilt. Cancel leaves the history unchanged.
                var dlg = new PayItemDatabaseWindow();
                dlg.ShowDialog();
                if (dlg.DialogResult == true)
                {
                    PavementMarking pm = new PavementMarking(dlg.SelectedPayItem);
                    mainuserform.AddPavementMarkingHistory(mainuserform.HistoryType.seperator, pm);
                    Program.settings.SaveSettings();
                    Program.settings.LoadSettings();

                    UpdateSeperationStripingDropdown(pm);
                }
            }
            catch (Exception ex) { Program.LogEx(ex); }
        }

        private void UpdateSeperationStripingDropdown(PavementMarking selectedPM)
        {
            // Rebuilds the list from the current separator history and selects index 0 when any
            // entry exists.
            ComboBoxSeperatorStripe.Items.Clear();

            foreach(PavementMarking pm in Program.settings.SeperatorPayItemHistory)
            {
                ComboBoxSeperatorStripe.Items.Add(pm);
            }

            if ( ComboBoxSeperatorStripe.Items.Count > 0)
            {
                ComboBoxSeperatorStripe.SelectedIndex = 0;
            }

        }

        private void ButtonSelectEntity1_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ButtonSelectEntity2_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ButtonSelectPoint_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonSelectAlignment_Click(object sender, RoutedEventArgs e)
        {
            Program.microstation.CommandState.StartLocate(new SelectAlignment());
        }

        private void ButtonAssocAlignment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With a selection, each element is offered to AttachAlignment and the successes
                // are counted for the message. Without one, the interactive AssociateAlignment
                // locate command is started instead.
                if (Program.microstation.ActiveModelReference.AnyElementsSelected)
                {
                    int count = 0;
                    Active.InfoMessage("Processing selection...");
                    var selectEnum = Program.microstation.ActiveModelReference.GetSelectedElements();
                    while (selectEnum.MoveNext())
                    {
                        Element element = selectEnum.Current;
                        // Non-graphical or locked elements are skipped and not counted.
                        if (element.IsGraphical && !element.IsLocked)
                        {
                            // A new PayItemItemTypes is created for each element, and only a true
                            // result increments count.
                            if (new PayItemItemTypes().AttachAlignment(element))
                            {
                                count++;
                            }
                        }
                    }
                    Active.InfoMessage("Associated " + count + " pavement markings.");
                }
                else
                {
                    Program.microstation.CommandState.StartLocate(new AssociateAlignment());
                }
            }
            catch (Exception ex) { Program.LogEx(ex); }
        }
    }
}
