/*
 * Connects the folder tree, and the item list or thumbnails, to the TreeViewModel in its
 * DataContext. Selecting a tree folder runs the list and folder-selected commands for it, and
 * expanding a node runs the expand command for its TreeItem. Double-clicking a folder in the list
 * selects it in the tree, which sends it down the same selection path. The statistics and save
 * actions use the items selected in whichever of the list and the thumbnails is shown.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using QuameLix.Models;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class ReportContentsTreeView : UserControl
    {
        public ReportContentsTreeView()
        {
            InitializeComponent();
        }

        private TreeViewModel ViewModel => (TreeViewModel)DataContext;

        /// <summary>
        /// The items selected in whichever of the list and the thumbnails is shown.
        /// </summary>
        private IList SelectedItems => Items.Visibility == Visibility.Visible ? Items.SelectedItems : Thumbnails.SelectedItems;

        private void Folders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ShowFolder(e.NewValue as TreeItem);
        }

        private void Folders_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested nodes, so OriginalSource is the node actually
            // expanded, not the tree.
            ViewHelpers.Run(ViewModel.TreeViewFolderExpandedCommand, (e.OriginalSource as TreeViewItem)?.DataContext as TreeItem);
        }

        private void Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var folder = ((Selector)sender).SelectedItem as TreeItem;
            // Items of type File are ignored; any other type is handled as a folder.
            if (folder != null && folder.Type != "File")
            {
                if (folder.Parent != null)
                {
                    // Expands the parent so the folder's node is shown in the tree when it is
                    // selected.
                    folder.Parent.IsExpanded = true;
                }
                // The selection handler shows the folder.
                folder.IsSelected = true;
            }
        }

        private void ShowFolder(TreeItem folder)
        {
            // The list command runs before the folder command, and a null folder runs neither.
            ViewHelpers.Run(ViewModel.ListViewSelectedCommand, folder);
            ViewHelpers.Run(ViewModel.TreeViewFolderSelectedCommand, folder);
        }

        private void Statistics_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                // The selection is copied into a list of TreeItem, so every selected item must be
                // a TreeItem.
                ViewHelpers.Run(ViewModel.TreeViewContextMenuCommand, SelectedItems.Cast<TreeItem>().ToList());
            }
        }

        private void SaveSelected_Click(object sender, RoutedEventArgs e)
        {
            ViewHelpers.SaveSelected(ViewModel.DownloadPartialTxtReportCommand, SelectedItems, ViewModel.SelectedReport?.ReportName);
        }
    }
}
