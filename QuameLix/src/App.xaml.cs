/*
 * Builds the dependency container, registers four navigable screens by name and six dialog views
 * by their view model types, then gives each screen and the main window its view model from
 * ViewModelLocator and shows the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using QuameLix.Infrastructure.Navigation;
using QuameLix.Infrastructure.Wpf;
using QuameLix.ViewModels;
using QuameLix.Views;
using Unity;

namespace QuameLix
{
    /// <summary>
    /// The start: registers the screens and dialogs, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // base.OnStartup runs first so Application's Startup event handlers fire before any
            // screen is made.
            base.OnStartup(e);
            var container = DiConfig.GetContainer();

            // The screens are registered before ViewModelLocator is first touched, since its
            // MainViewModel navigates to "LoadReports" as it is made.
            var screens = new Dictionary<string, ContentControl>
            {
                { "LoadReports", new LoadReportsView() },
                { "OpenReport", new OpenReportView() },
                { "ReportContentsTree", new ReportContentsTreeView() },
                { "SearchResults", new SearchResultsView() },
            };
            var navigationService = container.Resolve<INavigationService>();
            foreach (var screen in screens)
            {
                // The keys are the names navigation goes by, so a key changed here must change
                // wherever that screen is navigated to, as with LoadReports.
                navigationService.RegisterView(screen.Key, screen.Value);
            }

            var dialogService = container.Resolve<IDialogService>();
            // Each pair ties a dialog's view model type to the view shown for it.
            dialogService.RegisterView<FilterOptionsViewModel, FilterOptionsView>();
            dialogService.RegisterView<SearchOptionsViewModel, SearchOptionsView>();
            dialogService.RegisterView<DownloadProgressViewModel, DownloadProgressView>();
            dialogService.RegisterView<FilterProgressViewModel, FilterProgressView>();
            dialogService.RegisterView<ErrorDialogViewModel, ErrorDialogView>();
            dialogService.RegisterView<NodeStatsViewModel, NodeStatsView>();

            MainWindow = new MainWindow { DataContext = ViewModelLocator.MainViewModel };
            // These are the same view instances registered above, so setting DataContext here
            // reaches what navigation shows.
            screens["LoadReports"].DataContext = ViewModelLocator.LoadReportsViewModel;
            screens["OpenReport"].DataContext = ViewModelLocator.OpenReportViewModel;
            screens["ReportContentsTree"].DataContext = ViewModelLocator.TreeViewModel;
            screens["SearchResults"].DataContext = ViewModelLocator.SearchViewModel;
            MainWindow.Show();
        }
    }
}
