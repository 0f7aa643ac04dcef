/*
 * Lets the user pick a pavement-marking pay item from an XML pay item database shown as a tree. On
 * initialization it finds the database file: first the saved user setting, then a file under an
 * organization folder read from the machine registry, and finally a file dialog. It deserializes
 * the file with XmlSerializer into pid and builds the tree. LoadTreeView rebuilds the whole tree
 * from pid each time the search filter changes. OK stores SelectedPayItemHeader and
 * SelectedPayItem and closes with DialogResult true for the caller to read, and the window size is
 * restored from and saved to Program.settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Forms;
 

namespace PavementMarkingTool
{
    public partial class PayItemDatabaseWindow
    {
        /// <summary>
        /// Deserialized database. It stays null when no file is found or loading throws, and
        /// LoadTreeView then leaves the tree empty.
        /// </summary>
        PayitemDatabase pid;

        bool DontShow
        {
            get;
        }

        public string SelectedPayItemHeader
        {
            get; set;
        }

        public PayItem SelectedPayItem
        {
            get; set;
        }

        /// <summary>
        /// Search text set by ButtonSearch_Click. When it is empty or whitespace, every stripe or
        /// skip pay item is shown; otherwise getPayItems compares it case-insensitively against
        /// each item's header text.
        /// </summary>
        private string FilterString = string.Empty;

        public PayItemDatabaseWindow()
        {
            InitializeComponent();
        }

        private void PIDWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void PIDWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The size saved here is read back in PIDWindow_Initialized, so the next dialog
                // opens at the same size. Errors are logged, not rethrown, so a settings failure
                // does not stop the window from closing.
                Program.settings.PayItemDialogWidth = Width;
                Program.settings.PayItemDialogHeight = Height;
                Program.settings.SaveSettings();
            }
            catch (Exception ex) {Program.LogEx(ex); }
        }

        private string BrowseForDbPath()
        {
            // Returns the chosen path, or an empty string when the user cancels. This is the
            // WinForms dialog, disposed by the using declaration.
            using var ofd = new OpenFileDialog
            {
                Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*",
                Multiselect = false,
                Title = "Payitem Database"
            };
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return ofd.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the pay item database file, first from the user settings,
        /// then from the organization path in the registry.
        /// </summary>
        /// <returns>The file path, or an empty string if none was found.</returns>
        private string GetPayItemDatabaseLocation()
        {
            var userPayItemDatabaseLocation = Properties.Settings.Default.userPayItemDatabaseLocation;
            if (File.Exists(userPayItemDatabaseLocation))
            {
                return userPayItemDatabaseLocation;
            }

            // A saved path whose file no longer exists is cleared and persisted before the
            // fallback, so the stale path is not tried again.
            Properties.Settings.Default.userPayItemDatabaseLocation = string.Empty;
            Properties.Settings.Default.Save();

            userPayItemDatabaseLocation = string.Empty;
            // The fallback reads an organization folder from a LocalMachine registry key. A
            // missing key or an empty value returns the empty string.
            var ofcPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            if (ofcPath == null)
                return userPayItemDatabaseLocation;
            var organizationPath = ofcPath.GetValue("PELTELIN_ORGANIZATION") as string;
            ofcPath.Dispose();
            if (string.IsNullOrEmpty(organizationPath))
                return userPayItemDatabaseLocation;
            // Appends the standards-data relative path to the organization folder. Only when that
            // file exists is it returned and saved as the user setting.
            var path = Path.Combine(organizationPath, @"PELTELIN\StandardsData\payitemdb.xml");
            if (File.Exists(path))
            {
                userPayItemDatabaseLocation = path;
                Properties.Settings.Default.userPayItemDatabaseLocation = userPayItemDatabaseLocation;
                Properties.Settings.Default.Save();
            }
            return userPayItemDatabaseLocation;
        }

        private void PIDWindow_Initialized(object sender, EventArgs e)
        {
            try
            {
                // The size is restored only when Program.settings exists. If no file is found and
                // the browse is cancelled, the early return leaves pid null and the tree empty.
                string filepath = GetPayItemDatabaseLocation();
                if (Program.settings != null)
                {
                    this.Width = Program.settings.PayItemDialogWidth;
                    this.Height = Program.settings.PayItemDialogHeight;
                }

                if (!File.Exists(filepath))
                {
                    filepath = BrowseForDbPath();
                    if (!File.Exists(filepath)) {return; }
                }
                // A malformed file makes Deserialize throw. The catch logs it, the tree is not
                // built, and the path is not saved.
                using (TextReader reader = new StreamReader(filepath))
                {
                    var serializer = new XmlSerializer(typeof(PayitemDatabase));
                    pid = (PayitemDatabase)serializer.Deserialize(reader);
                }
                LoadTreeView();

                //If we find a valid path write it to user settings.
                Properties.Settings.Default.userPayItemDatabaseLocation = filepath;
                Properties.Settings.Default.Save();

            }
            catch (Exception ex) {Program.LogEx(ex); }
        }

        private void LoadTreeView()
        {
            // The tree is cleared and rebuilt from pid on every call, so each search starts from
            // the full database. Top-level categories are kept only when their title contains
            // "Pavement Markings" (case-sensitive), and such a node is added even if nothing under
            // it matches.
            TreeViewPayItem.Items.Clear();
            if (pid == null) {return; }
            foreach (var cat in pid.Categories)
            {
                if (cat.Title.Contains("Pavement Markings"))
                {
                    var TVI = new TreeViewItem();
                    TVI.Header = cat.Title;
                    TreeViewPayItem.Items.Add(TVI);
                    // Sub-categories are added before the category's own pay items, so child
                    // categories list above items in each node.
                    getCategories(TVI, cat.Categories);
                    getPayItems(TVI, cat);
                }
            }
            InitializeExpander();
        }

        /// <summary>
        /// Depth-first recursion. A sub-category is attached to its parent only if, after its own
        /// recursion, it has at least one child. For example, a category whose sub-categories hold
        /// no stripe or skip items ends with Items.Count 0 and is dropped, so empty branches are
        /// pruned.
        /// </summary>
        private void getCategories(TreeViewItem n, System.Collections.Generic.List<Category> cats)
        {
            foreach (var cat in cats)
            {
                var TVI = new TreeViewItem();
                TVI.Header = cat.Title;
                
                getCategories(TVI, cat.Categories);
                getPayItems(TVI, cat);
                
                if (TVI.Items.Count > 0)
                {
                    n.Items.Add(TVI);
                }
            }
        }

        private void getPayItems(TreeViewItem n, Category cat)
        {
            if (cat.PayItems == null) { return; }
            foreach (var pI in cat.PayItems)
            {
                // Lower-cased description and layer are checked for "stripe" or "skip". Items
                // failing this are never shown, whatever the filter.
                if(pI.attributes.Description.ToLower().Contains("stripe") || pI.attributes.Layer.ToLower().Contains("stripe") ||
                    pI.attributes.Description.ToLower().Contains("skip") || pI.attributes.Layer.ToLower().Contains("skip"))
                {
                    // Header is "Id - Description - Layer". The filter is matched against this
                    // whole string after lower-casing both sides, so a search for "skip" matches
                    // an item whose layer contains "SKIP".
                    var strTVIText = pI.attributes.Id + " - " + pI.attributes.Description + " - " + pI.attributes.Layer;

                    bool acceptItem = false;
                    if (string.IsNullOrWhiteSpace(FilterString))
                    {
                        acceptItem = true;
                    }
                    else
                    {
                        if (strTVIText.ToLower().Contains(FilterString.ToLower()))
                        {
                            acceptItem = true;
                        }
                    }

                    if (acceptItem == true)
                    {
                        var TVI = new TreeViewItem();
                        TVI.Header = strTVIText;
                        // The Tag carries the PayItem so ButtonOk_Click can hand it back. Category
                        // nodes leave Tag unset.
                        TVI.Tag = pI;
                        n.Items.Add(TVI);
                    }
                }
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The trimmed text becomes the filter, and the tree is rebuilt and re-expanded
                // with it.
                FilterString = TextBoxSearch.Text.Trim();
                LoadTreeView();
            }
            catch (Exception ex ) {Program.LogEx(ex); }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // False makes the caller's DialogResult == true check fail, so no selection is used.
            DialogResult = false;
            Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tree holds TreeViewItem objects directly, so the selected item casts to
                // TreeViewItem. With nothing selected, the click returns and the window stays
                // open.
                var item = (TreeViewItem)TreeViewPayItem.SelectedItem;

                if (item == null) return;

                // For a pay item node this is the "Id - Description - Layer" text; for a category
                // node it is the category title.
                SelectedPayItemHeader = item.Header.ToString();
                // Category nodes have no Tag, so choosing one gives a null SelectedPayItem with
                // DialogResult true.
                SelectedPayItem = (PayItem)item.Tag;
                DialogResult = true;
                Close();
            }
            catch(Exception ex) {Program.LogEx(ex); }
        }

        /// <summary>
        /// Expand all nodes under the root
        /// node.
        /// </summary>
        /// <param name="rootitem"> Node to expanded it's child nodes. </param>
        private void ExpandAllNodes(TreeViewItem rootitem)
        {
            // Descendants are expanded before their parent. rootitem itself is left unchanged, and
            // callers set it.
            foreach (TreeViewItem item in rootitem.Items)
            {
                if (item != null)
                {
                    ExpandAllNodes(item);
                    item.IsExpanded = true;
                }
            }
        }
        /// <summary>
        /// Collapse all nodes under the root
        /// node.
        /// </summary>
        /// <param name="rootitem"> Node to collapse it's child node.</param>
        private void CollapseAllNodes(TreeViewItem rootitem)
        {
            // Mirrors ExpandAllNodes: descendants are collapsed first, and rootitem is left to the
            // caller.
            foreach (TreeViewItem item in rootitem.Items)
            {
                if (item != null)
                {
                    CollapseAllNodes(item);
                    item.IsExpanded = false;
                }
            }
        }
        /// <summary>
        /// Expands every root node of the tree view
        /// together with all of its child nodes.
        /// </summary>
        private void InitializeExpander()
        {
            // Runs at the end of every LoadTreeView, so the initial load and each search show the
            // tree fully expanded.
            foreach (TreeViewItem item in TreeViewPayItem.Items)
            {
                if (item != null)
                {
                    ExpandAllNodes(item);
                    item.IsExpanded = true;
                }
            }
        }

        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeExpander();
            }
            catch (Exception ex) {Program.LogEx(ex); }
        }

        private void ButtonCollapse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collapses each root node after all of its descendants, the reverse of
                // InitializeExpander.
                foreach (TreeViewItem item in TreeViewPayItem.Items)
                {
                    if (item != null)
                    {
                        CollapseAllNodes(item);
                        item.IsExpanded = false;
                    }
                }
            }
            catch (Exception ex) {Program.LogEx(ex); }
        }
    }
}
