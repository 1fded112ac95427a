/*
 * Stores one debt as a SQLite row and derives two figures from it: one month's interest and the
 * level monthly payment that clears the debt by a target month. Properties marked Ignore are not
 * stored.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Money.Models.Debts
{
    public class Debt
    {
        /// <summary>
        /// SQLite assigns the ID when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public DebtCategory Category { get; set; } = DebtCategory.CreditCard;
        public double RemainingBalance { get; set; }
        public DateTime BalanceDate { get; set; } = DateTime.Today;
        public double InitialBalance { get; set; }
        public DateTime NextDueDate { get; set; } = DateTime.Today.AddMonths(1);
        public double Interest { get; set; }
        public double TargetMonthlyPayment { get; set; }
        public DateTime TargetPayoffDate { get; set; } = DateTime.Today;
        public DateTime StartDate { get; set; }
        public double EditedBalance { get; set; }
        public int Drift { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime DeletionDate { get; set; }
        public double OneofextraPayment { get; set; }
        public bool Isoneofextra { get; set; }

        [Ignore]
        public bool IsAdded { get; set; }
        [Ignore]
        public List<Payment> Transactions { get; set; } = new List<Payment>();

        /// <summary>
        /// One month's interest on the remaining balance.
        /// </summary>
        [Ignore]
        public double MinimumMonthlyPayment => Math.Round(RemainingBalance * Interest / 12, 2);

        /// <summary>
        /// The monthly payment that clears the balance with the payment due in TargetPayoffDate's
        /// month, the first payment falling one month after the start date.
        /// </summary>
        public double CalculateAnnuity()
        {
            // An unset StartDate, which keeps its default MinValue, falls back to BalanceDate.
            var firstPayment = (StartDate == DateTime.MinValue ? BalanceDate : StartDate).AddMonths(1);
            // Counts the payment months inclusively, with at least one: a first payment in month 3
            // and a target in month 8 of the same year give 8 - 3 + 1 = 6.
            int months = Math.Max(1, (TargetPayoffDate.Year - firstPayment.Year) * 12 + TargetPayoffDate.Month - firstPayment.Month + 1);
            var rate = Interest / 12;
            // Works from EditedBalance, not RemainingBalance; with zero interest, 1200 over 6
            // months gives 200.
            var payment = rate == 0 ? EditedBalance / months : EditedBalance * rate / (1 - Math.Pow(1 + rate, -months));
            // Rounds up to the cent after trimming float noise, so 200.0000000001 stays 200.00,
            // while 123.4512 becomes 123.46.
            return Math.Ceiling(Math.Round(payment * 100, 6)) / 100;
        }
    }
}
