/*
 * Backs the about screen. Each app detail property looks up this app's entry in the DorvaDexInfo
 * registry for the current platform, chosen by whether it is iOS, on every read. The constructor
 * builds OtherProducts once from the remaining entries. Commands open links in the browser or
 * through the system launcher, and compose a support email from the registry's address and
 * subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Money.Core.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Money.ViewModels.SettingsVM
{
    public class SettingsAboutViewModel:BaseViewModel
    {
        private ICommand _tapUrlCommand;

        public SettingsAboutViewModel()
        {
            // Keeps every registry entry except this app's own, and only entries marked Available.
            OtherProducts = DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)
            
                    .Where(app => app.Key != Core.Settings.Settings.ThisApp && app.Value.Available)
                     .Select(app => new OtherProductViewModel()
                     {
                         Name = app.Value.Name,
                         Description = app.Value.Description,
                         IconSource = app.Value.IconUri,
                         StoreUrl = app.Value.StoreUrl
                     }).ToList();
        }

        public string FbUrl => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].FBUrl;
        public string SiteUrl => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].SiteUrl;
        public string Email => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].MailToString;
        public string Sms => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].SmsString;
        public string AppUrl => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].StoreUrl;

        public string AppName => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].Name;

        public string AppDescription => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].Description;

        /// <summary>
        /// Prefixed with "v. ", so version 2.1 shows as "v. 2.1".
        /// </summary>
        public string AppVersion => "v. " + Xamarin.Essentials.AppInfo.VersionString;
        public string AppIcon => DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp].IconUri;

        /// <summary>
        /// This command is created once and cached; the three below build a new Command on every
        /// read.
        /// </summary>
        public ICommand TapUrlCommand => _tapUrlCommand ?? (_tapUrlCommand = new Command<string>(OpenUrl));
        public ICommand OpenURLCommand => new Command<string>(OpenUrl);
        public ICommand LaunchURLCommand => new Command<string>(LaunchURL);
        public ICommand SendSupportEmailCommand => new Command(SendSupportEmail);

        public List<OtherProductViewModel> OtherProducts { get; set; }

       
        void OpenUrl(string url)
        {
            // Opens the page with Xamarin.Essentials' browser; the returned task is not awaited,
            // so the command returns at once.
            Browser.OpenAsync(url);
        }

        void LaunchURL(string url)
        {
            // Hands the link to the system launcher, which also suits mailto and sms strings;
            // TryOpenAsync reports false rather than throwing when nothing can open it.
            Launcher.TryOpenAsync(url);
        }

        /// <summary>
        /// Async void, so callers cannot await it. Only FeatureNotSupportedException is caught
        /// here.
        /// </summary>
        async void SendSupportEmail()
        {
            var appInfo = DorvaDexInfo.GetRegistry(Device.RuntimePlatform == Device.iOS)[Core.Settings.Settings.ThisApp];
            try
            {
                await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage
                {
                    Subject = appInfo.EmailSubject,
                    To = new List<string> { appInfo.Email }
                });
            }
            catch (FeatureNotSupportedException)
            {
                // No mail client on this device: there is nothing to compose with.
            }
        }

    }
}
