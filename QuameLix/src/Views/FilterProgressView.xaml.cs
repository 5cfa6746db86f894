/*
 * Takes the FilterProgressViewModel passed to its constructor as its DataContext, after
 * InitializeComponent, for its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class FilterProgressView : UserControl
    {
        public FilterProgressView(FilterProgressViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
