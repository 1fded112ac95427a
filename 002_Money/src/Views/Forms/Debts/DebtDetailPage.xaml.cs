/*
 * Shows one debt bound to the given view model and navigates from it to an edit page or back. A
 * "DeleteDebt" message from the edit page also closes this page, and an info button explains how a
 * payment row's snowball amount was derived.
 */
using System;
using System.Linq;
using Money.ViewModels.Debts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebtDetailPage : ContentPage
	{
        private DebtDetailViewModel ViewModel;
        public DebtDetailPage (DebtDetailViewModel viewModel)
		{
			InitializeComponent ();

            // The default back arrow is hidden, so Back_Clicked is the way back.
            NavigationPage.SetHasBackButton(this, false);

            ViewModel = viewModel;
            BindingContext = ViewModel;

            // When the edit page sends "DeleteDebt", this page is popped as well.
            MessagingCenter.Subscribe<DebtEditPage, Models.Debts.DebtWithSchedule>(this, "DeleteDebt", async (sender, dws) =>
            {
                await Navigation.PopAsync();
            });

		}

        private async void EditDebt_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DebtEditPage(new DebtEditViewModel(ViewModel.Debt)));
        }

        private async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();

        }

        private async void Info_Clicked(System.Object sender, System.EventArgs e)
        {
            // The tapped ImageButton must be bound to the Payment row it sits in.
            Models.Debts.Payment pmt = (sender as ImageButton).BindingContext as Models.Debts.Payment;

            string message = "Amount left from minimum payment after paying off the previous Debt is added as one time payment here";
			// The last payment's leftover goes to the next debt rather than coming from the
			// previous one.
			if(pmt.IsLast)
			{
                message = "Amount left from minimum payment after paying off the Debt is added as one time payment to the next debt";
			}

            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Snowball payment", message, "Close");
        }
    }
}
