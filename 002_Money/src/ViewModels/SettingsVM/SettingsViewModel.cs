/*
 * Backs the settings page: the app name, demo and pro flags read from Settings.IsPRO, and the
 * purchase of the pro upgrade.
 */
using System;
using System.Threading.Tasks;
using Money.Core.Services;
using Money.Core.Settings;
using Xamarin.Essentials;

namespace Money.ViewModels.SettingsVM
{
    public class SettingsViewModel:BaseViewModel
    {
        public SettingsViewModel()
        {
            
        }

        public string AppName => Xamarin.Essentials.AppInfo.Name;
        
        public bool IsDemoMode => !Core.Settings.Settings.IsPRO;
        public bool IsProMode => Core.Settings.Settings.IsPRO;

        public async Task<Tuple<bool, string>> UpgradeToPro()
        {
            // The purchase goes through the store manager resolved from ServiceLocator, and its
            // result tuple is returned unchanged. Both flags read IsPRO on every access, so after
            // a successful purchase they are announced as changed.
            var res=await ServiceLocator.Instance.Resolve<IDebtFreeStoreManager>().BuyPRO();
            if (res.Item1)
            {
                OnPropertyChanged(nameof(IsDemoMode));
                OnPropertyChanged(nameof(IsProMode));
            }

            return res;
        }

    }
}
