/*
 * Takes the NodeStatsViewModel passed to its constructor as its DataContext, after
 * InitializeComponent, for its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class NodeStatsView : UserControl
    {
        public NodeStatsView(NodeStatsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
