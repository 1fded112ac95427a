/*
 * Base class for the debt screens' view models: adds a busy flag and a title, each raising change
 * notifications through SetProperty.
 */
using Money.Models.Debts;
using Money.Views.Forms.Debts;
using Xamarin.Forms;

namespace Money.ViewModels.Debts
{
    public class BaseDebtViewModel : BaseViewModel
    {
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }


        bool isBusy = false;

        string title = string.Empty;

    }
}
