/*
 * Keeps a lazily built lookup from app ID to AppInfo for four related finance apps. GetRegistry
 * fills the dictionary on its first call, picks each store URL by platform, and caches the
 * dictionary in a static field. Every later call returns that same instance and ignores its
 * argument, so the platform passed on the first call decides the contents for the rest of the
 * process.
 */
using System.Collections.Generic;

namespace Money.Core.Settings
{
    public class DorvaDexInfo
    {
        /// <summary>
        /// Dictionary keys for the registry entries; Settings.ThisApp holds one of them to select
        /// the current app.
        /// </summary>
        public static int APP_DEBT_FREE = 0;
        public static int APP_SAVINGS = 1;
        public static int APP_BUDGET = 2;
        public static int APP_BILLS = 3;


        /// <summary>
        /// Null until the first GetRegistry call, then the shared cached dictionary.
        /// </summary>
        private static Dictionary<int, AppInfo> registry = null;


        public static Dictionary<int, AppInfo> GetRegistry(bool IsIOS)
        {
            if (registry == null)
            {
                registry = new Dictionary<int, AppInfo>();

                // Each entry picks its StoreUrl from IsIOS; this entry and the next one are marked
                // available on both platforms.
                registry.Add(APP_DEBT_FREE, new AppInfo
                {
                    Name = "Debt Free Box: Snowball Payoff",
                    Description = "Loan Tracker and Planner",
                    IconUri = "icon_App.png",
                    Available = true,
                    StoreUrl = IsIOS ? "https://itunes.apple.com/app/id1000000001" : "https://play.google.com/store/apps/details?id=com.example.debtfree",
                    SiteUrl = "https://finance-apps.example",
                    FBUrl = "https://www.facebook.com/example.financeapps/",
                    Email = "support@finance-apps.example",
                    EmailSubject = "Debt Free Box Feedback",
                    SmsText = "Check out Debt Free Box – Pay off Debts with Snowball: "
                });
                registry.Add(APP_SAVINGS, new AppInfo
                {
                    Name = "Money Goals: Savings Box",
                    Description = "Save Money with Goal Tracker",
                    IconUri = "money_box_icon.png",
                    Available = true,
                    StoreUrl = IsIOS ? "https://itunes.apple.com/app/id1000000002" : "https://play.google.com/store/apps/details?id=com.example.savingsbox",
                    SiteUrl = "https://finance-apps.example",
                    FBUrl = "https://www.facebook.com/example.financeapps",
                    Email = "support@finance-apps.example",
                    EmailSubject = "Money Goals Feedback",
                    SmsText = "Check out Money Goals: Savings Tracker: "
                });
                // On non-iOS platforms this entry is marked unavailable and its StoreUrl is
                // placeholder text rather than a link, so its store URL can only be opened where
                // Available is true.
                registry.Add(APP_BUDGET, new AppInfo
                {
                    Name = "Budget Box: Expense Tracker",
                    Description = "Track your money",
                    IconUri = "budgetboxapp.png",
                    Available = IsIOS,
                    StoreUrl = IsIOS ? "https://itunes.apple.com/app/id1000000003" : "coming soon",
                    SiteUrl = "https://finance-apps.example",
                    FBUrl = "https://www.facebook.com/example.financeapps/",
                    Email = "support@finance-apps.example",
                    EmailSubject = "Budget Box Feedback",
                    SmsText = "Check out Budget Box – Track your money with Expense Tracker: "
                });
                // Follows the same platform rule as the previous entry: it is available only when
                // IsIOS is true.
                registry.Add(APP_BILLS, new AppInfo
                {
                    Name = "Billy Box: Bills Monitor",
                    Description = "Pay bills. On time. Save.",
                    IconUri = "Billy.png",
                    Available = IsIOS,
                    StoreUrl = IsIOS ? "https://itunes.apple.com/us/app/billy-box-bills-monitor/id1000000004?ls=1&mt=8" : "coming soon", 
                    SiteUrl = "http://finance-apps.example",
                    FBUrl = "https://www.facebook.com/example.financeapps",
                    Email = "support@finance-apps.example",
                    EmailSubject = "Billy Box Feedback",
                    SmsText = "Check out Billy Box – Pay bills. On time. Save: "
                });
            }
            return registry;
        }
    }
}
