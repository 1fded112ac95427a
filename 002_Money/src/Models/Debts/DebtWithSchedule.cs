/*
 * Pairs a Debt with its payment schedule. The debt's fields are passed through read-only, totals
 * count only payments dated today or later, and the category maps to a display name and an icon.
 * FastForward writes the last past-due schedule entry back into the debt as its new balance and
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Money.Models.Debts
{
    /// <summary>
    /// A debt with the monthly schedule the calculator built for it.
    /// </summary>
    public class DebtWithSchedule
    {
        /// <summary>
        /// Both arrays follow DebtCategory order, so index 0 is CreditCard, whose value is 1.
        /// </summary>
        static readonly string[] CategoryNames = { "Credit card", "Auto", "Bill Consolidation", "Bank", "Medical", "Computer", "Student Loan", "Mortgage", "Other" };
        static readonly string[] CategoryImages = { "icon_credit_card.png", "icon_auto.png", "icon_bill_consolidation.png", "icon_bank.png", "icon_medical.png", "icon_computer.png", "icon_student_loan.png", "icon_mortgage.png", "icon_other.png" };

        public DebtWithSchedule() : this(new Debt())
        {
        }

        public DebtWithSchedule(Debt debt)
        {
            Debt = debt;
        }

        public Debt Debt { get; }
        public List<Payment> Schedule { get; } = new List<Payment>();
        public List<Snowball> Snowballs { get; set; }
        public double ActualMonthlyPayment { get; set; }

        public int ID => Debt.ID;
        public string Name => Debt.Name;
        public double RemainingBalance => Debt.RemainingBalance;
        public double InitialBalance => Debt.InitialBalance;
        public double Interest => Debt.Interest;
        public double TargetMonthlyPayment => Debt.TargetMonthlyPayment;
        public DateTime NextDueDate => Debt.NextDueDate;
        public int Drift => Debt.Drift;
        public bool IsDeleted => Debt.IsDeleted;
        public DateTime DeletionDate => Debt.DeletionDate;
        public List<Payment> Transactions => Debt.Transactions;

        /// <summary>
        /// With an empty schedule the payoff date is the start date, or BalanceDate when StartDate
        /// is unset, as in CalculateAnnuity.
        /// </summary>
        public DateTime PayoffBy => Schedule.Count > 0 ? Schedule[Schedule.Count - 1].Date : (Debt.StartDate == DateTime.MinValue ? Debt.BalanceDate : Debt.StartDate);

        /// <summary>
        /// The payments not yet due.
        /// </summary>
        public List<Payment> ActualSchedule => Schedule.FindAll(p => p.Date >= DateTime.Today);

        public double TotalPayments => ActualSchedule.Sum(p => p.Amount);
        public double TotalInterest => ActualSchedule.Sum(p => p.Interest);

        public bool IsNeedFastForward => Schedule.Exists(p => p.Date < DateTime.Today);

        /// <summary>
        /// The fraction already repaid, or 0 when InitialBalance is not positive: 1000 initial and
        /// 250 remaining give 0.75.
        /// </summary>
        public float PaidProgress => InitialBalance > 0 ? (float)((InitialBalance - RemainingBalance) / InitialBalance) : 0f;

        public string CategoryImageName => CategoryImages[CategoryIndex];
        public string CategoryAsString => CategoryNames[CategoryIndex];
        /// <summary>
        /// Clamps to 1..9 before going zero-based, so 0 gives Credit card and any value above 9
        /// gives Other; Mortgage (8) gives index 7.
        /// </summary>
        int CategoryIndex => Math.Min(Math.Max((int)Debt.Category, 1), CategoryNames.Length) - 1;

        /// <summary>
        /// Moves the debt to today as if every payment due before today was made.
        /// </summary>
        public Debt FastForward()
        {
            var made = Schedule.FindAll(p => p.Date < DateTime.Today);
            if (made.Count > 0)
            {
                // The last past entry in list order is taken as the latest, so the schedule must
                // be in date order.
                var last = made[made.Count - 1];
                Debt.RemainingBalance = last.EndingBalance;
                Debt.EditedBalance = last.EndingBalance;
                Debt.BalanceDate = last.Date;
                Debt.StartDate = last.Date;
                Debt.NextDueDate = last.Date.AddMonths(1);
                // Drift grows by one for each payment applied here.
                Debt.Drift += made.Count;
            }
            return Debt;
        }
    }
}
