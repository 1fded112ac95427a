/*
 * Gives the app one static entry point to debt data: a lazily opened DebtDatabase, a cached
 * PayoffSchedule and a change flag. Setting the flag raises DataChanged. The next read of Debts
 * rebuilds the schedule from every stored debt with its transactions and the Snowball setting,
 * then clears the flag. Reading Debts also deletes debts marked IsDeleted that no other debt's
 * snowball references, so most getters here can change the database.
 */
using System;
using System.Collections.Generic;
using Money.Models.Debts;
using Money.Data;
using Money.Utils;
using Money.Core.Settings;


namespace Money.Data
{
    public class DebtFreeManager
    {

        static PayoffSchedule currentSchedule;

        static DebtDatabase _database;

        public delegate void DataChangedEventHandler();
        public static event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Created on first use, which also runs the DebtDatabase schema upgrade.
        /// </summary>
        static DebtDatabase Database
        {
            get
            {
                if (_database == null)
                {
                    _database = new DebtDatabase(DebtDatabase.DatabaseFilePath);
                }
                return _database;
            }
        }

        public static void Initialize()
        {

        }

        private static bool _isChanged = true;
        public static bool isChanged
        {
            get { return _isChanged; }
            // DataChanged fires on every assignment of true, even while the flag is already set;
            // assigning false raises nothing.
            set
            {
                _isChanged = value;
                if (_isChanged && DataChanged != null)
                {
                    DataChanged();
                }
            }
        }

        public static PayoffSchedule Debts
        {
            get
            {
                if (isChanged || currentSchedule == null)
                {
                    currentSchedule = PayoffScheduleCalculator.CalculatePayoffSchedule(Database.GetDebtsWithTransactions(), Settings.IsSnowball);
                }
                isChanged = false;

                // Purged debts leave the database but stay in currentSchedule, and the flag is not
                // set again, so they remain in the returned list until the next rebuild.
                foreach (var item in currentSchedule)
                {
                    if (item.IsDeleted && !IsDebtUsed(item,currentSchedule))
                    {
                        Database.DeleteDebtWithTransactions(item);
                    }
                }
                return currentSchedule;
            }
        }

        public static PayoffSchedule NonDeletedDebts
        {
            get
            {
                PayoffSchedule list = new PayoffSchedule();
                var debts = DebtFreeManager.Debts;
                foreach (var d in debts)
                {
                    if (!d.IsDeleted)
                    {
                        list.Add(d);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Get Database simple list.
        /// </summary>
        public static List<Debt> SimpleDebts
        {
            get
            {
                return Database.GetDebtsWithTransactions();
            }
        }

        public static DebtWithSchedule RecalculateDebts(Debt editedDebt)
        {
            // Builds a preview without saving anything. The edited debt replaces its stored copy,
            // or is appended when its ID is 0, and the whole set is recalculated; the cache and
            // the flag are untouched. The result is the entry matching editedDebt.ID, which for an
            // unsaved debt is one with ID 0, or null.
            var fromDatabase = Database.GetDebtsWithTransactions();

            if (editedDebt.ID != 0)
            {
                var old = fromDatabase.Find((d) => d.ID == editedDebt.ID);
                if (old != null)
                {
                    fromDatabase.Remove(old);
                }
                fromDatabase.Add(editedDebt);
            }
            else
            {
                fromDatabase.Add(editedDebt);
            }
            var newShedule = PayoffScheduleCalculator.CalculatePayoffSchedule(fromDatabase, Settings.IsSnowball);
            var editedDebtSchedule = newShedule.Find((d) => d.ID == editedDebt.ID);
            return editedDebtSchedule;
        }

        /// <summary>
        /// Save debt and report whether the data changed.
        /// </summary>
        public static bool SaveDebt(Debt d)
        {
            // A StartDate of DateTime.MinValue counts as unset and takes the balance date.
            if (d.StartDate == DateTime.MinValue)
            {
                d.StartDate = d.BalanceDate;
            }

            // Read before saving, because an insert sets the new ID on d.
            var isNewDebt = (d.ID == 0);
            if (Database.SaveDebt(d) > 0)
            {
                // Change global var isChanged.
                isChanged = true;
                // Analytics.
                if (isNewDebt)
                {
                    // Counted from the stored list, so the change flag stays set for the return.
                    AppAnalytics.LogEvent("Debt Insert " + SimpleDebts.Count.ToString(), "Name", d.Name, "Balance", d.RemainingBalance.ToString("F"));
                }
                else
                {
                    AppAnalytics.LogEvent("Debt Update", "Name", d.Name, "Balance", d.RemainingBalance.ToString("F"));
                }

            }
            // If nothing was written, the flag is returned unchanged and may still be true from an
            // earlier change.
            return isChanged;
        }

        public static bool DeleteDebtWithTransactions(DebtWithSchedule d)
        {
            Database.DeleteDebtWithTransactions(d);

            // ResetDebts saves each remaining debt through SaveDebt, so DataChanged can fire once
            // per debt before this assignment fires it again.
            ResetDebts();
            isChanged = true;//now recalculate the schedule, without deleted debt.

            return isChanged;
        }

        static bool IsDebtUsed(DebtWithSchedule d, PayoffSchedule debts)
        {
            // True when any debt in the schedule, including d itself, holds a Snowball whose
            // ParentDebtID is d's ID; debts with a null Snowballs list are skipped.
            bool result = false;

            foreach (DebtWithSchedule i in debts ) {
                if (i.Snowballs != null) {
                    var snowball = i.Snowballs.Find((Snowball s) => s.ParentDebtID == d.ID);
                    if (snowball != null)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        public static DebtWithSchedule GetDebtWithSchedule(int id)
        {
            // Goes through Debts, so a lookup can rebuild the schedule and purge deleted debts;
            // the result is null for an unknown ID.
            var debtwsu = Debts.Find((x) => x.ID == id);
            return debtwsu;
        }

        public static List<Payment> GetDebtSchedule(int id)
        {
            var d = GetDebtWithSchedule(id);
            if (d != null)
            {
                return d.Schedule;
            }
            else
            {
                return null;
            }
        }

        public static List<Payment> GetDebtActualSchedule(int id)
        {
            var d = GetDebtWithSchedule(id);
            if (d != null)
            {
                return d.ActualSchedule;
            }
            else
            {
                return null;
            }
        }

        public static List<Payment> GetDebtTransactions(int id)
        {
            var d = GetDebtWithSchedule(id);
            if (d != null)
            {
                return d.Transactions;
            }
            else
            {
                return null;
            }
        }

        public static void ResetDebts()
        {
            // Debts is evaluated once for the loop, so the flag set by each SaveDebt call does not
            // rebuild the list being walked.
            foreach (DebtWithSchedule d in Debts)
            {
                if (d.Debt.IsDeleted)
                {
                    Database.DeleteDebtWithTransactions(d);
                }
                else
                {
                    d.Debt.Drift = 0;

                    d.Debt.EditedBalance = d.Debt.RemainingBalance;
                    d.Debt.StartDate = d.Debt.BalanceDate;

                    SaveDebt(d.Debt);

                }
            }
        }
    }
}
