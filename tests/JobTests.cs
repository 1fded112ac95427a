/*
 * Drives one shared app instance through user jobs with text commands and checks the screen text
 * it prints. The tests run one at a time in name order, and several begin where the one before
 * stopped: T05 and T06 start on the Settings tab that T04 opens, T08 and T09 change the debts T07
 * adds, and T12 uses the ones T11 adds. The purchase recorded in T06 keeps the app in PRO for the
 * later tests that use the shared folder. Restart checks what survives in a new process started on
 * a given HOME, and Printed catches what the stubs write to standard output.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.InAppBilling;
using SQLite;
using Xunit;

namespace Money.Tests
{
    /// <summary>
    /// One test a job, acting on the app as a user does; they run in the order of their names.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Formats a date as the app shows it: abbreviated month, day without a leading zero and
        /// four-digit year, all in the current culture.
        /// </summary>
        static string Day(DateTime date) => date.ToString("MMM d, yyyy");

        /// <summary>
        /// Runs act with Console.Out pointed at a StringWriter and returns what was written there,
        /// which is where the Browser, Launcher, Email and StoreReview stubs print; the string act
        /// returns is dropped.
        /// </summary>
        static string Printed(Func<string> act)
        {
            var screen = new StringWriter();
            var output = Console.Out;
            Console.SetOut(screen);
            try
            {
                act();
            }
            finally
            {
                // Restored in finally, so a failing act does not leave later tests writing into
                // this writer.
                Console.SetOut(output);
            }
            return screen.ToString();
        }

        [Fact]
        public void T01_Start_ShowsTabsAndStoredDebtsWithTotals()
        {
            Phone.Home(clear: true);
            Phone.AddDebt("Visa", "2000", "18", "200");

            // The new process gets Phone.Folder as HOME and no input, so its screen can only list
            // Visa if the save above reached storage in that folder.
            var screen = Phone.Restart(Phone.Folder, "");

            // Brackets mark the selected tab; the line starting with -- is the tab bar that
            // Phone.Home also waits for.
            Assert.Contains("-- [Debts] | Payoff plan | Settings", screen);
            Assert.Contains("Visa  Credit card  2,000.00  of  2,000.00  Payoff by", screen);
            // The label and the totals sit on separate screen lines.
            Assert.Contains("Total debt:\n2,000.00  of  2,000.00", screen);
        }

        [Fact]
        public void T02_AddDebt_ByMonthlyPaymentOrPayoffDate()
        {
            Phone.Home(clear: true);
            // Saving an empty form raises an alert, printed as a line starting with !!, which the
            // next command has to answer.
            var screen = Phone.Do("tap navbar_add.png", "tap navbar_ok.png");
            Assert.Contains("!! Warning: Please enter a debt name.", screen);

            screen = Phone.Do("answer Ok", "type Enter debt name... Car loan", "pick Category Auto", "type Remaining balance 5000", "type Interest 6");
            Assert.Contains("Balance date  {" + Day(DateTime.Today) + "}", screen);
            // Initial balance has taken the remaining balance typed above.
            Assert.Contains("Initial balance  [5000]", screen);
            // Before a payment is typed, the field shows the interest-only amount: 5000 at 6%
            // gives 5000 × 0.06 / 12 = 25.00.
            Assert.Contains("Monthly payment*  [Interest: 25.00]", screen);
            screen = Phone.Do("type Monthly payment 300");
            // Typing a payment fills in the payoff date, shown in braces like the balance date.
            Assert.Contains("Pay off by*  {", screen);
            Phone.Do("tap navbar_ok.png");

            screen = Phone.Do("tap navbar_add.png", "type Enter debt name... Visa", "type Remaining balance 2000", "type Interest 18",
                "tap Pay off by*", "date Pay off by " + DateTime.Today.AddMonths(12).ToString("yyyy-MM-dd"));
            // Given a payoff date twelve months out, the form works out the annuity: 2000 at 1.5%
            // a month over 12 months gives 30 / (1 − 1.015^−12) ≈ 183.36, the same figure
            // RuleTests gets from CalculateAnnuity.
            Assert.Contains("Monthly payment*  [183.36]", screen);

            screen = Phone.Do("tap navbar_ok.png");
            Assert.Contains("Car loan  Auto  5,000.00  of  5,000.00", screen);
            // Visa gets no category pick, so Credit card comes from the form's default.
            Assert.Contains("Visa  Credit card  2,000.00  of  2,000.00", screen);
            // The total row adds both debts: 5,000 + 2,000.
            Assert.Contains("7,000.00  of  7,000.00", screen);
        }

        [Fact]
        public void T03_EditPage_WarnsOfEachMissingField()
        {
            Phone.Home(clear: true);
            Phone.Do("tap navbar_add.png", "type Enter debt name... Loan");
            // Fields are checked one at a time in this order, and each alert is answered before
            // the next field is typed.
            Assert.Contains("Please enter Remaining balance.", Phone.Do("tap navbar_ok.png"));
            Phone.Do("answer Ok", "type Remaining balance 1000");
            Assert.Contains("Please enter Interest.", Phone.Do("tap navbar_ok.png"));
            Phone.Do("answer Ok", "type Interest 5");
            Assert.Contains("Please enter a payoff date or a monthly payment.", Phone.Do("tap navbar_ok.png"));
            Phone.Do("answer Ok", "type Monthly payment 100", "type Initial balance 900");
            // An initial balance of 900 under the remaining 1000 breaks the rule that remaining
            // may not exceed initial.
            Assert.Contains("Remaining balance should be not more than Initial balance.", Phone.Do("tap navbar_ok.png"));
            // After a malformed entry and then an empty one, saving still reports Interest as
            // missing.
            Assert.Contains("Please enter Interest.", Phone.Do("answer Ok", "type Interest 5.5.5", "type Interest ", "tap navbar_ok.png"));
            // The Interest field keeps three decimals, while RuleTests shows IsPositiveDecimal
            // refusing a third.
            Assert.Contains("Interest  [4.125]", Phone.Do("answer Ok", "type Interest 4.125"));
        }

        [Fact]
        public void T04_FreeVersion_RefusesThirdDebtWithUpgradeOffer()
        {
            Phone.Home(clear: true);
            Phone.AddDebt("Visa", "2000", "18", "200");
            Phone.AddDebt("Car", "5000", "6", "300");

            // Two debts fill the free version, so a third tap on add brings the upgrade offer.
            var screen = Phone.Do("tap navbar_add.png");
            Assert.Contains("!! Upgrade to PRO version: To add more than 2 debts you should upgrade to a PRO version.", screen);

            // Answering Upgrade switches to the Settings tab, where the upgrade button waits.
            screen = Phone.Do("answer Upgrade");
            Assert.Contains("-- Debts | Payoff plan | [Settings]", screen);
            Assert.Contains("<Upgrade to PRO>", screen);
        }

        [Fact]
        public void T05_FreePayoffPlan_ShowsSampleFiguresUnderProOverlay()
        {
            // Starts on the tab T04 left open. The stored debts' payments sum to only 500, so the
            // figures shown are sample values under the PRO overlay.
            var screen = Phone.Do("tap Payoff plan");
            Assert.Contains("Total monthly payment  10,235.45", screen);
            Assert.Contains("Snowball  (on)", screen);
            Assert.Contains("Snowball method is available in\nPRO version", screen);

            // The overlay's text works as a link back to Settings.
            Assert.Contains("-- Debts | Payoff plan | [Settings]", Phone.Do("tap PRO version"));
        }

        [Fact]
        public void T06_UpgradeToPro_UnpaidFailsThenRecordedPurchaseStays()
        {
            // PurchaseAsync in the store stub returns no purchase, so the app reports a missing
            // SKU.
            var screen = Phone.Do("tap Settings", "tap Upgrade to PRO");
            Assert.Contains("!! Purchase error: Can not find SKU", screen);

            // Writes pro to the stub store's file in the shared documents folder, so the next
            // attempt finds it held.
            CrossInAppBilling.Current.RecordPurchase("pro");
            screen = Phone.Do("answer OK", "tap Upgrade to PRO");
            Assert.Contains("Thanks for using PRO version!", screen);
            // With PRO, the overlay line ending in PRO version is gone from the plan.
            Assert.DoesNotContain("PRO version\n", Phone.Do("tap Payoff plan"));

            // The input feeds one command to the new process, which still shows PRO from what the
            // earlier steps stored in the shared folder.
            Assert.Contains("Thanks for using PRO version!", Phone.Restart(Phone.Folder, "tap Settings\n"));
        }

        [Fact]
        public void T07_DebtDetail_ShowsScheduleTotalsAndSnowballInfo()
        {
            Phone.Home(clear: true);
            Phone.AddDebt("Visa", "2000", "18", "200");
            Phone.AddDebt("Car", "5000", "6", "300");
            Phone.Do("tap Payoff plan");
            // The Snowball toggle flips its state, so it is tapped only when the screen shows it
            // off.
            if (Phone.Device.Screen().Contains("Snowball  (off)"))
                Phone.Do("toggle Snowball");

            var screen = Phone.Do("tap Debts", "tap Visa");
            var rows = Phone.Rows(screen);
            // Row index 0 is passed over; the next four columns are amount, principal, interest
            // and ending balance. Visa's first payment: interest 2000 × 0.18 / 12 = 30.00,
            // principal 200 − 30 = 170.00, ending balance 2000 − 170 = 1,830.00.
            Assert.Equal(new[] { "200.00", "170.00", "30.00", "1,830.00" }, rows[0].Skip(1).Take(4));
            // The totals must equal the column sums formatted with N, which gives two decimals and
            // group separators in the current culture.
            Assert.Contains("Total payments:\n" + rows.Sum(r => double.Parse(r[1])).ToString("N"), screen);
            Assert.Contains("Total interest:\n" + rows.Sum(r => double.Parse(r[3])).ToString("N"), screen);
            // Visa's last schedule row carries the info button, whose alert explains the snowball
            // payment.
            Assert.Equal("<button_info.png>", rows.Last().Last());

            screen = Phone.Do("tap button_info.png");
            Assert.Contains("!! Snowball payment: Amount left from minimum payment after paying off the Debt is added as one time payment to the next debt", screen);
            Phone.Do("answer Close");
        }

        [Fact]
        public void T08_EditDebt_DetailListAndPlanFollow()
        {
            // Continues with T07's two debts, without clearing.
            Phone.Home();
            // In list rows, index 1 holds the name, 3 the remaining balance, 5 the initial balance
            // and 7 the payoff date, in the order of T01's row text.
            var before = Phone.Rows(Phone.Device.Screen()).Single(r => r[1] == "Car");
            var screen = Phone.Do("tap Car", "tap navbar_edit.png", "type Monthly payment 500", "tap navbar_ok.png");
            // The first schedule row on the detail page now pays the new 500.00.
            Assert.Equal("500.00", Phone.Rows(screen)[0][1]);

            var after = Phone.Rows(Phone.Do("tap navbar_back.png")).Single(r => r[1] == "Car");
            // The larger payment has to bring the payoff date earlier.
            Assert.True(DateTime.Parse(after[7]) < DateTime.Parse(before[7]));
            // Visa's 200 plus Car's new 500.
            Assert.Contains("Total monthly payment  700.00", Phone.Do("tap Payoff plan"));
        }

        [Fact]
        public void T09_DeleteDebt_ClosesDetailAndLeavesList()
        {
            Phone.Home();
            var screen = Phone.Do("tap Car", "tap navbar_edit.png", "tap Delete debt");
            Assert.Contains("!! Warning: The debt will be deleted. Are you sure?", screen);

            screen = Phone.Do("answer Delete");
            // After the deletion the detail page is closed and the Debts page, titled by the ==
            // line, is on screen.
            Assert.StartsWith("== Debts", screen);
            Assert.Equal(new[] { "Visa" }, Phone.Rows(screen).Select(r => r[1]));
            Assert.Contains("2,000.00  of  2,000.00", screen);
        }

        [Fact]
        public void T10_FastForward_MovesPastDueDebtsToToday()
        {
            Phone.Home(clear: true);
            var sixMonthsBack = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-dd");
            // Balance dates six months back leave every debt with payments past due.
            Phone.AddDebt("Old loan", "1200", "12", "200", sixMonthsBack);
            Phone.AddDebt("Old card", "3000", "5", "100", sixMonthsBack);
            var screen = Phone.AddDebt("Old car", "2000", "6", "150", sixMonthsBack);
            // Each row ends with the past-due icon, the page shows one on a line of its own, and
            // the edit page shows one beside OK.
            Assert.All(Phone.Rows(screen), row => Assert.Equal("<icon_over_debt.png>", row.Last()));
            Assert.Contains("\n<icon_over_debt.png>\n", screen);
            Assert.Contains("<icon_over_debt.png>  <navbar_ok.png>", Phone.Do("tap Old loan", "tap navbar_edit.png"));

            // The first row's own button moves that debt alone.
            var printed = Printed(() => Phone.Do("tap navbar_cancel.png", "tap navbar_back.png", "tap icon_over_debt.png", "answer OK"));
            var rows = Phone.Rows(Phone.Device.Screen());
            // Old loan's balance has moved off its starting 1,200.00.
            Assert.NotEqual("1,200.00", rows.Single(r => r[1] == "Old loan")[3]);
            // The other two keep their balances and their icons; OrderBy makes the check
            // independent of list order.
            Assert.Equal(new[] { "Old car 2,000.00", "Old card 3,000.00" }, rows.Where(r => r.Last() == "<icon_over_debt.png>").Select(r => r[1] + " " + r[3]).OrderBy(r => r));
            // Moving a debt also asks the stub store for a review, which it prints on standard
            // output.
            Assert.Contains("[store] review requested", printed);

            // The Debts page's own button, after the two rows' buttons, moves every debt still past due.
            printed = Printed(() => Phone.Do("tap icon_over_debt.png #3", "answer OK"));
            screen = Phone.Device.Screen();
            Assert.DoesNotContain("icon_over_debt.png", screen);
            // No icon is left anywhere, and every row's remaining balance now differs from its
            // initial one.
            Assert.All(Phone.Rows(screen), row => Assert.NotEqual(row[5], row[3]));
            Assert.Contains("[store] review requested", printed);
        }

        [Fact]
        public void T11_ProPayoffPlan_SnowballExtraPaymentAndStrategyGiveTotals()
        {
            // Relies on the PRO state kept since T06, so the plan shows figures for these debts.
            Phone.Home(clear: true);
            Phone.AddDebt("Visa", "2000", "18", "200");
            Phone.AddDebt("Car", "5000", "6", "300");
            var screen = Phone.Do("tap Payoff plan");
            if (screen.Contains("Snowball  (off)"))
                screen = Phone.Do("toggle Snowball");
            screen = Phone.Do("type Extra payment 100");

            // Monthly payments of 200 + 300, plus the extra 100.
            Assert.Contains("Total monthly payment  600.00", screen);
            // The figure is the second double-space-separated part of the Interest saved line.
            var saved = double.Parse(screen.Split('\n').Single(l => l.StartsWith("Interest saved")).Split("  ")[1]);
            Assert.True(saved > 0);
            Assert.DoesNotContain("Years saved  0.00", screen);
            // With Snowball off nothing is saved, so the saving above comes from the snowball.
            Assert.Contains("Interest saved  0.00", Phone.Do("toggle Snowball"));

            Phone.Do("toggle Snowball", "tap Debts", "tap Car", "tap navbar_edit.png");
            // With Snowball back on, a debt's edit page lists its monthly payment with Snowball.
            Assert.Contains("Monthly with Snowball", Phone.Device.Screen());
        }

        [Fact]
        public void T12_ChooseStrategy_TicksCurrentAndOrdersDebts()
        {
            Phone.Home();
            // Kept so its Total interest line can be compared after the strategy changes.
            var interestFirst = Phone.Do("tap Payoff plan");
            var screen = Phone.Do("tap Highest interest first");
            Assert.Contains("Highest interest first  (navbar_ok.png)", screen);
            // The chosen strategy carries the tick image. Skip(3) passes over the first three list
            // rows, and the rest give the debts in order: Visa at 18% before Car at 6%.
            Assert.Equal(new[] { "Visa", "Car" }, Phone.Rows(screen).Skip(3).Select(r => r[1]));

            screen = Phone.Do("tap Highest balance first");
            Assert.Contains("Highest balance first  (navbar_ok.png)", screen);
            Assert.DoesNotContain("Highest interest first  (navbar_ok.png)", screen);
            // By balance, Car's 5,000 comes before Visa's 2,000.
            Assert.Equal(new[] { "Car", "Visa" }, Phone.Rows(screen).Skip(3).Select(r => r[1]));

            screen = Phone.Do("tap navbar_back.png");
            Assert.Contains("Strategy  Highest balance first", screen);
            // A change in which debt is targeted first changes the plan's total interest.
            Assert.NotEqual(interestFirst.Split('\n').Single(l => l.StartsWith("Total interest")), screen.Split('\n').Single(l => l.StartsWith("Total interest")));
        }

        [Fact]
        public void T13_About_ShowsAppAndOpensEachLink()
        {
            Phone.Home();
            var screen = Phone.Do("tap Settings", "tap About");
            // The title spans two screen lines and the version follows v.
            Assert.Contains("Debt Free Box: Snowball Payoff\nLoan Tracker and Planner\nv. ", screen);
            Assert.Contains("Money Goals: Savings Box", screen);

            // Each tap goes through a stub that prints its target instead of opening it.
            var printed = Printed(() => Phone.Do("tap https://finance-apps.example", "tap Send feedback", "tap Tell a friend", "tap Rate this app", "tap GET"));
            Assert.Contains("[browser] https://finance-apps.example", printed);
            Assert.Contains("[email] to support@finance-apps.example, subject: Debt Free Box Feedback", printed);
            Assert.Contains("[launcher] sms:?body=Check+out", printed);
            Assert.Contains("[browser] https://play.google.com/store/apps/details?id=com.example.debtfree", printed);
            Assert.Contains("[browser] https://play.google.com/store/apps/details?id=com.example.savingsbox", printed);
        }

        [Fact]
        public void T14_Newsletter_OpensAndReviewIsAskedAfterSave()
        {
            Phone.Home();
            Assert.Contains("[launcher] http://newsletter.example/subscribe", Printed(() => Phone.Do("tap Settings", "tap Subscribe to Newsletter")));
            Phone.Home();
            // With Visa and Car still stored, a third debt saves only because the app is PRO; the
            // save itself asks for a review.
            Assert.Contains("[store] review requested", Printed(() => Phone.AddDebt("Phone", "300", "0", "50")));
        }

        [Fact]
        public void T15_OlderDatabase_IsUpgradedKeepingItsDebts()
        {
            // Its own HOME, so Phone.Folder and the running app stay untouched.
            var home = Directory.CreateTempSubdirectory("money-old-").FullName;
            var file = Path.Combine(home, "Documents", "DebtDB.db3");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var old = new SQLiteConnection(file, false))
            {
                // A Debt table that lacks the newer columns.
                old.Execute("CREATE TABLE Debt (ID integer primary key autoincrement not null, Name varchar, Category integer, RemainingBalance float, BalanceDate bigint, InitialBalance float, NextDueDate bigint, Interest float, TargetMonthlyPayment float, TargetPayoffDate bigint)");
                var today = DateTime.Today;
                old.Execute("INSERT INTO Debt (Name, Category, RemainingBalance, BalanceDate, InitialBalance, NextDueDate, Interest, TargetMonthlyPayment, TargetPayoffDate) VALUES (?, 2, 1500, ?, 2000, ?, 0.06, 150, ?)",
                    "Old car", today, today.AddMonths(1), today.AddMonths(12));
            }

            // The new process opens this file, lists its debt and adds the newer columns checked
            // below.
            var screen = Phone.Restart(home, "");

            Assert.Contains("Old car  Auto  1,500.00  of  2,000.00  Payoff by", screen);
            // Opened only after the process has exited.
            using var upgraded = new SQLiteConnection(file, false);
            Assert.Contains("OneofextraPayment", upgraded.GetTableInfo("Debt").Select(c => c.Name));
        }
    }
}
