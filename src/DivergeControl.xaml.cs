/*
 * Backs the diverge (chevron) panel. It binds the UI to Program.settings and fills the chevron pay
 * item dropdown from the chevron history kept in settings. Its buttons start the MicroStation
 * tools that place chevrons, pick an alignment and associate markings with an alignment. Picking a
 * pay item from the database dialog pushes it onto the chevron history through
 * mainuserform.AddPavementMarkingHistory, saves and reloads settings, then rebuilds the dropdown.
 * Every handler logs exceptions through Program.LogEx instead of letting them escape to WPF.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using PavementMarkingTool.Properties;

namespace PavementMarkingTool
{
    public partial class DivergeControl : UserControl
    {
    
        public DivergeControl()
        {
            InitializeComponent();

            // UI must bound to Settings PavementMarkingTool.Properties
            this.DataContext = Program.settings;
           
            // The control-points expander starts visible and the DWG points expander starts
            // hidden.
            ExpanderControlPoints.Visibility = Visibility.Visible;
            ExpanderDivPointsDWG.Visibility = Visibility.Collapsed;
            try
            {
                // Settings are saved and then reloaded, so the history list read below comes from
                // the freshly reloaded settings object.
                Program.settings.SaveSettings();
                Program.settings.LoadSettings();

                ComboBoxChevronStripe.Items.Clear();
                foreach (PavementMarking o in Program.settings.ChevronPayItemHistory) ComboBoxChevronStripe.Items.Add(o);

                // The first entry is the most recently used pay item, because the history keeps
                // its newest item at the front.
                if (ComboBoxChevronStripe.Items.Count > 0) ComboBoxChevronStripe.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }



        //DIRECT DISTANCE LINE CHEVRONS
        private void ButtonDrawChevrons_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // There are two guards: an empty history list, and a dropdown whose text is blank
                // or whitespace. Either one stops placement with a message.
                if (ComboBoxChevronStripe.Items.Count == 0)
                {
                    Active.InfoMessage("Select pay item and try again.");
                    return;
                }

                if (ComboBoxChevronStripe.Text.Trim().Length == 0)
                {
                    Active.InfoMessage("Select pay item and try again.");
                    return;
                }

                // The marking is looked up by the dropdown's displayed text within the chevron
                // history and stored in the shared Program.iStripe, where the placement tool can
                // reach it.
                Program.iStripe = PavementMarking.GetPavementMarkingFromName(Program.settings.ChevronPayItemHistory, ComboBoxChevronStripe.Text);
                // Clear the fdotpmt first and second line 
                Program.fdotpmt.separation_firstline = null;
                // Both separation lines on the shared Program.fdotpmt object are reset, so no
                // lines picked in a previous session carry over into this placement.
                Program.fdotpmt.separation_secondline = null;

                ElementUtility.RemoveAllHighlightsFromDrawing();


                // Placement continues inside the installed element selection tool. This handler
                // returns as soon as the tool is installed.
                SelectStripingElementTool.InstallNewInstance("Diverge Placement", new DivergePlacement());


            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        private void ButtonSelectPayItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                PayItemDatabaseWindow payItemDialog = new PayItemDatabaseWindow();
                payItemDialog.ShowDialog();
                // Nothing changes if the dialog is cancelled or closed.
                if (payItemDialog.DialogResult == true)
                {
                    PavementMarking newpm = new PavementMarking(payItemDialog.SelectedPayItem);
                    // The new marking moves to the front of the chevron history, or replaces an
                    // entry with the same display text. That change is only in memory until the
                    // SaveSettings call that follows.
                    mainuserform.AddPavementMarkingHistory(mainuserform.HistoryType.chevron, newpm);
                    Program.settings.SaveSettings();
                    Program.settings.LoadSettings();

                    // The dropdown is rebuilt from the reloaded history and its first entry is
                    // selected, which is where the new item was placed.
                    UpdateChevronStripingDropdown(newpm);
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        private void UpdateChevronStripingDropdown(PavementMarking selectedPM)
        {
            ComboBoxChevronStripe.Items.Clear();
            // The items are rebuilt from scratch on every call. The argument passed in plays no
            // part in the result.
            foreach (PavementMarking o in Program.settings.ChevronPayItemHistory) ComboBoxChevronStripe.Items.Add(o);

            if (ComboBoxChevronStripe.Items.Count > 0) ComboBoxChevronStripe.SelectedIndex = 0;
        }
        //User control button events.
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
            // Starts a MicroStation locate command, and the SelectAlignment handler then processes
            // the element the user picks.
            Program.microstation.CommandState.StartLocate(new SelectAlignment());

        }

        private void ButtonAssocAlignment_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                //  Check if elements are alreaed selected
                if (Program.microstation.ActiveModelReference.AnyElementsSelected)
                {
                    int count = 0;
                    Active.InfoMessage("Processing selection...");
                    ElementEnumerator ee = Program.microstation.ActiveModelReference.GetSelectedElements();
                    while (ee.MoveNext())
                    {
                        Element element = ee.Current;

                      
                        // Only graphical, unlocked elements are tried. The count includes only
                        // those for which AttachAlignment reports success. For example, 5 selected
                        // elements with 1 locked and 1 failing attach give "Associated 3 pavement
                        // markings."
                        if (
                            element.IsGraphical &&
                            !element.IsLocked
                            )
                        {
                            if (new PayItemItemTypes().AttachAlignment(element))
                            {
                                count += 1;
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
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }
    }
}
