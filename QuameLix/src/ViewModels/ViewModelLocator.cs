using Unity;

namespace QuameLix.ViewModels
{
    /// <summary>
    /// Each property is resolved from the container returned by DiConfig.GetContainer when the
    /// class's static initializers run, in textual order, so MainViewModel resolves first.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// The getter-only property keeps the instance resolved at initialization, so every read
        /// returns that same object.
        /// </summary>
        public static MainViewModel MainViewModel { get; }
            = DiConfig.GetContainer().Resolve<MainViewModel>();

        public static LoadReportsViewModel LoadReportsViewModel { get; }
            = DiConfig.GetContainer().Resolve<LoadReportsViewModel>();

        public static OpenReportViewModel OpenReportViewModel { get; }
             = DiConfig.GetContainer().Resolve<OpenReportViewModel>();

        public static TreeViewModel TreeViewModel { get; }
             = DiConfig.GetContainer().Resolve<TreeViewModel>();

        public static BreadCrumbViewModel BreadCrumbViewModel { get; }
            = DiConfig.GetContainer().Resolve<BreadCrumbViewModel>();

        public static SearchViewModel SearchViewModel { get; }
            = DiConfig.GetContainer().Resolve<SearchViewModel>();
    }
}
