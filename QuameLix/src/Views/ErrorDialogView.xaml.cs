/*
 * Takes the ErrorDialogViewModel passed to its constructor as its DataContext, after
 * InitializeComponent, for its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using QuameLix.ViewModels;

namespace QuameLix.Views
{
    public partial class ErrorDialogView : UserControl
    {
        public ErrorDialogView(ErrorDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
