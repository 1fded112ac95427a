/*
 * Backs the strategy picker: lists every strategy from STRATEGY_DICT and shows the non-deleted
 * debts in the order the current strategy takes them. Choosing a strategy writes it to the
 * settings, updates the IsCurrent flags and reloads the debt list. A SaveDebt message from
 * DebtView reloads the list too. Debts stays empty until one of these happens.
 */
using Money.Core.Settings;
using Money.Data;
using Money.Models.Debts;
using Money.Views.Forms.Debts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Money.ViewModels.PayoffPlan
{
    public class SelectStrategyViewModel : BaseViewModel
    {
        StrategyVM selectedStrategy;

        public ObservableCollection<DebtWithSchedule> Debts { get; set; }

        public ObservableCollection<StrategyVM> Strategies { get; set; }
        public SelectStrategyViewModel()
        {
            Strategies = new ObservableCollection<StrategyVM>(Core.Settings.Settings.STRATEGY_DICT.Select(entry => new StrategyVM()
            {
                Id = entry.Key,
                Name = entry.Value
            }).ToList());

            Debts = new ObservableCollection<DebtWithSchedule>();

            // Indexes the list by position, so the setting must equal the position of its entry in
            // the dictionary's enumeration order; for example, setting 2 picks the third entry.
            selectedStrategy = Strategies[Core.Settings.Settings.CurrentStrategy];

            MessagingCenter.Subscribe<DebtView, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                LoadDebts();
            });
        }

        public StrategyVM SelectedStrategy
        {
            get => selectedStrategy;
            set
            {
                // The setting is written first because StrategyVM.IsCurrent reads it; the two
                // IsCurrent assignments then only raise notifications for the old and new rows.
                // The value must not be null.
                Core.Settings.Settings.CurrentStrategy = value.Id;
                selectedStrategy.IsCurrent = false;
                value.IsCurrent = true;

                SetProperty(ref selectedStrategy, value);
                LoadDebts();
            }
        }

        void LoadDebts()
        {
            List<DebtWithSchedule> debts = new List<DebtWithSchedule>();
            var schedule = DebtFreeManager.NonDeletedDebts;
            // 0 puts the highest interest first, 1 the smallest initial balance, 2 the largest
            // initial balance, and 3 the earliest PayoffBy. Any other value leaves the list empty,
            // so Debts is cleared.
            switch (Core.Settings.Settings.CurrentStrategy)
            {
                case 0:
                    debts = schedule.OrderByDescending(item => item.Interest).ToList();
                    break;
                case 1:
                    debts = schedule.OrderBy(item => item.InitialBalance).ToList();
                    break;
                case 2:
                    debts = schedule.OrderByDescending(item => item.InitialBalance).ToList();
                    break;
                case 3:
                    debts = schedule.OrderBy(item => item.PayoffBy).ToList();
                    break;
                default: break;
            }
            Debts.Clear();
            foreach (var item in debts)
                Debts.Add(item);
        }
    }
}
