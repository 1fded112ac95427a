/*
 * Page code-behind that makes a new PayoffPlanViewModel its binding context, pushes a strategy
 * selection page on one tap, and switches the app's tabbed page to its third child on another.
 */
using Money.Apps.DebtFreeBox.Forms;
using Money.ViewModels.PayoffPlan;
using System;
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts
{
    public partial class PayoffPlanPage
    {
        PayoffPlanViewModel ViewModel;

        public PayoffPlanPage()
        {
            InitializeComponent();

            BindingContext = ViewModel = new PayoffPlanViewModel();
        }

        async void Strategy_Tapped(object sender, EventArgs e)
        {
            await App.Nav.PushAsync(new SelectStrategyPage());
        }

        async void PRO_Tapped(object sender, EventArgs e)
        {
            // Index 2 is the third tab, so this throws if the tabbed page has fewer than three
            // children.
            App.TabbedPage.CurrentPage = App.TabbedPage.Children[2];
        }
    }
}
