/*
 * WPF panel for laying out up to six pavement-marking stripes and for tying markings to an
 * alignment. Slot 00 must always hold a pay item; slots 01 to 05 are used only when their check
 * boxes are ticked. Each slot's combo box is filled from its own pay item history list in
 * Program.settings. When drawing starts, the panel validates every slot and resolves each used one
 * into the matching shared Program.StripeNN field. Only then does it hand control to a
 * MicroStation locate or primitive command, depending on the striping method.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using MicroStationDGN = Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    /// <summary>
    /// Interaction logic for StripingControl.xaml
    /// </summary>
    public partial class StripingControl : System.Windows.Controls.UserControl
    {
        #region - Form Loading -
        private Window parentWindow { get; set; }
        public StripingControl()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against the shared settings object, so values edited
            // here are the ones SaveSettings writes out when the main form closes.
            this.DataContext = Program.settings;

            // Hidden, unlike Collapsed, still reserves layout space for the DWG expander while
            // keeping it out of view.
            ExpanderControlPoints.Visibility = Visibility.Visible;
            ExpanderControlPointsDWG.Visibility = Visibility.Hidden;

            try
            {
                StripeUtility.ClearElementData();

                // The save-then-load pair runs before any combo box is filled, so the combo boxes
                // are built from the histories as reloaded.
                Program.settings.SaveSettings();
                Program.settings.LoadSettings();

                // The slot numbers must line up across the combo box, the history list, the
                // HistoryType value and the Program.StripeNN field used in the other methods.
                UpdateStripingComboBox(ComboBoxStripe00, Program.settings.StripePayItemHistory00);
                UpdateStripingComboBox(ComboBoxStripe01, Program.settings.StripePayItemHistory01);
                UpdateStripingComboBox(ComboBoxStripe02, Program.settings.StripePayItemHistory02);
                UpdateStripingComboBox(ComboBoxStripe03, Program.settings.StripePayItemHistory03);
                UpdateStripingComboBox(ComboBoxStripe04, Program.settings.StripePayItemHistory04);
                UpdateStripingComboBox(ComboBoxStripe05, Program.settings.StripePayItemHistory05);
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }
        #endregion

        #region - Striping Methods -
        /// <summary>
        /// Verifies text is in the striping method combobox
        /// </summary>
        private bool VeriryStripingMethod()
        {
            // Checks the combo box text rather than its selected item, so any non-empty text
            // passes.
            if (string.IsNullOrEmpty(ComboStripingMethod.Text))
            {
                Active.InfoMessage("Select a striping method and try again.");
                return false;
            }

            return true;
        }
        #endregion

        #region - User Control Utility -
        /// <summary>
        /// Checks to make sure a pay item is selected in the combobox before moving on
        /// </summary>
        private bool VerifyPayItemSelection(ComboBox comboBox, Button button)
        {
            // Only checks that the list has entries. UpdateStripingComboBox selects index 0
            // whenever it adds items, so a non-empty box normally has a selection.
            if (comboBox.Items.Count == 0)
            {
                Active.InfoMessage($"Select {button.Content} pay item and try again.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verifies the pay item is selected if the checkbox is checked
        /// </summary>
        private bool VerifySelection(ComboBox comboBox, Button button, CheckBox checkBox)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) check box counts as
            // unchecked and its slot is skipped.
            if (checkBox.IsChecked == true)
            {
                if (VerifyPayItemSelection(comboBox, button) == false)
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Takes the string from the selected pay item and assigns its the stripe object
        /// </summary>
        private bool CreateStripe(ref PavementMarking stripe, List<PavementMarking> stripePayItemHistory, ComboBox comboBox, Button button)
        {
            // The match compares the combo text exactly, and case-sensitively, with each marking's
            // PayitemDisplay ("Id-Description"), and returns null when nothing matches.
            stripe = PavementMarking.GetPavementMarkingFromName(stripePayItemHistory, comboBox.Text);

            if (stripe == null)
            {
                Program.InitializeStripes();
                Active.InfoMessage($"Failed to locate definition of pay item: {button.Content}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overload for the optional slots. When the box is unchecked it returns true without
        /// assigning, so the ref target keeps whatever value it already held.
        /// </summary>
        private bool CreateStripe(ref PavementMarking stripe, List<PavementMarking> stripePayItemHistory, ComboBox comboBox, Button button, CheckBox checkBox)
        {
            if (checkBox.IsChecked == true)
                if (CreateStripe(ref stripe, stripePayItemHistory, comboBox, button) == false)
                    return false;

            return true;
        }

#endregion

        #region - Direction Buttons -
        /// <summary>
        /// Turns off the point buffer unless the element points striping method is used
        /// </summary>
        private void ComboStripingMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change to a method other than element points clears userPointBuffer. Choosing
            // element points leaves the setting as it was.
            if (!StripeUtility.StripingMethodElementPoints)
            {
                Properties.Settings.Default.userPointBuffer = false;
            }
        }

        /// <summary>
        /// Kicks off the striping process
        /// </summary>
        private void ButtonDrawStripes_Click(object sender, RoutedEventArgs e)
        {
            // Order matters. All six slots are validated before any is resolved, so a bad optional
            // slot stops the run before a single Program.StripeNN field is assigned.
            // Program.InitializeStripes runs before the resolving steps, and the first failure at
            // any step returns without starting a command.
            try
            {
                Button button = sender as Button;

                if (button == null)
                    return;

                if (VeriryStripingMethod() == false)
                    return;

                Program.InitializeStripes();

                if (VerifyPayItemSelection(ComboBoxStripe00, ButtonSelectStripe00) == false)
                    return;

                if (VerifySelection(ComboBoxStripe01, ButtonSelectStripe01, CheckBoxStripe01) == false)
                    return;

                if (VerifySelection(ComboBoxStripe02, ButtonSelectStripe02, CheckBoxStripe02) == false)
                    return;

                if (VerifySelection(ComboBoxStripe03, ButtonSelectStripe03, CheckBoxStripe03) == false)
                    return;

                if (VerifySelection(ComboBoxStripe04, ButtonSelectStripe04, CheckBoxStripe04) == false)
                    return;

                if (VerifySelection(ComboBoxStripe05, ButtonSelectStripe05, CheckBoxStripe05) == false)
                    return;

                // Slot 00 uses the overload without a check box, so it is resolved every time.
                if (CreateStripe(ref Program.Stripe00, Program.settings.StripePayItemHistory00, ComboBoxStripe00, ButtonSelectStripe00) == false)
                    return;

                if (CreateStripe(ref Program.Stripe01, Program.settings.StripePayItemHistory01, ComboBoxStripe01, ButtonSelectStripe01, CheckBoxStripe01) == false)
                    return;

                if (CreateStripe(ref Program.Stripe02, Program.settings.StripePayItemHistory02, ComboBoxStripe02, ButtonSelectStripe02, CheckBoxStripe02) == false)
                    return;

                if (CreateStripe(ref Program.Stripe03, Program.settings.StripePayItemHistory03, ComboBoxStripe03, ButtonSelectStripe03, CheckBoxStripe03) == false)
                    return;

                if (CreateStripe(ref Program.Stripe04, Program.settings.StripePayItemHistory04, ComboBoxStripe04, ButtonSelectStripe04, CheckBoxStripe04) == false)
                    return;

                if (CreateStripe(ref Program.Stripe05, Program.settings.StripePayItemHistory05, ComboBoxStripe05, ButtonSelectStripe05, CheckBoxStripe05) == false)
                    return;

                // Freeform striping starts a primitive command that collects points directly.
                // Every other method starts a locate command, which waits for the user to identify
                // an element.
                if (StripeUtility.StripingMethodFreeform)
                {
                    Program.microstation.CommandState.StartPrimitive(new StripeCommandFreeform(), false);
                }
                else
                {
                    // this is what starts the locating circle moving on the screen to wait for points
                    Program.microstation.CommandState.StartLocate(new StripeCommand());
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }
        #endregion

        #region - Select Stripe Buttons -
        /// <summary>
        /// Reusable function for showing the PayItem Database
        /// </summary>
        /// <param name="historyType"></param>
        /// <param name="comboBoxStripe"></param>
        /// <param name="stripePayItemHistory"></param>
        private void SelectStripe(mainuserform.HistoryType historyType, ComboBox comboBoxStripe, List<PavementMarking> stripePayItemHistory)
        {
            try
            {
                // ShowDialog blocks until the window closes. Cancelling, or any result other than
                // true, leaves the history and the combo box unchanged.
                PayItemDatabaseWindow window = new PayItemDatabaseWindow();
                window.ShowDialog();

                if (window.DialogResult == true)
                {
                    // Building the marking parses its stripe and skip lengths from the chosen pay
                    // item.
                    PavementMarking pm = new PavementMarking(window.SelectedPayItem);

                    mainuserform.AddPavementMarkingHistory(historyType, pm);

                    // The new entry is saved and read back before the combo box is rebuilt from
                    // the history list.
                    Program.settings.SaveSettings();
                    Program.settings.LoadSettings();

                    UpdateStripingComboBox(comboBoxStripe, stripePayItemHistory);
                }
            }
            catch (Exception e)
            {
                Program.LogEx(e);
            }
        }

        /// <summary>
        /// Each handler differs only in the slot it passes: the matching HistoryType, combo box and
        /// history list.
        /// </summary>
        private void ButtonSelectStripe00_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe00, ComboBoxStripe00, Program.settings.StripePayItemHistory00);
        }

        private void ButtonSelectStripe01_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe01, ComboBoxStripe01, Program.settings.StripePayItemHistory01);
        }

        private void ButtonSelectStripe02_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe02, ComboBoxStripe02, Program.settings.StripePayItemHistory02);
        }

        private void ButtonSelectStripe03_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe03, ComboBoxStripe03, Program.settings.StripePayItemHistory03);
        }

        private void ButtonSelectStripe04_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe04, ComboBoxStripe04, Program.settings.StripePayItemHistory04);
        }

        private void ButtonSelectStripe05_Click(object sender, RoutedEventArgs e)
        {
            SelectStripe(mainuserform.HistoryType.stripe05, ComboBoxStripe05, Program.settings.StripePayItemHistory05);
        }
        #endregion

        #region - Control -
        // for update in combobox
        private void UpdateStripingComboBox(ComboBox comboBoxStriping, List<PavementMarking> stripePayItemHistory)
        {
            // The combo box holds the PavementMarking objects themselves, in history order, so it
            // mirrors the list exactly.
            comboBoxStriping.Items.Clear();

            foreach (PavementMarking pm in stripePayItemHistory)
            {
                comboBoxStriping.Items.Add(pm);
            }

            // The first history entry becomes the default pick. An empty history leaves no
            // selection, which VerifyPayItemSelection then rejects.
            if (comboBoxStriping.Items.Count > 0)
                comboBoxStriping.SelectedIndex = 0;
        }

        // for plan view entity selection
        private void ButtonSelectEntity_Click(object sender, RoutedEventArgs e)
        {

        }

        // for plan view begin and end point selection
        private void ButtonSelectPoint_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }
#endregion

        #region - Alignments -
        private void ButtonSelectAlignment_Click(object sender, RoutedEventArgs e)
        {
            // The SelectAlignment handler receives the element the user identifies once the locate
            // starts.
            MicroStationDGN.ILocateCommandEvents locateCommandEvents = new SelectAlignment();

            Program.microstation.CommandState.StartLocate(locateCommandEvents);
        }

        private void ButtonAssocAlignment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With a selection already made, markings are associated in place. Otherwise the
                // user is prompted to locate elements through AssociateAlignment.
                if (Program.microstation.ActiveModelReference.AnyElementsSelected)
                {
                    int iAssociated = 0;

                    Active.InfoMessage("Processing selection...");

                    // if items selected in manipulate mode
                    MicroStationDGN.ElementEnumerator elementsEnumerator = Program.microstation.ActiveModelReference.GetSelectedElements();

                    while (elementsEnumerator.MoveNext())
                    {
                        MicroStationDGN.Element element = elementsEnumerator.Current;

                        // Non-graphical and locked elements are skipped without being counted.
                        if (element.IsGraphical && !element.IsLocked)
                        {
                            PayItemItemTypes markingType = new PayItemItemTypes();

                            // The count rises only when AttachAlignment reports success. For
                            // example, five selected elements with two locked and one rejected
                            // give "Associated 2 pavement markings."
                            if (markingType.AttachAlignment(element))
                                iAssociated++;

                        }
                    }

                    Active.InfoMessage("Associated " + iAssociated.ToString() + " pavement markings.");
                }
                else
                {
                    MicroStationDGN.ILocateCommandEvents locateCommandEvents = new AssociateAlignment();
                    Program.microstation.CommandState.StartLocate(locateCommandEvents);
                }

            }
            catch (Exception ex)
            {
                // Failures are logged rather than shown, so the status line may still read
                // "Processing selection...".
                Program.LogEx(ex);
            }
        }
        #endregion
    }
}
