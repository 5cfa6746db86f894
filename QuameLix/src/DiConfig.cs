/*
 * Builds the Unity container once, in the static initializer, and returns that same instance from
 * every GetContainer call. Services are mapped from interface to implementation and view models by
 * their own type, so resolving an interface yields the registered class and repeated resolves
 * share one object.
 */
using QuameLix.Infrastructure.Navigation;
using QuameLix.Infrastructure.Wpf;
using QuameLix.Services;
using QuameLix.ViewModels;
using Unity;

namespace QuameLix
{
    /// <summary>
    /// The program's one container: every service and screen view model is a singleton.
    /// </summary>
    public static class DiConfig
    {
        private static readonly IUnityContainer container = CreateContainer();

        public static IUnityContainer GetContainer()
        {
            return container;
        }

        private static IUnityContainer CreateContainer()
        {
            // Each chained call returns the container, so the fully registered container is the
            // value stored in the field.
            return new UnityContainer()
                .RegisterSingleton<IMessageHub, MessageHub>()
                .RegisterSingleton<IDialogService, UiSafeDialogService>()
                .RegisterSingleton<INavigationService, NavigationService>()
                .RegisterSingleton<INorrelixReportService, NorrelixReportService>()
                .RegisterSingleton<ISwitchViewMediatorService, SwitchViewMediatorService>()
                .RegisterSingleton<MainViewModel>()
                .RegisterSingleton<LoadReportsViewModel>()
                .RegisterSingleton<OpenReportViewModel>()
                .RegisterSingleton<TreeViewModel>()
                .RegisterSingleton<BreadCrumbViewModel>()
                .RegisterSingleton<SearchViewModel>();
        }
    }
}
