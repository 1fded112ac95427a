/*
 * Lists the non-deleted debts along with totals for remaining balance, initial balance and the
 * latest payoff date. Add, save and delete requests arrive through MessagingCenter from the edit
 * page and the debt view. Each is passed to DebtFreeManager and then sets IsBusy, and a
 * DataChanged event does the same. ExecuteLoadDebtsCommand rebuilds the list and the totals and
 * always clears IsBusy at the end.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Money.Models.Debts;
using Money.Data;
using Money.Views.Forms.Debts;

namespace Money.ViewModels.Debts
{
    public class DebtsViewModel : BaseDebtViewModel
    {
        public ObservableCollection<DebtWithSchedule> Debts { get; set; }
        public Command LoadDebtsCommand { get; set; }
        public bool isNeedFastForward = false;

        public DebtsViewModel()
        {
            Title = "Debts";
            Debts = new ObservableCollection<DebtWithSchedule>();
            LoadDebtsCommand = new Command(async () => await ExecuteLoadDebtsCommand());

            // Subscriptions are keyed by sender type and message name, so 'SaveDebt' needs one
            // registration for each sending type, here both the edit page and the debt view.
            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "AddDebt", async (obj, debt) =>
            {
                DebtFreeManager.SaveDebt(debt);
                IsBusy = true;
            });
            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                DebtFreeManager.SaveDebt(debt);
                IsBusy = true;
            });
            MessagingCenter.Subscribe<DebtView, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                DebtFreeManager.SaveDebt(debt);
                IsBusy = true;
            });
            MessagingCenter.Subscribe<DebtEditPage, DebtWithSchedule>(this, "DeleteDebt", async (obj, dws) =>
            {
                DebtFreeManager.DeleteDebtWithTransactions(dws);
                IsBusy = true;
            });

            // A data change anywhere in DebtFreeManager sets IsBusy in the same way as a handled
            // message.
            DebtFreeManager.DataChanged += delegate
            {
                IsBusy = true;
            };
        }


        /// <summary>
        /// Hides the base member. It scans every debt in DebtFreeManager.Debts rather than only the
        /// loaded list, and is true if any of them needs fast-forwarding.
        /// </summary>
        public new bool IsNeedFastForward {
            get
            {
                foreach (DebtWithSchedule debt in DebtFreeManager.Debts)
                {
                    if (debt.IsNeedFastForward)
                        return true;
                }
                return false;
            }
            set => SetProperty(ref isNeedFastForward, value);
        }
        public void TotalFastForward()
        {
            bool fastForwarded = false;
            foreach (DebtWithSchedule debt in DebtFreeManager.Debts)
            {
                if (debt.IsNeedFastForward)
                {
                    // Each advanced debt is saved right away; IsBusy is set once after the loop,
                    // and only if at least one debt changed.
                    debt.FastForward();
                    DebtFreeManager.SaveDebt(debt.Debt);
                    fastForwarded = true;
                }
            }
            if (fastForwarded)
                IsBusy = true;
        }


        double totalRemainingDebt = 0.0;
        public double TotalRemainingDebt
        {
            get => totalRemainingDebt;
            set => SetProperty(ref totalRemainingDebt, value);
        }
        double totalInitialDebt = 0.0;
        public double TotalInitialDebt
        {
            get => totalInitialDebt;
            set => SetProperty(ref totalInitialDebt, value);
        }
        DateTime totalFreeByDate = DateTime.Today;
        public DateTime TotalFreeByDate
        {
            get => totalFreeByDate;
            set => SetProperty(ref totalFreeByDate, value);
        }







        /// <summary>
        /// The totals sum over the loaded Debts collection, so they match the last reload, and an
        /// empty list gives 0.
        /// </summary>
        private double GetTotalRemainingDebt()
        {
            double total = 0;
            foreach (var debt in Debts)
            {
                total += debt.RemainingBalance;
            }
            return total;
        }
        private double GetTotalInitialDebt()
        {
            double total = 0;
            foreach (var debt in Debts)
            {
                total += debt.InitialBalance;
            }
            return total;
        }
        private DateTime GetTotalFreeByDate()
        {
            // Starts from today, so the result is never earlier than today. Payoffs three and ten
            // months out give ten months out, and an empty list gives today.
            DateTime date = DateTime.Today;
            foreach (var debt in Debts)
            {
                if (debt.PayoffBy > date)
                    date = debt.PayoffBy;
            }
            return date;
        }




        async Task ExecuteLoadDebtsCommand()
        {
            IsBusy = true;

            try
            {
                // Clears the list first so that a reload replaces the entries instead of appending
                // to them.
                Debts.Clear();
                foreach (DebtWithSchedule debtWithSchedule in DebtFreeManager.NonDeletedDebts)
                {
                    Debts.Add(debtWithSchedule);
                }

                TotalRemainingDebt = GetTotalRemainingDebt();
                TotalInitialDebt = GetTotalInitialDebt();
                TotalFreeByDate = GetTotalFreeByDate();

                // Passes the freshly scanned value from the getter through the setter.
                IsNeedFastForward = IsNeedFastForward;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after an exception has been swallowed, so the busy state set at the
                // start of the load and by the message handlers always ends here.
                IsBusy = false;
            }
        }
    }
}
