/*
 * Builds month-by-month payoff schedules for a list of debts, either with each debt on its own or
 * in a chained order where the payment freed by a finished debt is rolled into another debt.
 * CalculatePayoffSchedule picks a "hid" debt by the strategy in Settings. CalclulateWithSnowballs
 * then collects Snowball records from debts that pay off before the hid and schedules the hid with
 * them, repeating with a new hid while some remaining debt still ends later.
 * CalculateDebtPayoffSchedule does the per-month amortization, including the snowball extras.
 * Results and running flags live in public static fields that every run overwrites, so each call
 * also changes what later callers read.
 */
using Money.Core.Settings;
using Money.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Money.Models.Debts
{
    /// <summary>
    /// A list of per-debt schedule results. Its properties recompute on every read by walking the
    /// whole list, and on an empty list the sums are 0.
    /// </summary>
    public class PayoffSchedule : List<DebtWithSchedule>
    {
        public double TotalRemainingDebt
        {
            get
            {
                double sum = 0;
                foreach (var item in this)
                {
                    sum += item.RemainingBalance;
                }
                return sum;
            }
        }

        public double TotalInitialDebt
        {
            get
            {
                double sum = 0;
                foreach (var item in this)
                {
                    sum += item.InitialBalance;
                }
                return sum;
            }
        }

        /// <summary>
        /// Returns the latest PayoffBy, but never a date earlier than today. An empty list, or one
        /// whose payoff dates are all in the past, gives DateTime.Today.
        /// </summary>
        public DateTime TotalFreeByDate
        {
            get
            {
                var maxDate = DateTime.Today;
                foreach (var item in this)
                {
                    if (item.PayoffBy > maxDate)
                    {
                        maxDate = item.PayoffBy;
                    }
                }
                return maxDate;
            }
        }

        /// <summary>
        /// Stops at the first item that needs a fast-forward; an empty list gives false.
        /// </summary>
        public bool IsNeedFastForward
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.IsNeedFastForward)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Every public static field below holds state from the most recent calculation and is shared
    /// by all callers.
    /// </summary>
    public static class PayoffScheduleCalculator
    {
        /// <summary>
        /// Set by CalculateTotals, or zeroed by ResetTotals, at the end of each
        /// CalculatePayoffSchedule run.
        /// </summary>
        public static double TotalMonthlyPayment = 0;
        public static double TotalInterest = 0;
        public static double InterestSaved = 0;
        public static double YearsSaved = 0;
        /// <summary>
        /// Acts as a 0/1 flag so the one-off extra payment goes only into the first month of a
        /// schedule. CalculateDebtPayoffSchedule sets it back to 0 at the start of each schedule.
        /// </summary>
        public static int pay = 0;
        /// <summary>
        /// Text of the last one-off amount added in the snowball branch of
        /// CalculateDebtPayoffSchedule; cleared to empty at the start of CalculatePayoffSchedule.
        /// </summary>
        public static string oneOffTotal = "";

        public static DateTime FreeBy = DateTime.MinValue;

        /// <summary>
        /// Schedules each debt independently with no snowballs, in input order; CalculateTotals
        /// uses it as the baseline to compare against.
        /// </summary>
        public static PayoffSchedule CalculateSimplePayoffSchedule(List<Debt> debts)
        {
            var ps = new PayoffSchedule();

            foreach (var item in debts)
            {
                ps.Add(CalculateDebtPayoffSchedule(item, null));
            }
            return ps;
        }

        /// <summary>
        /// Returns one schedule per debt. A null or empty list gives an empty schedule and zeroed
        /// totals. When isSnowball is false, every debt is scheduled alone, but the totals are
        /// still computed.
        /// </summary>
        public static PayoffSchedule CalculatePayoffSchedule(List<Debt> debts, bool isSnowball)
        {
            var ps = new PayoffSchedule();
            pay = 0;
            oneOffTotal = "";
            if (debts != null && debts.Count > 0)
            {
                Debt hid = null;

                // IsAdded marks debts already absorbed as snowballs, so flags left from an earlier
                // run must be cleared before the chaining starts.
                foreach (var item in debts)
                {
                    item.IsAdded = false;
                }

                Console.WriteLine(hid);

                if (!isSnowball)
                {
                    foreach (var debt in debts)
                    {
                        ps.Add(CalculateDebtPayoffSchedule(debt, null));
                    }
                }
                else
                {
                    // A working copy: each chosen hid is removed from it, while the caller's list
                    // keeps all its items.
                    var debtsWOhid = new List<Debt>();
                    debtsWOhid.AddRange(debts);

                    var snowball = new Snowball();

                    // The strategy decides which remaining debt becomes the next hid. Aggregate
                    // folds the debts in pairs and keeps the winner; since every comparison is
                    // strict, on a tie the later debt wins. For example, with interests 0.05,
                    // 0.08, 0.08, case 0 picks the third debt. Any unknown strategy value behaves
                    // like case 0.
                    int strategy = Money.Core.Settings.Settings.CurrentStrategy;

                    Func<Debt, Debt, Debt> aggregation;

                    switch (strategy)
                    {
                        case 0: //avalanche interest
                            aggregation = (d1, d2) => d1.Interest > d2.Interest ? d1 : d2;
                            break;
                        case 1: //snowball small
                            aggregation = (d1, d2) => d1.InitialBalance < d2.InitialBalance ? d1 : d2;
                            break;
                        case 2: //snowball big
                            aggregation = (d1, d2) => d1.InitialBalance > d2.InitialBalance ? d1 : d2;
                            break;
                        case 3: //fixed order
                            aggregation = (d1, d2) => d1.TargetPayoffDate < d2.TargetPayoffDate ? d1 : d2;
                            break;
                        default:
                            aggregation = (d1, d2) => d1.Interest > d2.Interest ? d1 : d2;
                            break;
                    }

                    // The list is non-empty here, because debts was checked for Count > 0 and the
                    // copy holds the same items.
                    hid = FindHid(debtsWOhid, aggregation);
                    var isFirst = true;

                    // Each pass removes the hid from the working list, schedules it with its
                    // snowballs, and continues only while some remaining debt, scheduled alone,
                    // ends in a later month than the hid. The one Snowball object is reused across
                    // passes to carry each hid's payment on to the next.
                    while (true)
                    {
                        debtsWOhid.Remove(hid);

                        snowball.ParentDebtID = hid.ID;
                        if (hid.IsDeleted)
                        {
                            snowball.IsDeleted = true;
                            snowball.DeletionDate = hid.DeletionDate;
                        }

                        // On the first pass the snowball starts at the hid's NextDueDate and uses
                        // the global ExtraPayment as both its extra and its migration amount.
                        // Later passes keep the values set below from the previous hid.
                        if (isFirst)
                        {
                            snowball.StartDate = hid.NextDueDate;
                            snowball.ExtraPayment += Money.Core.Settings.Settings.ExtraPayment;
                            snowball.MigrationPayment += Money.Core.Settings.Settings.ExtraPayment;
                            snowball.IsQuite = true;

                            isFirst = false;
                        }
                        else
                        {
                            snowball.IsQuite = false;
                        }

                        // Cleared so that CalculateDebtPayoffSchedule applies the drift shift to
                        // this snowball once for the new hid.
                        snowball.DriftApplyed = false;
                        var hidws = CalclulateWithSnowballs(hid, debtsWOhid, snowball);

                        if (hidws != null)
                            ps.Add(hidws);


                        // Hands the hid's payment on to the next hid. The migration part is what
                        // the last month leaves unused, and the full ActualMonthlyPayment applies
                        // from the month after. For example, an actual payment of 500 with a last
                        // payment of 120 gives 380 in the payoff month and 500 after that.
                        if (!hid.IsAdded)
                        {
                            if (hidws.Schedule != null && hidws.Schedule.Count > 0)
                            {
                                snowball.MigrationPayment = hidws.ActualMonthlyPayment - hidws.Schedule[hidws.Schedule.Count - 1].TotalPayment;
                            }

                            // An empty ActualSchedule marks the snowball as paid, which lets
                            // CalculateDebtPayoffSchedule shift its start by the drift difference.
                            if (hidws.ActualSchedule.Count == 0)
                            {
                                snowball.IsPaid = true;
                            }
                            else
                            {
                                snowball.IsPaid = false;
                            }

                            snowball.ExtraPayment = hidws.ActualMonthlyPayment;
                            snowball.ParentDebtDrift = hidws.Drift;
                            snowball.StartDate = hidws.PayoffBy;
                        }
                        else
                        {
                            var itemLoc = debts.Find(d => d.ID == hid.ID);

                            if (itemLoc != null)
                                itemLoc.IsAdded = true;
                        }

                        // Compares by the first day of the month, so two debts ending in the same
                        // month are not "later". If none of the remaining debts ends later, the
                        // loop stops.
                        List<Debt> findRemainingDebts = debtsWOhid.FindAll(d =>
                        {
                            var schedule = CalculateDebtPayoffSchedule(d, null);
                            DateTime c = new DateTime(schedule.PayoffBy.Year, schedule.PayoffBy.Month, 1);
                            DateTime e = new DateTime(hidws.PayoffBy.Year, hidws.PayoffBy.Month, 1);

                            return c > e;
                        });

                        if (findRemainingDebts != null && findRemainingDebts.Count > 0)
                        {
                            // Marks the finished hid in the caller's list so its last payment is
                            // flagged further down.
                            var itemLoc = debts.Find(d => d.ID == hid.ID);

                            if (itemLoc != null)
                                itemLoc.IsAdded = true;

                            hid = FindHid(debtsWOhid, aggregation);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Debts never chosen as hid, including those absorbed as snowballs, get
                    // stand-alone schedules with no snowball.
                    foreach (var item in debtsWOhid)
                    {
                        var hidws = CalculateDebtPayoffSchedule(item, null);
                        ps.Add(hidws);
                    }
                }
            }

            // For every debt flagged IsAdded, the last payment of its schedule is marked both
            // IsSnowball and IsLast.
            if (ps.Count() > 0)
            {
                foreach (var debt in debts)
                {
                    if (debt.IsAdded)
                    {
                        var dInd = ps.Find(d => d.ID == debt.ID);
                        if (dInd != null && dInd.Schedule != null && dInd.Schedule.Count > 0)
                        {
                            dInd.Schedule[dInd.Schedule.Count - 1].IsSnowball = true;
                            dInd.Schedule[dInd.Schedule.Count - 1].IsLast = true;
                        }
                    }
                }

                // Totals are computed only when at least one non-deleted debt and one non-deleted
                // schedule remain; otherwise they are zeroed.
                var filteredDebts = debts.FindAll(d => !d.IsDeleted);
                var filteredDWS = ps.FindAll(dws => !dws.IsDeleted);

                if (filteredDebts.Count > 0 && filteredDWS.Count > 0)
                {
                    CalculateTotals(debts, isSnowball, ps);

                }
                else
                {
                    ResetTotals();
                }
            }
            else
            {
                ResetTotals();
            }

            return ps;
        }

        /// <summary>
        /// Clears the totals and FreeBy; pay and oneOffTotal are left as they are.
        /// </summary>
        private static void ResetTotals()
        {
            TotalMonthlyPayment = 0;
            TotalInterest = 0;
            InterestSaved = 0;
            YearsSaved = 0;
            FreeBy = DateTime.MinValue;
        }

        /// <summary>
        /// Aggregate without a seed throws InvalidOperationException on an empty list, so callers
        /// must pass at least one debt.
        /// </summary>
        private static Debt FindHid(List<Debt> debtsWOhid, Func<Debt, Debt, Debt> aggregation)
        {
            return debtsWOhid.Aggregate(aggregation);
        }

        /// <summary>
        /// Compares the given schedule with a stand-alone baseline built from the same debts.
        /// TotalMonthlyPayment sums TargetMonthlyPayment over non-deleted schedules and adds the
        /// global ExtraPayment once in snowball mode; for example, targets 200 and 300 plus an
        /// extra of 100 give 600.
        /// </summary>
        private static void CalculateTotals(List<Debt> debts, bool isSnowball, PayoffSchedule ps)
        {
            TotalMonthlyPayment = 0;
            TotalInterest = 0;


            var psTemp = CalculateSimplePayoffSchedule(debts);

            double summInterest = 0;

            foreach (var item in psTemp)
            {
                if (!item.IsDeleted)
                    summInterest += item.TotalInterest;
            }

            foreach (var item in ps)
            {
                if (!item.IsDeleted)
                {
                    TotalMonthlyPayment += item.TargetMonthlyPayment;
                    TotalInterest += item.TotalInterest;
                }
            }

            if (isSnowball)
            {
                TotalMonthlyPayment += Money.Core.Settings.Settings.ExtraPayment;
            }

            // For example, a baseline interest of 1200 and a snowball interest of 900 give 300
            // saved.
            InterestSaved = summInterest - TotalInterest;

            // FreeBy is the latest PayoffBy across all schedules, deleted ones included.
            // YearsSaved converts the gap to the baseline's latest payoff into years of 365 days;
            // a gap of 730 days gives 2.0.
            FreeBy = ps.Aggregate((dws1, dws2) => dws1.PayoffBy > dws2.PayoffBy ? dws1 : dws2).PayoffBy;
            YearsSaved = (psTemp.Aggregate((dws1, dws2) => dws1.PayoffBy > dws2.PayoffBy ? dws1 : dws2).PayoffBy - FreeBy).TotalDays / 365.0;
        }

        /// <summary>
        /// Repeatedly schedules the hid with the current snowball list. Each pass takes the debts
        /// that end on or before the hid's payoff month and after the last month already handled,
        /// and adds snowballs for the earliest such month. Adding snowballs can move the hid's
        /// payoff earlier, so every pass recomputes it. The loop ends when a pass finds no new
        /// debts.
        /// </summary>
        private static DebtWithSchedule CalclulateWithSnowballs(Debt hid, List<Debt> debts, Snowball hidSnowball)
        {
            var snowballs = new List<Snowball>(new[] { hidSnowball });

            // Starting at MinValue lets the first pass consider every debt; each later pass raises
            // this floor to the month just handled.
            DateTime latestCheckedEarliestDebtPayoffDate = DateTime.MinValue;

            DebtWithSchedule hidws = null;
            while (true)
            {
                hidws = CalculateDebtPayoffSchedule(hid, snowballs);


                List<Debt> findRemainingDebts = debts.FindAll(d =>
                {
                    var schedule = CalculateDebtPayoffSchedule(d, null);
                    DateTime c = new DateTime(schedule.PayoffBy.Year, schedule.PayoffBy.Month, 1);
                    DateTime e = new DateTime(hidws.PayoffBy.Year, hidws.PayoffBy.Month, 1);

                    // Moves the candidate's payoff month earlier by the drift difference. For
                    // example, a hid drift of 3 and a candidate drift of 1 move it back two
                    // months.
                    int driftDifference = hidws.Debt.Drift - d.Drift;
                    c = c.AddMonths(-driftDifference);

                    return c <= e && c > latestCheckedEarliestDebtPayoffDate;
                });

                // Debts already absorbed and the hid itself are not added again.
                findRemainingDebts.RemoveAll(d => d.IsAdded);

                var itemLoc = debts.Find(d => d.ID == hidws.ID);
                if (itemLoc != null)
                {
                    findRemainingDebts.Remove(itemLoc);
                }

                if (findRemainingDebts != null && findRemainingDebts.Count > 0)
                {
                    // Debts paying off in the earliest payoff month are added together in one
                    // pass, so the next pass starts after that month.
                    var minDate = findRemainingDebts.Min(d => CalculateDebtPayoffSchedule(d, null).PayoffBy);
                    minDate = new DateTime(minDate.Year, minDate.Month, 1);

                    // Takes only the candidates paying off before the first day of the next month,
                    // which means those in minDate's month.
                    foreach (var item in findRemainingDebts.Where(d => CalculateDebtPayoffSchedule(d, null).PayoffBy < minDate.AddMonths(1)))
                    {
                        var debtWithSchedule = CalculateDebtPayoffSchedule(item, null);

                        latestCheckedEarliestDebtPayoffDate = minDate;

                        if (item.IsAdded == false)
                        {
                            // A debt with payments gets a snowball built like the one in
                            // CalculatePayoffSchedule: the migration part in its payoff month and
                            // the full actual payment after that. A paid-off debt also passes on
                            // its drift.
                            if (debtWithSchedule.Schedule != null && debtWithSchedule.Schedule.Count > 0)
                            {
                                var snowball = new Snowball();
                                snowball.ParentDebtID = debtWithSchedule.ID;
                                snowball.StartDate = debtWithSchedule.PayoffBy;
                                snowball.MigrationPayment = debtWithSchedule.ActualMonthlyPayment - debtWithSchedule.Schedule[debtWithSchedule.Schedule.Count - 1].TotalPayment;
                                snowball.ExtraPayment = debtWithSchedule.ActualMonthlyPayment;
                                snowball.IsAdded = false;

                                if (debtWithSchedule.IsDeleted)
                                {
                                    snowball.IsDeleted = true;
                                    snowball.DeletionDate = debtWithSchedule.DeletionDate;
                                }

                                if (debtWithSchedule.ActualSchedule.Count == 0) // if paid off
                                {
                                    snowball.IsPaid = true;
                                    snowball.ParentDebtDrift = item.Drift;
                                }

                                snowballs.Add(snowball);
                                item.IsAdded = true;
                            }
                            else
                            {
                                // A debt with no payments in its schedule passes its whole
                                // TargetMonthlyPayment as extra from its payoff date, with no
                                // migration part.
                                var snowball = new Snowball();
                                snowball.ParentDebtID = debtWithSchedule.ID;
                                snowball.StartDate = debtWithSchedule.PayoffBy;
                                snowball.IsPaid = true;

                                snowball.MigrationPayment = 0;
                                snowball.ExtraPayment = debtWithSchedule.TargetMonthlyPayment;
                                snowball.IsAdded = false;

                                snowballs.Add(snowball);
                                item.IsAdded = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            return hidws;
        }

        /// <summary>
        /// Snowball flags are reset first, because the same objects are scheduled again on every
        /// pass. Interest is applied as a yearly fraction divided by 12, so 0.12 gives 0.01 per
        /// month on EditedBalance.
        /// </summary>
        private static DebtWithSchedule CalculateDebtPayoffSchedule(Debt d, List<Snowball> snowballs)
        {
            if (snowballs != null && snowballs.Count > 0)
                foreach (var item in snowballs)
                {
                    item.IsAdded = false;
                    item.IsMigrationAdded = false;
                    item.IsRemoved = false;
                }

            var debtWithSchedule = new DebtWithSchedule(d);

            var balance = d.EditedBalance;
            var monthlyInterestRate = d.Interest / 12;
            var monthlyPayment = d.TargetMonthlyPayment;
            var oneOffAmount = d.OneofextraPayment;
            var isTrue = d.Isoneofextra;

            debtWithSchedule.ActualMonthlyPayment = monthlyPayment;

            // The first payment falls one month after StartDate, or after BalanceDate when
            // StartDate is unset.
            var startDate = d.StartDate == DateTime.MinValue ? d.BalanceDate : d.StartDate;
            startDate = startDate.AddMonths(1);

            bool isQuite = false;

            DateTime currDate = new DateTime(startDate.Year, startDate.Month, 1);

            // The reported ActualMonthlyPayment is the target plus every snowball's ExtraPayment,
            // whatever month it starts in; this is the amount later passed on to the next debt.
            double oldExtra = 0;
            // snowball sum (its yours or it from sb who paid off already)
            if (snowballs != null)
            {
                foreach (var item in snowballs)
                {
                    oldExtra += item.ExtraPayment;
                }
            }

            debtWithSchedule.ActualMonthlyPayment = monthlyPayment + oldExtra;

            pay = 0;
            // The loop runs until the balance is below one cent, or until a payment no longer
            // covers the month's interest by at least a cent.
            while (balance >= 0.01)
            {
                if (snowballs != null && snowballs.Count > 0)
                {
                    foreach (var item in snowballs)
                    {
                        if (debtWithSchedule.Snowballs == null)
                            debtWithSchedule.Snowballs = new List<Snowball>();

                        // A snowball whose parent is this same debt is used in the arithmetic but
                        // not listed on the result.
                        if (!debtWithSchedule.Snowballs.Contains(item) && item.ParentDebtID != debtWithSchedule.ID)
                        {
                            debtWithSchedule.Snowballs.Add(item);
                        }

                        // The drift shift is applied once per hid. A positive difference moves the
                        // start earlier; the deletion date moves by the difference even when it is
                        // negative. For example, drift 4 against a parent drift of 1 moves the
                        // start three months earlier.
                        if (item.IsPaid && !item.DriftApplyed)
                        {
                            int driftDifference = d.Drift - item.ParentDebtDrift;
                            if (driftDifference > 0)
                            {
                                item.StartDate = item.StartDate.AddMonths(-driftDifference);
                            }
                            if (item.IsDeleted)
                            {
                                item.DeletionDate = item.DeletionDate.AddMonths(-driftDifference);
                            }
                            item.DriftApplyed = true;
                        }

                        // A snowball from a deleted debt keeps feeding this schedule up to the
                        // month of its deletion date; after that its extra payment, if it was
                        // added, is taken back out once.
                        if (!item.IsDeleted ||
                            new DateTime(item.DeletionDate.Year, item.DeletionDate.Month, 1) >= currDate)
                        {
                            // A snowball with no start date never adds to the payment.
                            if (item.StartDate != DateTime.MinValue)
                            {
                                if (new DateTime(item.StartDate.Year, item.StartDate.Month, 1) >=
                                    new DateTime(d.StartDate.Year, d.StartDate.Month, 1)) // fixes gap by application of migration by last payment date per current debt
                                {
                                    var startDateMonth = new DateTime(item.StartDate.Year, item.StartDate.Month, 1);

                                    // A snowball adds to monthlyPayment at most once per schedule,
                                    // and the raised payment then carries on to later months.
                                    if (currDate >= startDateMonth && !item.IsAdded)
                                    {
                                        if (currDate == startDateMonth)
                                        {
                                            monthlyPayment += item.MigrationPayment; // short migration addition for very first month
                                            item.IsMigrationAdded = true;

                                            if (!item.IsQuite && !item.IsDeleted)
                                            {
                                                // The payment row for the migration month carries
                                                // isQuite, unless the snowball itself is marked
                                                // IsQuite or is deleted; the flag clears once the
                                                // full extra applies.
                                                isQuite = true;
                                            }
                                        }
                                        else // and addittion after migration is applyed
                                        {
                                            if (item.IsMigrationAdded)
                                            {
                                                // Adds the rest of the extra, so the total increase
                                                // equals ExtraPayment. With an extra of 500 and a
                                                // migration of 380, the payment rises by 380 and
                                                // then by 120 more.
                                                monthlyPayment = monthlyPayment + item.ExtraPayment - item.MigrationPayment; // just to be more responsive on n-month payment
                                            }
                                            else
                                            {
                                                monthlyPayment += item.ExtraPayment;
                                            }

                                            item.IsAdded = true;
                                            isQuite = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (!item.IsRemoved && (item.IsAdded || item.IsMigrationAdded) && monthlyPayment > item.ExtraPayment)
                        {
                            // Subtracted only when the payment exceeds the extra, and never
                            // allowed to drop below the debt's own target payment.
                            monthlyPayment = monthlyPayment - item.ExtraPayment; // decrease from total to put it on account
                            if (monthlyPayment < d.TargetMonthlyPayment)
                            {
                                monthlyPayment = d.TargetMonthlyPayment;
                            }

                            item.IsRemoved = true;
                        }
                    }

                    // The one-off amount counts only in the first month's payment; it is taken
                    // back out below once that month has been computed.
                    if (pay == 0)
                    {
                        monthlyPayment += oneOffAmount;
                        oneOffTotal = oneOffAmount.ToString();
                    }

                    // Interest is rounded to cents; a balance of 1000 at 0.01 per month gives
                    // 10.00, and a 200 payment then pays 190 principal. When principal is under a
                    // cent, the schedule ends with the balance left unpaid.
                    var interest = Math.Round(balance * monthlyInterestRate, 2);
                    var principal = monthlyPayment - interest;

                    // final payment logic, real balance
                    if (principal < 0.01) break;

                    var currentPayment = monthlyPayment;

                    if (pay == 0)
                    {
                        monthlyPayment -= oneOffAmount;
                        pay = 1;
                    }

                    // The final month pays off exactly the balance plus interest. For example, a
                    // balance of 150 with 1.50 interest and a 200 payment records 151.50.
                    if (principal > balance)
                    {
                        principal = balance;
                        balance = 0;

                        currentPayment = principal + interest;
                    }
                    else
                    {
                        balance -= principal;
                    }

                    // Rows use the actual payment date, while the month comparisons above use
                    // currDate, the first of that month.
                    debtWithSchedule.Schedule.Add(new Payment(startDate, currentPayment, principal, interest, balance, isQuite, oneOffAmount, isTrue));
                }
                else
                {
                    // The one-off extra payment goes into the first month here too.
                    if (pay == 0)
                    {
                        monthlyPayment += oneOffAmount;
                    }

                    // Uses the same arithmetic as the snowball branch, only without any snowball
                    // adjustments.
                    var interest = Math.Round(balance * monthlyInterestRate, 2);
                    var principal = monthlyPayment - interest;

                    // final payment logic, real balance
                    if (principal < 0.01)
                    {
                        break;
                    }

                    var currentPayment = monthlyPayment;
                    if (pay == 0)
                    {
                        monthlyPayment -= oneOffAmount;
                        pay = 1;
                    }

                    if (principal > balance)
                    {
                        principal = balance;
                        balance = 0;

                        currentPayment = principal + interest;
                    }
                    else
                    {
                        balance -= principal;
                    }

                    debtWithSchedule.Schedule.Add(new Payment(startDate, currentPayment, principal, interest, balance, isQuite, oneOffAmount, isTrue));
                }

                // AddMonths throws past DateTime.MaxValue; in that case the schedule built so far
                // is returned.
                try
                {
                    startDate = startDate.AddMonths(1);
                    currDate = new DateTime(startDate.Year, startDate.Month, 1);
                }
                catch (Exception)
                {
                    return debtWithSchedule;
                }
            }
            return debtWithSchedule;
        }

        /// <summary>
        /// Reports how much above its target this debt pays at its peak under the snowball plan.
        /// When snowball mode is off, it returns the target payment with a snowball of 0.
        /// </summary>
        public static DebtWithSnowball CalculateDebtWithSnowball(Debt debt)
        {
            DebtWithSnowball dws = new DebtWithSnowball();
            dws.Snowball = 0;
            dws.MonthlyWithSnowball = debt.TargetMonthlyPayment;

            if (!Money.Core.Settings.Settings.IsSnowball)
            {
                return dws;
            }

            // Any entry with the same ID is replaced by the given debt, appended at the end; on a
            // tie in the strategy comparison, this debt therefore wins.
            var debts = Data.DebtFreeManager.SimpleDebts;

            var debtFDDDP = debts.Find(d => d.ID == debt.ID);
            if (debtFDDDP != null)
            {
                debts.Remove(debtFDDDP);
            }

            debts.Add(debt);

            // This run also overwrites the static totals and FreeBy.
            var ps = CalculatePayoffSchedule(debts, true);
            var debtWithSchedule = ps.Find(d => d.ID == debt.ID);

            if (debtWithSchedule != null && debtWithSchedule.Schedule != null && debtWithSchedule.Schedule.Count > 0)
            {
                // The snowball start is the date of the first payment above target; it stays
                // NextDueDate if no payment exceeds the target.
                var lastPaymentDate = debtWithSchedule.NextDueDate;
                Payment endSbPayment = null;

                foreach (var item in debtWithSchedule.Schedule)
                {
                    if (item.Amount > debtWithSchedule.TargetMonthlyPayment)
                    {
                        lastPaymentDate = item.Date;
                        break;
                    }
                }

                // The peak is the second-to-last payment, or the last one if it is larger, since
                // the last month may be a partial payoff. For example, payments of 500 then 120
                // give 500.
                if (debtWithSchedule.Schedule.Count == 1)
                {
                    endSbPayment = debtWithSchedule.Schedule[debtWithSchedule.Schedule.Count - 1];
                }
                else
                {
                    endSbPayment = debtWithSchedule.Schedule[debtWithSchedule.Schedule.Count - 2];

                    // Last is rollOver
                    var sbPayment = debtWithSchedule.Schedule[debtWithSchedule.Schedule.Count - 1];
                    if (sbPayment.Amount > endSbPayment.Amount)
                    {
                        endSbPayment = sbPayment;
                    }
                }

                // For example, a peak of 500 over a target of 300 gives 200. Amounts of 0.009 or
                // less are treated as no snowball.
                dws.Snowball = endSbPayment.Amount - debt.TargetMonthlyPayment;
                if (dws.Snowball > 0.009)
                {
                    dws.SnowballStartDate = lastPaymentDate;
                    dws.SnowballEndDate = debtWithSchedule.PayoffBy;
                }
                else
                {
                    dws.Snowball = 0;
                }

                // Uses the same threshold, so the reported monthly payment is the peak only when a
                // snowball was found.
                if (endSbPayment.Amount - debt.TargetMonthlyPayment > 0.009)
                {
                    dws.MonthlyWithSnowball = endSbPayment.Amount;
                }
                else
                {
                    dws.MonthlyWithSnowball = debt.TargetMonthlyPayment;
                }

            }
            else
            {
                dws.Snowball = 0;
                dws.MonthlyWithSnowball = debt.TargetMonthlyPayment;
            }


            return dws;
        }
    }

    /// <summary>
    /// Carries the payment freed by one debt into another debt's schedule: MigrationPayment applies
    /// in the start month and ExtraPayment in full after it. IsAdded, IsMigrationAdded and
    /// IsRemoved are reset at the start of each schedule, and DriftApplyed keeps the drift shift to
    /// once per hid.
    /// </summary>
    public class Snowball
    {
        public DateTime StartDate { get; set; }
        public double MigrationPayment { get; set; }
        public double ExtraPayment { get; set; }
        public bool IsAdded { get; set; }
        public bool IsMigrationAdded { get; set; }

        public bool IsQuite { get; set; }
        public bool IsPaid { get; set; }
        public int ParentDebtID { get; set; }
        /// <summary>
        /// Compared with the scheduled debt's Drift to move StartDate, and DeletionDate when the
        /// snowball is deleted.
        /// </summary>
        public int ParentDebtDrift { get; set; }
        public bool DriftApplyed { get; set; }

        public bool IsDeleted { get; set; }
        public DateTime DeletionDate { get; set; }

        public bool IsRemoved { get; set; }
    }

    /// <summary>
    /// Result of CalculateDebtWithSnowball: the extra over target, the peak monthly payment, and
    /// the dates between which the extra applies.
    /// </summary>
    public class DebtWithSnowball
    {
        public Debt Debt;
        public double Snowball;
        public DateTime SnowballStartDate;
        public DateTime SnowballEndDate;
        public double MonthlyWithSnowball;
    }
}
