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
        readonly string home = Environment.GetEnvironmentVariable("HOME");

        public RuleTests() => Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("money-rules-").FullName);

        public void Dispose() => Environment.SetEnvironmentVariable("HOME", home);

        static readonly DateTime Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        static Debt Debt(string name, double balance, double interest, double payment, DateTime? start = null) => new Debt
        {
            Name = name, RemainingBalance = balance, EditedBalance = balance, InitialBalance = balance, Interest = interest,
            TargetMonthlyPayment = payment, BalanceDate = start ?? Month, StartDate = start ?? Month, TargetPayoffDate = Month.AddYears(1)
        };

        static DebtWithSchedule Alone(Debt debt) => PayoffScheduleCalculator.CalculateSimplePayoffSchedule(new List<Debt> { debt })[0];

        [Fact]
        public void Schedule_RoundsInterestToCents_CutsLastPayment_AndStopsBelowInterest()
        {
            var schedule = Alone(Debt("A", 1234.56, 0.07, 500)).Schedule;
            Assert.Equal(7.20, schedule[0].Interest);
            Assert.Equal(492.80, schedule[0].Principal, 2);
            var last = schedule.Last();
            Assert.Equal(0, last.EndingBalance);
            Assert.Equal(schedule[schedule.Count - 2].EndingBalance + last.Interest, last.Amount, 2);
            Assert.Equal(Month.AddMonths(3), last.Date);

            var stuck = Alone(Debt("B", 1000, 0.12, 10));
            Assert.Empty(stuck.Schedule);
            Assert.Equal(Month, stuck.PayoffBy);
        }

        [Theory]
        [InlineData(Settings.HIGHEST_INTEREST_FIRST, "High rate")]
        [InlineData(Settings.LOWEST_BALANCE_FIRST, "Small")]
        [InlineData(Settings.HIGHEST_BALANCE_FIRST, "Big")]
        public void Snowball_TargetsDebtByStrategy_AndSavesInterestAndYears(int strategy, string first)
        {
            Settings.CurrentStrategy = strategy;
            Settings.ExtraPayment = 100;
            var debts = new List<Debt> { Debt("High rate", 3000, 0.24, 150), Debt("Small", 800, 0.05, 40), Debt("Big", 9000, 0.08, 200) };
            for (int i = 0; i < debts.Count; i++)
                debts[i].ID = i + 1;

            var plan = PayoffScheduleCalculator.CalculatePayoffSchedule(debts, true);

            Assert.Equal(first, plan[0].Name);
            Assert.Equal(490, PayoffScheduleCalculator.TotalMonthlyPayment);
            var alone = PayoffScheduleCalculator.CalculateSimplePayoffSchedule(debts);
            Assert.Equal(alone.Sum(d => d.TotalInterest) - plan.Sum(d => d.TotalInterest), PayoffScheduleCalculator.InterestSaved, 6);
            Assert.True(PayoffScheduleCalculator.InterestSaved > 0);
            Assert.Equal(plan.Max(d => d.PayoffBy), PayoffScheduleCalculator.FreeBy);
            Assert.Equal((alone.Max(d => d.PayoffBy) - PayoffScheduleCalculator.FreeBy).TotalDays / 365.0, PayoffScheduleCalculator.YearsSaved, 6);
        }

        [Fact]
        public void Annuity_ClearsBalanceInPayoffMonth_AndDividesPlainlyWithoutInterest()
        {
            var debt = Debt("A", 2000, 0.18, 0);
            debt.TargetMonthlyPayment = debt.CalculateAnnuity();
            Assert.Equal(183.36, debt.TargetMonthlyPayment);
            Assert.Equal(debt.TargetPayoffDate, Alone(debt).PayoffBy);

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
            Assert.Equal(ok, text.IsPositiveDecimal(out var amount));
            if (ok)
                Assert.Equal((decimal)value, amount);
        }

        [Fact]
        public void FastForward_MakesThePastPayments()
        {
            var debt = Alone(Debt("A", 1200, 0.12, 100, Month.AddMonths(-4)));
            var past = debt.Schedule.FindAll(p => p.Date < DateTime.Today);
            Assert.True(debt.IsNeedFastForward);

            var moved = Alone(debt.FastForward());

            Assert.Equal(past.Last().EndingBalance, moved.RemainingBalance);
            Assert.Equal(past.Count, moved.Drift);
            Assert.Equal(past.Last().Date.AddMonths(1), moved.NextDueDate);
            Assert.False(moved.IsNeedFastForward);
            Assert.Equal(debt.Schedule.Skip(past.Count).Select(p => p.Amount), moved.Schedule.Select(p => p.Amount));
        }

        [Fact]
        public void Database_UpgradesOlderFileOnce_ThenKeepsIds()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("money-db-").FullName, "DebtDB.db3");
            using (var old = new SQLiteConnection(file, false))
            {
                old.Execute("CREATE TABLE Debt (ID integer primary key autoincrement not null, Name varchar, RemainingBalance float, BalanceDate varchar, Interest float)");
                old.Execute("INSERT INTO Debt (Name, RemainingBalance, BalanceDate, Interest) VALUES (?, 700, ?, 0.1)", "Old", Month);
                old.Execute("INSERT INTO Debt (Name, RemainingBalance, BalanceDate, Interest) VALUES (?, 50, ?, 0.1)", "Paid", Month);
            }

            int id;
            using (var upgraded = new DebtDatabase(file))
            {
                var debt = upgraded.GetDebtsWithTransactions().First();
                Assert.Equal(("Old", 700.0, 700.0, Month, true), (debt.Name, debt.RemainingBalance, debt.EditedBalance, debt.StartDate, debt.Isoneofextra));
                upgraded.DeleteDebt(debt);
                id = upgraded.GetDebtsWithTransactions().Single().ID;
            }
            using (var reopened = new DebtDatabase(file))
                Assert.Equal(id, reopened.GetDebtsWithTransactions().Single().ID);
        }
    }
}
