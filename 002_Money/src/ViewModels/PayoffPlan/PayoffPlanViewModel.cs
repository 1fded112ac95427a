/*
 * Backs the payoff plan screen: strategy name, snowball switch, extra payment and totals such as
 * monthly payment, interest, interest saved, years saved and debt-free date. Without the pro
 * setting it shows fixed sample figures and ignores edits. With it, the constructor copies values
 * from the settings and PayoffScheduleCalculator, and edits are written back to the settings.
 * Messages about added, saved or deleted debts and strategy changes call RefreshData, which
 * re-reads the calculator totals through the public setters so bindings update. The upgrade
 * message switches the screen to live data.
 */
using System;
using Money.Core.Settings;
using Money.Data;
using Money.Forms.Utils;
using Money.Models.Debts;
using Money.Views.Forms.Debts;
using Xamarin.Forms;

namespace Money.ViewModels.PayoffPlan
{
    public class PayoffPlanViewModel:BaseViewModel
    {

        bool isSnowball = false;
        string currentStrategy = "";
        string extraPayment = "";
        double totalMonthlyPayment;
        double totalInterest;
        double interestSaved;
        double yearsSaved;
        DateTime debtFreeBy = DateTime.Now;

        public PayoffPlanViewModel()
        {
            // Only backing fields are set here, so no change notifications are raised while the
            // object is being built.
            if (IsDemoMode)
                SetDemoData();
            else
            {
                isSnowball = Core.Settings.Settings.IsSnowball;
                currentStrategy = Core.Settings.Settings.STRATEGY_DICT[Core.Settings.Settings.CurrentStrategy];
                // An extra payment of zero or less leaves the text empty instead of showing 0.
                extraPayment = Settings.ExtraPayment > 0 ? Settings.ExtraPayment.ToString() : extraPayment;

                totalMonthlyPayment = PayoffScheduleCalculator.TotalMonthlyPayment;
                totalInterest = PayoffScheduleCalculator.TotalInterest;
                interestSaved = PayoffScheduleCalculator.InterestSaved;
                yearsSaved = PayoffScheduleCalculator.YearsSaved;
                debtFreeBy = PayoffScheduleCalculator.FreeBy;
                
            }

            // Every handler ignores the sender and payload and just calls RefreshData, which
            // returns at once in demo mode.
            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "AddDebt", async (obj, debt) =>
            {
                RefreshData();
            });

            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                RefreshData();
            });

            MessagingCenter.Subscribe<DebtView, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                RefreshData();
            });

            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "AddDebt", async (obj, debt) =>
            {
                RefreshData();
            });
            MessagingCenter.Subscribe<DebtEditPage, DebtWithSchedule>(this, "DeleteDebt", async (obj, dws) =>
            {
                RefreshData();
            });

            MessagingCenter.Subscribe<DebtListPage>(this, "TotalFF", async (obj) =>
            {
                RefreshData();
            });

            MessagingCenter.Subscribe<SelectStrategyPage>(this, "UpdateStrategy", async (obj) =>
            {
                RefreshData();
            });

            // SwitchToProView goes through the public setters, which act only once IsDemoMode is
            // false, that is, once IsPRO is set.
            MessagingCenter.Subscribe<SettingsPage>(this, "UpgradeToPro", (obj) =>
            {
                SwitchToProView();
            });
            
        }
        
        public bool IsSnowball
        {
            get => isSnowball;
            set
            {
                // In demo mode the assignment is dropped and a bound switch keeps the sample
                // value; otherwise the choice is stored in the settings and the totals are
                // re-read.
                if (!IsDemoMode)
                {
                    SetProperty(ref isSnowball, value);
                    Core.Settings.Settings.IsSnowball = value;
                    RefreshData();
                }
            }
        }

        public string CurrentStrategy
        {
            get => currentStrategy;
            set
            {
                // The assigned value is ignored: the stored text always comes from STRATEGY_DICT
                // for the current setting, so any assignment just refreshes it from the settings.
                SetProperty(ref currentStrategy, Core.Settings.Settings.STRATEGY_DICT[Core.Settings.Settings.CurrentStrategy]);
            }
        }

        public string ExtraPayment
        {
            get => extraPayment;
            set
            {
                if (!IsDemoMode)
                {
                    decimal amount = 0;
                    // Only text accepted by IsPositiveDecimal is kept; its parsed amount goes to
                    // Settings.ExtraPayment as a double before the totals are re-read.
                    if (value.IsPositiveDecimal(out amount))
                    {
                        SetProperty(ref extraPayment, value);
                        Settings.ExtraPayment = (double)amount;
                        RefreshData();
                    }
                    else
                    {
                        // Storing the rejected text and then restoring the old one makes two
                        // property changes, so a bound entry already showing the bad text is set
                        // back to the previous value.
                        string old = extraPayment;
                        SetProperty(ref extraPayment, value);
                        SetProperty(ref extraPayment, old);
                        return;
                    }
                }
            }
        }

        public double TotalMonthlyPayment
        {
            get => totalMonthlyPayment;
            set => SetProperty(ref totalMonthlyPayment, value);
        }
        public double TotalInterest
        {
            get => totalInterest;
            set => SetProperty(ref totalInterest, value);
        }
        public double InterestSaved
        {
            get => interestSaved;
            set => SetProperty(ref interestSaved, value);
        }
        public double YearsSaved
        {
            get => yearsSaved;
            set => SetProperty(ref yearsSaved, value);
        }

        public DateTime DebtFreeBy
        {
            // An unset date equal to DateTime.MinValue is shown as the current time instead.
            get => debtFreeBy == DateTime.MinValue ? DateTime.Now : debtFreeBy;
            set => SetProperty(ref debtFreeBy, value);
        }


        /// <summary>
        /// Read from the settings on every access; bindings learn of a change only through the
        /// notification raised in SwitchToProView.
        /// </summary>
        public bool IsDemoMode => !Core.Settings.Settings.IsPRO;


        void RefreshData(bool includeSnowball = false, bool includeExtraPayment = false)
        {
            // The free version keeps its sample figures.
            if (IsDemoMode)
                return;
            DebtFreeManager.isChanged = true;

            var debts = DebtFreeManager.Debts;
            // Each value goes through its public setter, so bound views get change notifications.
            CurrentStrategy = Core.Settings.Settings.STRATEGY_DICT[Core.Settings.Settings.CurrentStrategy];
            TotalMonthlyPayment = PayoffScheduleCalculator.TotalMonthlyPayment;
            TotalInterest = PayoffScheduleCalculator.TotalInterest;
            InterestSaved = PayoffScheduleCalculator.InterestSaved;
            YearsSaved = PayoffScheduleCalculator.YearsSaved;
            DebtFreeBy = PayoffScheduleCalculator.FreeBy;
        }

        /// <summary>
        /// Fixed sample figures for the free version, written to fields only since this runs from
        /// the constructor; the debt-free date is always five years after construction.
        /// </summary>
        void SetDemoData()
        {
            isSnowball = true;
            currentStrategy = Core.Settings.Settings.STRATEGY_DICT[0];
            extraPayment = "1,000.00";
            totalMonthlyPayment = 10235.450195312500;
            totalInterest = 74342.500;
            interestSaved = 45345.429687500;
            yearsSaved = 2.5;
            debtFreeBy = DateTime.Now.AddYears(5);
               
        }

        void SwitchToProView()
        {
            // These setters act only because IsDemoMode is now false; OnPropertyChanged then tells
            // bindings that the demo flag itself changed.
            IsSnowball = false;
            ExtraPayment = "";
            OnPropertyChanged(nameof(IsDemoMode));
        }
    }

}
