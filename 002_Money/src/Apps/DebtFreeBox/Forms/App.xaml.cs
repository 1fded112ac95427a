/*
 * Builds the startup UI by wrapping one shared tabbed page in a white-barred navigation page and
 * exposing its navigation stack statically. It then registers the store and review-request
 * services with the service locator.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

using Money.Core.Services;
using Money.Services.Store;
using Money.Views.Forms.Debts;
using SQLite;

namespace Money.Apps.DebtFreeBox.Forms {
    public partial class App : Application {
        public static INavigation Nav { get; set; }

        /// <summary>
        /// Static, so every App instance reuses this one page.
        /// </summary>
        public static DFBTabbedPage TabbedPage = new DFBTabbedPage();

        public App() {
            InitializeComponent();

            // Records this launch so version history can be read later.
            VersionTracking.Track();

            var NavPage = new NavigationPage(TabbedPage);
            // Nav stays null until this constructor runs.
            Nav = NavPage.Navigation;
            NavPage.BarBackgroundColor = Color.White;
            NavPage.BarTextColor = Color.Black;

            MainPage = NavPage;

            ServiceLocator.Instance.Add<IDebtFreeStoreManager, DebtFreeStoreManager>();
            ServiceLocator.Instance.Add<IRequestReviewService, PluginRequestReviewService>();
        }

        protected override void OnStart() {
            // Handle when your app starts
        }

        protected override void OnSleep() {
            // Handle when your app sleeps
        }

        protected override void OnResume() {
            // Handle when your app resumes
        }
    }
}
