/*
 * Creates or edits a debt through a view model that holds the field state and does the validation.
 * Focus and tap handlers pass field events to the view model or open the date pickers. Save
 * validates the fields, then broadcasts the debt through MessagingCenter as "AddDebt" for a new
 * debt or "SaveDebt" for an existing one, and closes the page. Delete and Fast Forward ask the
 * user to confirm first. Fast Forward copies the advanced balance and dates back into the view
 * model.
 */
using System;
using Money.Models.Debts;
using Money.Services.Store;
using Money.ViewModels.Debts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebtEditPage : ContentPage
	{
		DebtEditViewModel ViewModel;

		/// <summary>
		/// If no view model is passed, one is built with a null argument, so the page always has a
		/// binding context. Initialize runs only after BindingContext is set.
		/// </summary>
		public DebtEditPage(DebtEditViewModel viewModel = default(DebtEditViewModel))
		{
			InitializeComponent();

	        NavigationPage.SetHasBackButton (this, false);

            if (viewModel == null)
            {
                ViewModel = new DebtEditViewModel(null);
            }
            else
            {
                ViewModel = viewModel;
            }

			BindingContext = ViewModel;

            ViewModel.Initialize();
		}

		// --- Actions

		async void Save_Clicked(object sender, EventArgs e)
		{
			// IsOKToSave returns an empty string when the fields are valid; otherwise it returns
			// the message shown in the warning alert.
			var bad = ViewModel.IsOKToSave();

			if (bad == "")
			{
				if (!ViewModel.IsOldDebt)
					MessagingCenter.Send(this, "AddDebt", ViewModel.Debt); 
				else
					MessagingCenter.Send(this, "SaveDebt", ViewModel.Debt); 

				// Send runs before the page is popped, so subscribers receive the debt while this
				// page is still on the stack.
				await Navigation.PopAsync();
				RequestReviewService.RequestReview();
			}
			else
			{
				await DisplayAlert("Warning", bad, "Ok");
			}
		}

		async void Cancel_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		// --- Fields events

		async void MonthlyPayment_Entered(object sender, EventArgs e)
		{
			ViewModel.MonthlyPayment_Entered(sender, e);
		}

		void BasicFields_Entered(object sender, FocusEventArgs e)
		{
			ViewModel.BasicFields_Entered();
		}

		void RemainingBalance_Entered(object sender, FocusEventArgs e)
		{
			ViewModel.RemainingBalance_Entered();
		}

		void BalanceDateViewCell_Tapped(object sender, EventArgs e) 
	    {
	        // A tap acts only while the picker is hidden; focusing it opens the picker for input.
	        if (!BalanceDatePicker.IsVisible)
	        {
				ViewModel.IsDatePicking = true;
	            ViewModel.IsBalanceDateVisible = true;
	            BalanceDatePicker.Focus();
	        }
	    }

		void NextPaymentDateViewCell_Tapped(object sender, EventArgs e) 
	    {
	        if (!NextPaymentDatePicker.IsVisible)
	        {
				ViewModel.IsDatePicking = true;
	            ViewModel.IsBalanceDateVisible = true;
	            NextPaymentDatePicker.Focus();
	        }
	    }

		void PayoffByDateViewCell_Tapped(object sender, EventArgs e) 
	    {
	        if (!PayoffByDatePicker.IsVisible)
	        {
				ViewModel.IsDatePicking = true;
	            PayoffByDatePicker.Focus();
	        }
	    }

		// --- Events

		async void Delete_Clicked(object sender, EventArgs e)
		{
			bool result = await DisplayAlert("Warning", "The debt will be deleted. Are you sure?", "Delete", "Cancel");
			if (result)
			{
	            // Deletion sends DebtWithSchedule, not the Debt object that Save sends.
	            MessagingCenter.Send(this, "DeleteDebt", ViewModel.DebtWithSchedule); 
	            await Navigation.PopAsync();
			}
		}

		async void FF_Clicked(object sender, EventArgs e)
		{
			bool result = await DisplayAlert("Fast Forward", "'Fast Forward' will update Debt to current date as if you were following pay off schedule. Are you ok with this?", "OK", "Cancel");
			if (result)
			{
				Debt updatedDebt = ViewModel.DebtWithSchedule.FastForward();
	            // The new balance is stored as an "N"-formatted string, so 1234.5 becomes
	            // "1,234.50" under an en-US culture.
	            ViewModel.RemainingBalance = updatedDebt.RemainingBalance.ToString("N");
				ViewModel.NextPaymentDate = updatedDebt.NextDueDate;
	            ViewModel.BalanceDate = updatedDebt.BalanceDate;
	            ViewModel.IsNeedFastForward = true;
			}
		}
	}
}
