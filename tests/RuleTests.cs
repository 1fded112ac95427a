/*
 * Calls the payoff calculator, the Debt model, the input parser and DebtDatabase directly, without
 * the device. Debt builds a debt that starts at the first of the current month with all its
 * balances equal, and Alone runs the no-snowball schedule for it. The snowball tests set Settings
 * before CalculatePayoffSchedule and then read the totals it leaves in static properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Money.Core.Settings;
using Money.Data;
using Money.Forms.Utils;
using Money.Models.Debts;
using SQLite;
using Xunit;

namespace Money.Tests
{
    /// <summary>
    /// The rules the jobs rest on, each with preferences of its own in a fresh HOME.
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the HOME that was in
        /// force before the switch below.
        /// </summary>
        readonly string home = Environment.GetEnvironmentVariable("HOME");

        public RuleTests() => Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("money-rules-").FullName);

        /// <summary>
        /// Puts HOME back, so the shared app in JobTests keeps using Phone.Folder.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("HOME", home);

        /// <summary>
        /// The first of the current month, fixed once per run; RuleTests dates its payments from
        /// it, the first one month later.
        /// </summary>
        static readonly DateTime Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        /// <summary>
        /// The remaining, edited and initial balances are equal and the target payoff is one year
        /// after Month; start moves both the balance date and the start date.
        /// </summary>
        static Debt Debt(string name, double balance, double interest, double payment, DateTime? start = null) => new Debt
        {
            Name = name, RemainingBalance = balance, EditedBalance = balance, InitialBalance = balance, Interest = interest,
            TargetMonthlyPayment = payment, BalanceDate = start ?? Month, StartDate = start ?? Month, TargetPayoffDate = Month.AddYears(1)
        };

        static DebtWithSchedule Alone(Debt debt) => PayoffScheduleCalculator.CalculateSimplePayoffSchedule(new List<Debt> { debt })[0];

        [Fact]
        public void Schedule_RoundsInterestToCents_CutsLastPayment_StopsBelowInterest_AndAddsOneOffToFirst()
        {
            var schedule = Alone(Debt("A", 1234.56, 0.07, 500)).Schedule;
            // 1234.56 at 7% gives 7.2016 of interest, rounded to 7.20, and the principal is 500 −
            // 7.20. The next payment leaves 246.09, and the third is 246.09 + 1.44 = 247.53.
            Assert.Equal(7.20, schedule[0].Interest);
            Assert.Equal(492.80, schedule[0].Principal, 2);
            var last = schedule.Last();
            // The last payment covers only what is left, and for this debt it is dated three
            // months after Month.
            Assert.Equal(0, last.EndingBalance);
            Assert.Equal(schedule[schedule.Count - 2].EndingBalance + last.Interest, last.Amount, 2);
            Assert.Equal(Month.AddMonths(3), last.Date);

            // 1000 at 12% costs 10.00 a month, the whole payment, so no schedule is made and the
            // payoff date stays at Month.
            var stuck = Alone(Debt("B", 1000, 0.12, 10));
            Assert.Empty(stuck.Schedule);
            Assert.Equal(Month, stuck.PayoffBy);

            var oneOff = Debt("C", 1000, 0, 100);
            oneOff.OneofextraPayment = 300;
            // Without interest, the one-off 300 joins the first payment and six payments of 100
            // clear the remaining 600.
            Assert.Equal(new double[] { 400, 100, 100, 100, 100, 100, 100 }, Alone(oneOff).Schedule.Select(p => p.Amount));
        }

        [Theory]
        [InlineData(Settings.HIGHEST_INTEREST_FIRST, "High rate")]
        [InlineData(Settings.LOWEST_BALANCE_FIRST, "Small")]
        [InlineData(Settings.HIGHEST_BALANCE_FIRST, "Big")]
        public void Snowball_TargetsDebtByStrategy_AndSavesInterestAndYears(int strategy, string first)
        {
            Settings.CurrentStrategy = strategy;
            Settings.ExtraPayment = 100;
            // Each strategy puts a different debt first: High rate has the highest rate, Small the
            // lowest balance and Big the highest balance.
            var debts = new List<Debt> { Debt("High rate", 3000, 0.24, 150), Debt("Small", 800, 0.05, 40), Debt("Big", 9000, 0.08, 200) };
            // Distinct IDs, as snowballs name their source debt by ParentDebtID.
            for (int i = 0; i < debts.Count; i++)
                debts[i].ID = i + 1;

            var plan = PayoffScheduleCalculator.CalculatePayoffSchedule(debts, true);

            Assert.Equal(first, plan[0].Name);
            // 150 + 40 + 200, plus the extra 100.
            Assert.Equal(490, PayoffScheduleCalculator.TotalMonthlyPayment);
            var alone = PayoffScheduleCalculator.CalculateSimplePayoffSchedule(debts);
            // Interest saved is the simple plans' total interest less the snowball plan's; years
            // saved is the gap between the two latest payoff dates, in days divided by 365.
            Assert.Equal(alone.Sum(d => d.TotalInterest) - plan.Sum(d => d.TotalInterest), PayoffScheduleCalculator.InterestSaved, 6);
            Assert.True(PayoffScheduleCalculator.InterestSaved > 0);
            Assert.Equal(plan.Max(d => d.PayoffBy), PayoffScheduleCalculator.FreeBy);
            Assert.Equal((alone.Max(d => d.PayoffBy) - PayoffScheduleCalculator.FreeBy).TotalDays / 365.0, PayoffScheduleCalculator.YearsSaved, 6);
        }

        [Fact]
        public void Snowball_RollsEarlierPayoffsIntoTargetInPayoffOrder_AndNothingFromDebtDeletedBeforeItsTurn()
        {
            Settings.CurrentStrategy = Settings.HIGHEST_INTEREST_FIRST;
            // Rebuilt on each call, so the two runs get fresh debts.
            List<Debt> Debts(bool withDeleted)
            {
                // Target has the highest rate, so the other debts roll into it.
                var debts = new List<Debt> { Debt("Target", 9000, 0.10, 100), Debt("Early target", 1000, 0.01, 100), Debt("Early payoff", 500, 0.01, 200) };
                debts[1].TargetPayoffDate = Month.AddMonths(2);
                debts[2].TargetPayoffDate = Month.AddMonths(8);
                if (withDeleted)
                    debts.Add(new Debt { Name = "Deleted", RemainingBalance = 1500, EditedBalance = 1500, Interest = 0.01, TargetMonthlyPayment = 150,
                        BalanceDate = Month, StartDate = Month, IsDeleted = true, DeletionDate = Month.AddMonths(1) });
                for (int i = 0; i < debts.Count; i++)
                    debts[i].ID = i + 1;
                return debts;
            }

            var plan = PayoffScheduleCalculator.CalculatePayoffSchedule(Debts(false), true);
            // Both other debts feed Target; sorting the IDs makes the check independent of the
            // order they roll in.
            Assert.Equal(new[] { 2, 3 }, plan[0].Snowballs.Select(s => s.ParentDebtID).OrderBy(id => id));

            var withDeleted = PayoffScheduleCalculator.CalculatePayoffSchedule(Debts(true), true);
            // The deleted debt changes none of Target's payments.
            Assert.Equal(plan[0].Schedule.Select(p => p.Amount), withDeleted[0].Schedule.Select(p => p.Amount));
        }

        [Fact]
        public void Annuity_ClearsBalanceInPayoffMonth_AndDividesPlainlyWithoutInterest()
        {
            var debt = Debt("A", 2000, 0.18, 0);
            debt.TargetMonthlyPayment = debt.CalculateAnnuity();
            // 2000 at 1.5% a month over 12 months gives 183.36, and paying that clears the debt in
            // the target month.
            Assert.Equal(183.36, debt.TargetMonthlyPayment);
            Assert.Equal(debt.TargetPayoffDate, Alone(debt).PayoffBy);

            // Without interest the balance is split over the 12 months: 1200 / 12 = 100.
            Assert.Equal(100, Debt("B", 1200, 0, 0).CalculateAnnuity());
        }

        [Theory]
        [InlineData("12.34", true, 12.34)]
        [InlineData("", true, 0)]
        [InlineData("12.345", false, 0)]
        [InlineData("-1", false, 0)]
        [InlineData("abc", false, 0)]
        public void IsPositiveDecimal_TakesCentsOnly(string text, bool ok, double value)
        {
            // Up to two decimals pass and empty text passes as zero; three decimals, a minus sign
            // or letters fail.
            Assert.Equal(ok, text.IsPositiveDecimal(out var amount));
            if (ok)
                Assert.Equal((decimal)value, amount);
        }

        [Fact]
        public void FastForward_MakesThePastPayments()
        {
            // Started four months back, so payments fall on the first of each month up to Month
            // itself; on the first of a month the payment dated that day is not yet counted as
            // past.
            var debt = Alone(Debt("A", 1200, 0.12, 100, Month.AddMonths(-4)));
            var past = debt.Schedule.FindAll(p => p.Date < DateTime.Today);
            Assert.True(debt.IsNeedFastForward);

            var moved = Alone(debt.FastForward());

            // The past payments are applied: the remaining balance is the last past ending
            // balance, Drift counts them, the next due date falls a month after the last one, and
            // the rest of the schedule stays the same.
            Assert.Equal(past.Last().EndingBalance, moved.RemainingBalance);
            Assert.Equal(past.Count, moved.Drift);
            Assert.Equal(past.Last().Date.AddMonths(1), moved.NextDueDate);
            Assert.False(moved.IsNeedFastForward);
            Assert.Equal(debt.Schedule.Skip(past.Count).Select(p => p.Amount), moved.Schedule.Select(p => p.Amount));
        }

        [Fact]
        public void Database_UpgradesOlderFileKeepingIdsAndPayments_ThenStoresNewDebtsPayments()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("money-db-").FullName, "DebtDB.db3");
            using (var old = new SQLiteConnection(file, false))
            {
                // An old table with fewer columns and BalanceDate stored as text, holding debts 3
                // and 5, with one actual payment for debt 3.
                old.Execute("CREATE TABLE Debt (ID integer primary key autoincrement not null, Name varchar, RemainingBalance float, BalanceDate varchar, Interest float)");
                old.Execute("INSERT INTO Debt (ID, Name, RemainingBalance, BalanceDate, Interest) VALUES (3, ?, 700, ?, 0.1)", "Old", Month);
                old.Execute("INSERT INTO Debt (ID, Name, RemainingBalance, BalanceDate, Interest) VALUES (5, ?, 50, ?, 0.1)", "Paid", Month);
                old.CreateTable<Payment>();
                old.Insert(new Payment { DebtID = 3, IsActual = true, Amount = 100 });
            }

            int id;
            using (var upgraded = new DebtDatabase(file))
            {
                var debt = upgraded.GetDebtsWithTransactions().First();
                // Opening the file upgrades it: EditedBalance comes from RemainingBalance,
                // StartDate from BalanceDate, Isoneofextra reads true and the payment is kept.
                Assert.Equal(("Old", 700.0, 700.0, Month, true), (debt.Name, debt.RemainingBalance, debt.EditedBalance, debt.StartDate, debt.Isoneofextra));
                Assert.Equal(100, debt.Transactions.Single().Amount);
                upgraded.DeleteDebt(debt);
                // The deleted debt drops out of the list, leaving only debt 5.
                id = upgraded.GetDebtsWithTransactions().Single().ID;
            }
            using (var reopened = new DebtDatabase(file))
            {
                // A second open leaves the upgraded file's IDs as they are.
                Assert.Equal(id, reopened.GetDebtsWithTransactions().Single().ID);
                var added = reopened.SaveDebtWithTransactions(new Debt { Name = "New", Transactions = { new Payment { Amount = 20 } } });
                // The ID returned by the save finds the new debt together with its stored payment.
                Assert.Equal(20, reopened.GetDebtWithTransactions(added).Transactions.Single().Amount);
            }
        }
    }
}
