/*
 * Shows the debt list through a DebtsViewModel the page creates and binds itself, and handles the
 * list's taps and toolbar actions. Tapping an item pushes a detail page for it, and adding a debt
 * pushes an edit page through App.Nav unless a non-PRO user already has two debts, in which case
 * an upgrade offer is shown instead. Fast Forward asks for confirmation, then updates all debts
 * through the view model and broadcasts "TotalFF".
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Money.Models.Debts;
using Money.ViewModels.Debts;
using Money.Core.Settings;

using Views = Money.Views.Forms.Debts;
using Money.Apps.DebtFreeBox.Forms;
using Money.Data;
using Money.Utils;
using Money.Services.Store;

namespace Money.Views.Forms.Debts
{
    [DesignTimeVisible(false)]
    public partial class DebtListPage : ContentPage
    {
        private DebtsViewModel viewModel;
        /// <summary>
        /// Set while an edit page push is awaited, so a second tap during that push does not open a
        /// second edit page.
        /// </summary>
        private bool opening;

        public DebtListPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new DebtsViewModel();
        }

        async void OnItemSelected(object sender, EventArgs args)
        {
            // The tapped view's BindingContext must be a DebtWithSchedule, or the cast throws
            // InvalidCastException.
            var item = (DebtWithSchedule)((View)sender).BindingContext;

            await App.Nav.PushAsync(new DebtDetailPage(new DebtDetailViewModel(item)));
        }

        async void AddDebt_Clicked(object sender, EventArgs e)
        {
            // With two debts stored, Count is 2, so a non-PRO user is blocked from adding a third.
            if (!Settings.IsPRO && DebtFreeManager.Debts.Count >= 2)
            {
                AppAnalytics.LogEvent("Offer PRO", "Screen", "Debt List Screen");
                var result = await Application.Current.MainPage.DisplayAlert("Upgrade to PRO version", "To add more than 2 debts you should upgrade to a PRO version.", "Upgrade", "Cancel");
                if (result)
                {
                    // Accepting the offer switches to the tab at index 2 instead of opening a
                    // page.
                    App.TabbedPage.CurrentPage = App.TabbedPage.Children[2];
                }
                return;
            }

            if (!opening)
            {
                opening = true;
                await App.Nav.PushAsync(new DebtEditPage(null));
                opening = false;
            }
        }

        async void FF_Clicked(object sender, EventArgs e)
        {
            var result = await Application.Current.MainPage.DisplayAlert("Fast Forward", "'Fast Forward' will update Debt to current date as if you were following pay off schedule. Are you ok with this?", "OK", "Cancel");
            if (result)
            {
                viewModel.TotalFastForward();
                // Sent after the view model update, so subscribers see the fast-forwarded data.
                MessagingCenter.Send(this, "TotalFF");
                RequestReviewService.RequestReview();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IsBusy is set only when no debts are loaded, so a populated list is not marked busy
            // each time the page reappears.
            if (viewModel.Debts.Count == 0)
            {
                viewModel.IsBusy = true;
            }
        }
    }
}
