/*
 * Code-behind for a strategy-picking page that hides the navigation back button, pops itself
 * through its own back handler, and broadcasts "UpdateStrategy" whenever the collection's
 * selection changes.
 */
using System;
using Money.ViewModels.PayoffPlan;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectStrategyPage : ContentPage {
		public SelectStrategyPage() {
			InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
			BindingContext = new SelectStrategyViewModel();
		}
		async void Back_Clicked(object sender, EventArgs e) {
			await Navigation.PopAsync();
		}
		void StrategiesCollection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// The message carries only this page as sender, without the selected item, so
			// subscribers must read the chosen strategy some other way.
			MessagingCenter.Send<SelectStrategyPage>(this, "UpdateStrategy");
		}
	}
}
