/*
 * A SQLite row for one payment of the debt whose ID is in DebtID, with its principal and interest
 * split and the balance left after it.
 */
using System;
using SQLite;

namespace Money.Models.Debts
{
    public class Payment
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int DebtID { get; set; }
        public bool IsActual { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Kept apart from TotalPayment, which sums Principal and Interest and is not stored;
        /// nothing ties the two together.
        /// </summary>
        public double Amount { get; set; }
        public double Principal { get; set; }
        public double Interest { get; set; }
        public double EndingBalance { get; set; }
        public bool IsSnowball { get; set; }
        public bool IsLast { get; set; }
        public double OneofextraPayment { get; set; }
        public bool Isoneofextra { get; set; }

        [Ignore]
        public double TotalPayment => Principal + Interest;

        /// <summary>
        /// SQLite needs this parameterless constructor to build the rows it reads.
        /// </summary>
        public Payment()
        {
        }

        public Payment(DateTime date, double amount, double principal, double interest, double endingBalance, bool isSnowball, double oneofextraPayment, bool isoneofextra)
        {
            Date = date;
            Amount = amount;
            Principal = principal;
            Interest = interest;
            EndingBalance = endingBalance;
            IsSnowball = isSnowball;
            OneofextraPayment = oneofextraPayment;
            Isoneofextra = isoneofextra;
        }
    }
}
