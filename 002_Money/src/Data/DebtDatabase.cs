/*
 * Stores debts and their payments in a local SQLite file through sqlite-net, and brings older Debt
 * tables up to the current columns when the file is opened. The constructor checks the Debt
 * table's columns once. For each missing column it reads every row, drops and recreates the table,
 * then writes the rows back with a value for the new column. Payments share one table and link to
 * a debt by DebtID; IsActual true marks recorded transactions and false marks schedule rows. Every
 * read and write takes one static lock, and because the lock is reentrant, locked methods can call
 * each other.
 */
using Money.Core.Settings;
using Money.Models.Debts;
using Money.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace Money.Data
{
    public class DebtDatabase : SQLiteConnection
    {
        /// <summary>
        /// Static, so every DebtDatabase instance in the process serializes its calls on this one
        /// object.
        /// </summary>
        static object locker = new object();

        public static string DatabaseFilePath
        {
            get
            {
                var basePath = "";
                var sqliteFilename = "DebtDB.db3";
                // On iOS, MyDocuments is the app's Documents folder, and "../Library/" moves the
                // file into the Library folder beside it; other platforms keep the file in
                // MyDocuments itself.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "../Library/");
                }
                else
                {
                    basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                }
                var path = Path.Combine(basePath, sqliteFilename);
                // The full path is written to the console on every read of this property.
                System.Console.WriteLine(path);
                return path;
            }
        }

        /// <summary>
        /// The false argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns are
        /// stored as text rather than tick counts. Opening also runs the schema upgrade below, so
        /// the first open of an older file rewrites its Debt table.
        /// </summary>
        public DebtDatabase(string path) : base(path, false)
        {

            // GetTableInfo gives an empty list when the table does not exist. This list is read
            // once and never refreshed, so every column check below compares against the columns
            // the file had before any rebuild.
            var debtsInfo = GetTableInfo("Debt");
            if (!debtsInfo.Any())
            {
                this.CreateTable<Debt>();
            }

            // After the first rebuild the table already has every column, but the later blocks
            // still run for their own missing columns because they test the stale list. Each of
            // those blocks then sets its default on rows that only hold the type's default value.
            // On a brand-new table the list is empty, so every block runs over zero rows.
            var colName = "StartDate";
            var colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    // Each debt goes back under its own ID, so Payment rows that point to its
                    // DebtID still match.
                    // Older rows had no start date, so the balance date becomes the start of the
                    // schedule.
                    d.StartDate = d.BalanceDate;
                    InsertOrReplace(d);
                }
            }
            colName = "EditedBalance";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    // Seeds the edited balance from the stored one; for example, a debt with
                    // 1200.00 remaining starts with an EditedBalance of 1200.00.
                    d.EditedBalance = d.RemainingBalance;
                    InsertOrReplace(d);
                }
            }
            colName = "Drift";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    d.Drift = 0;
                    InsertOrReplace(d);
                }
            }
            colName = "IsDeleted";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    d.IsDeleted = false;
                    InsertOrReplace(d);
                }
            }

            colName = "DeletionDate";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    d.DeletionDate = DateTime.MinValue;
                    InsertOrReplace(d);
                }
            }

            colName = "OneofextraPayment";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    d.OneofextraPayment = d.OneofextraPayment;
                    InsertOrReplace(d);
                }
            }

            colName = "Isoneofextra";
            colInfo = debtsInfo.Find((c) => colName.Equals(c.Name));
            if (colInfo == null)
            {
                //add new column in debts
                var debts = GetDebts();
                DropTable<Debt>();
                this.CreateTable<Debt>();
                foreach (var d in debts)
                {
                    // Existing rows are set to true here, not left at bool's default of false.
                    d.Isoneofextra = true;
                    InsertOrReplace(d);
                }
            }

            // The Payment table is only created when it is absent; it has no column upgrade step
            // like the Debt table's.
            var schduleCosulums = GetTableInfo("Payment");
            if (!schduleCosulums.Any())
            {
                this.CreateTable<Payment>();
            }
        }

        private List<Debt> GetDebts()
        {
            lock (locker)
            {
                return Table<Debt>().Select(i => i).ToList();
            }
        }

        Debt GetDebt(int id)
        {
            lock (locker)
            {
                return Table<Debt>().FirstOrDefault(x => x.ID == id);
            }
        }

        public Debt GetDebtWithTransactions(int id)
        {
            lock (locker)
            {
                // GetDebt and GetDebtTransactions take the same lock again, and Monitor is
                // reentrant, so this does not block. When no debt has the ID, the result is null
                // and no payments are read.
                var debt = GetDebt(id);
                if (debt != null)
                {
                    debt.Transactions = GetDebtTransactions(id);
                }
                return debt;
            }
        }

        public List<Debt> GetDebtsWithTransactions()
        {
            lock (locker)
            {
                // Transactions are loaded with one query per debt, so N debts cost N+1 reads.
                var debtList = GetDebts();

                foreach (var debt in debtList)
                {
                    debt.Transactions = GetDebtTransactions(debt.ID);
                }
                return debtList;
            }
        }

        public int SaveDebt(Debt item)
        {
            lock (locker)
            {
                // An ID of zero marks an unsaved debt. An update returns the ID. An insert returns
                // Insert's count of rows added and sets the new ID on the item, so callers can
                // only rely on the result being above zero when a row was written.
                if (item.ID != 0)
                {
                    Update(item);
                    Commit();
                    return item.ID;
                }
                else
                {
                    var result = Insert(item);
                    Commit();
                    return result;
                }
            }
        }

        public int SaveDebtWithTransactions(Debt item)
        {
            lock (locker)
            {
                int result = 0;
                // On update, every recorded transaction of the debt is deleted and then rewritten
                // from item.Transactions, so the stored set matches the list; schedule rows are
                // left alone.
                if (item.ID != 0)
                {
                    //Update existed item.
                    Update(item);
                    result = item.ID;
                    DeleteDebtTransactions(item.ID);
                }
                else
                {
                    result = Insert(item);
                    // Insert sets the new ID on the item; that ID is returned, as on update.
                    result = item.ID;
                }

                //Save transactions
                foreach (var p in item.Transactions)
                {
                    // item.Transactions must not be null. Each payment is tied to the debt's ID
                    // and marked as actual before it is saved.
                    p.DebtID = item.ID;
                    p.IsActual = true;
                    SavePayment(p);
                }
                return result;
            }
        }

        /// <summary>
        /// Delete only debt.
        /// </summary>
        public int DeleteDebt(Debt debt)
        {
            lock (locker)
            {
                // Only the Debt row is removed; its payments keep their DebtID and stay in the
                // Payment table.
                var result = Delete<Debt>(debt.ID);
                AppAnalytics.LogEvent("Debt Delete", "Name", debt.Name, "Balance", debt.RemainingBalance.ToString());
                return result;
            }
        }

        /// <summary>
        /// Delete debt with transactions, schedule won't be deleted.
        /// </summary>
        public int DeleteDebtWithTransactions(DebtWithSchedule d)
        {
            lock (locker)
            {
                // Recorded transactions go before the debt row; this debt's rows with IsActual
                // false remain.
                DeleteDebtTransactions(d.ID);

                var result = Delete<Debt>(d.ID);
                AppAnalytics.LogEvent("Debt Delete", "Name", d.Name, "Balance", d.RemainingBalance.ToString());

                return result;
            }
        }

        public List<Payment> GetPayments()
        {
            lock (locker)
            {
                return Table<Payment>().Select(i => i).ToList();
            }
        }

        public List<Payment> GetDebtPayments(int debtID)
        {
            lock (locker)
            {
                return Table<Payment>().Where(i => i.DebtID == debtID).ToList();
            }
        }

        public List<Payment> GetDebtPayments(int debtID, bool isActual)
        {
            lock (locker)
            {
                // GetDebtTransactions passes true to this method to get recorded transactions, and
                // GetDebtSchedule passes false to get schedule rows.
                return Table<Payment>().Where(i => i.DebtID == debtID && i.IsActual == isActual).ToList();
            }
        }

        public List<Payment> GetDebtTransactions(int debtID)
        {
            return GetDebtPayments(debtID, true);
        }

        public List<Payment> GetDebtSchedule(int debtID)
        {
            return GetDebtPayments(debtID, false);
        }


        public Payment GetPayment(int id)
        {
            lock (locker)
            {
                return Table<Payment>().FirstOrDefault(x => x.ID == id);
            }
        }

        public int SavePayment(Payment item)
        {
            lock (locker)
            {
                // Unlike SaveDebt, no Commit follows. For an insert, the return value is Insert's
                // row count, and the new ID is set on the item.
                if (item.ID != 0)
                {
                    Update(item);
                    return item.ID;
                }
                else
                {
                    return Insert(item);
                }
            }
        }

        public int DeletePayment(Payment item)
        {
            lock (locker)
            {
                return Delete<Payment>(item.ID);
            }
        }

        public void DeleteDebtTransactions(int ID)
        {
            lock (locker)
            {
                // Each transaction is deleted by its ID through DeletePayment; an ID with no
                // transactions deletes nothing.
                var items = GetDebtTransactions(ID);
                foreach (var i in items)
                {
                    DeletePayment(i);
                }
            }
        }
    }
}
