/*
 * Holds one debt with its payment schedule for the detail screen, or a new empty one when none is
 * passed. The title is copied from the debt's name once, at construction. A SaveDebt message from
 * DebtEditPage or DebtView replaces Debt with DebtFreeManager.RecalculateDebts applied to the
 * saved debt.
 */
using Money.Models.Debts;
using Money.Views.Forms.Debts;
using Xamarin.Forms;
using Money.Data;


namespace Money.ViewModels.Debts
{
    public class DebtDetailViewModel : BaseDebtViewModel
    {
        public DebtDetailViewModel(DebtWithSchedule _debt = null)
        {
            if (_debt == null)
            {
                this.Debt = new DebtWithSchedule();
            }
            else
            {
                this.Debt = _debt;
            }
            // Not updated when a later SaveDebt message replaces Debt.
            this.Title = Debt.Name;

            MessagingCenter.Subscribe<DebtEditPage, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                this.Debt = DebtFreeManager.RecalculateDebts(debt);
            });

            MessagingCenter.Subscribe<DebtView, Debt>(this, "SaveDebt", async (obj, debt) =>
            {
                this.Debt = DebtFreeManager.RecalculateDebts(debt);
            });

        }
        public DebtWithSchedule Debt
        {
            get => debt;
            set => SetProperty(ref debt, value);
        }
        DebtWithSchedule debt;
    }
}
