/*
 * Settings screen whose taps push an about page, open the newsletter link, or run the view model's
 * pro upgrade, then broadcast "UpgradeToPro" when it succeeds or alert with its message when it
 * fails.
 */
using System;
using Money.ViewModels.SettingsVM;
using Money.Views.SettingsTab;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Money.Apps.DebtFreeBox.Forms;

namespace Money.Views.Forms.Debts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{ 
		private SettingsViewModel viewModel = new SettingsViewModel();

		public SettingsPage ()
		{
			InitializeComponent ();
			BindingContext = viewModel;
		}

		async void About_Tapped(object sender, EventArgs e)
		{
			await App.Nav.PushAsync(new SettingsAboutPage());
		}

		async void SubscribeToNewsLetter_Tapped(object sender, EventArgs e)
		{
			await Launcher.TryOpenAsync("http://newsletter.example/subscribe");
		}

		async void Upgrade_Tapped(object sender, EventArgs e)
		{
			var result = await viewModel.UpgradeToPro();

			// Item1 is the success flag; Item2 carries the error text shown to the user.
			if(result.Item1)
				MessagingCenter.Send<SettingsPage>(this, "UpgradeToPro");
			else
				await DisplayAlert("Purchase error", result.Item2, "OK");
		}
	}
}
