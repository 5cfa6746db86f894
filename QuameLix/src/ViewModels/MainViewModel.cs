/*
 * Drives the main window: it keeps the active view and the active dialog as bindable state, and it
 * wires message hub events to navigation and dialogs. The constructor subscribes every handler and
 * only then navigates to "LoadReports", so the first ViewRequested already updates ActiveView.
 * currentReportModel is the state the handlers share: ReportSelectedEvent sets it, the report-list
 * paths clear it, and the filter and search handlers do nothing while it is null. Dialogs reach
 * the window through DialogRequested, and each dialog's Closed event hides it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuameLix.Events;
using QuameLix.Infrastructure.Navigation;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Models;

namespace QuameLix.ViewModels {
    public class MainViewModel : ViewModelBase {
        private readonly IDialogService dialogService;
        private readonly IMessageHub messageHub;
        private ReportModel currentReportModel;

        public MainViewModel(IDialogService dialogService, IMessageHub messageHub, INavigationService navigationService) : base() {
            this.dialogService = dialogService;
            this.messageHub = messageHub;

            // Only in the designer is the localization resource manager set here, built from App's
            // namespace plus ".Localization.Strings" so localized bindings resolve at design time.
            if (IsInDesignMode) {
                TranslationSource.Instance.ResourceManager = new System.Resources.ResourceManager(typeof(App).Namespace + ".Localization.Strings", typeof(App).Assembly);
            }

            // ShowDialog hooks HideDialog to the dialog's Closed event, so any view model closed
            // through its Close method also clears IsDialogOpen.
            dialogService.DialogRequested += (o, e) => { ShowDialog(e); };
            navigationService.ViewRequested += (o, viewName) => { ActiveView = navigationService.CurrentView; };

            // After the switch, every parameter, unknown ones included, is passed to NavigateTo;
            // the cases only adjust currentReportModel and publish events first.
            ActivateViewCommand = new RelayCommand<string>((p) => {
                // Going back to the report lists clears the stored report; the ReportContentsTree
                // case publishes it again.
                switch (p) {
                    case "LoadReports":
                        currentReportModel = null;
                        navigationService.NavigateTo("LoadReports");
                        break;
                    case "OpenReport":
                        currentReportModel = null;
                        messageHub.Publish(new ReportsLoadedEvent());
                        break;
                    case "ReportContentsTree":
                        // Republishing the stored report sends it through the ReportSelectedEvent
                        // handler, which stores it again and switches the result view back to the
                        // tree.
                        messageHub.Publish(new ReportSelectedEvent(currentReportModel));
                        break;
                    default:
                        break;
                }
                
                navigationService.NavigateTo(p);
            });

            messageHub.Subscribe<FilterEvent>((action) => {
                if (currentReportModel == null) return;
                dialogService.Show<FilterOptionsViewModel>(new FilterOptionsViewModel(currentReportModel, messageHub));
            });
            messageHub.Subscribe<ApplyFilterEvent>((action) => {
                FilterProgressViewModel dialogViewModel = new FilterProgressViewModel();
                // A progress dialog closed without a true DialogResult counts as a cancel and is
                // announced with a null CancelFilterProgressEvent.
                dialogViewModel.Closed += (o, e) => {
                    if (!dialogViewModel.DialogResult) {
                        messageHub.Publish<CancelFilterProgressEvent>(null);
                    }
                };
                dialogService.Show<FilterProgressViewModel>(dialogViewModel);
            });
            messageHub.Subscribe<SaveReportEvent>((action) => {
                DownloadProgressViewModel dialogViewModel = new DownloadProgressViewModel(messageHub);
                // Same cancel rule as the filter progress dialog, applied to downloads.
                dialogViewModel.Closed += (o, e) => {
                    if (!dialogViewModel.DialogResult) {
                        messageHub.Publish<CancelDownloadProgressEvent>(null);
                    }
                };
                dialogService.Show<DownloadProgressViewModel>(dialogViewModel);
            });

            // Closes whatever dialog is active, so it expects the filter progress dialog to still
            // be the one shown, with a DataContext implementing IDialogViewModel.
            messageHub.Subscribe<CloseFilterProgressEvent>((action) => {
                (ActiveDialog.DataContext as IDialogViewModel).Close();
            });

            messageHub.Subscribe<SearchEvent>((action) => {
                if (currentReportModel == null) return;
                // DataContext is compared by reference with the locator's tree view model. From
                // the tree, a report that already has search criteria goes straight to the
                // results; anything else opens the options dialog to set them.
                if (ActiveView.DataContext == ViewModelLocator.TreeViewModel && currentReportModel.SearchCriteria != null) {
                    messageHub.Publish(new SwitchResultViewEvent(true));
                    navigationService.NavigateTo("SearchResults");
                } else {
                    dialogService.Show<SearchOptionsViewModel>(new SearchOptionsViewModel(currentReportModel, messageHub));
                }
            });

            messageHub.Subscribe<BeginSearchEvent>((action) => {
                messageHub.Publish(new SwitchResultViewEvent(true));
                navigationService.NavigateTo("SearchResults");
            });

            messageHub.Subscribe<ReportsLoadedEvent>((s) => {
                navigationService.NavigateTo("OpenReport");
            });

            messageHub.Subscribe<ReportSelectedEvent>((m) => {
                currentReportModel = m.selectedReport;
                messageHub.Publish(new SwitchResultViewEvent(false));
                navigationService.NavigateTo("ReportContentsTree"); 
            });

            messageHub.Subscribe<ShowErrorMessageEvent>((m) => {
                MessageBox.Show(m.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            });

            

            messageHub.RegisterGlobalErrorHandler((g, e) => {
                MessageBox.Show(e.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            });

            navigationService.NavigateTo("LoadReports");
        }

        public ICommand ActivateViewCommand { get; private set; }
        public ICommand CloseAppCommand { get; private set; }

        /// <summary>
        /// HideDialog unsubscribes itself, so it runs once for each ShowDialog call.
        /// </summary>
        private void ShowDialog(DialogRequestedEventArgs e) {
            ActiveDialog = e.View;
            e.ViewModel.Closed += HideDialog;
            IsDialogOpen = true;
        }
        private void HideDialog(object s, EventArgs e) {
            (s as IDialogViewModel).Closed -= HideDialog;
            IsDialogOpen = false;
        }

        public ContentControl ActiveView {
            get { return activeView; }
            set { SetProperty(ref activeView, value); }
        }

        /// <summary>
        /// Starts as an empty ContentControl rather than null, so the SearchEvent handler can read
        /// ActiveView.DataContext before any view arrives.
        /// </summary>
        private ContentControl activeView = new ContentControl();
        
        public FrameworkElement ActiveDialog {
            get { return activeDialog; }
            set { SetProperty(ref activeDialog, value); }
        }

        public bool IsDialogOpen {
            get { return isDialogOpen; }
            set { SetProperty(ref isDialogOpen, value); }
        }

        private FrameworkElement activeDialog;
        private bool isDialogOpen;
    }
}
