/*
 * Builds the settings about page, binds it to a fresh SettingsAboutViewModel, and returns through
 * a custom back handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Money.ViewModels.SettingsVM;

namespace Money.Views.SettingsTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAboutPage : ContentPage
    {
        public SettingsAboutPage()
        {
            InitializeComponent();

            // The default back arrow is hidden, so Back_Clicked's PopAsync is the page's visible
            // way back.
            NavigationPage.SetHasBackButton(this, false);

            BindingContext = new SettingsAboutViewModel();
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
