/*
 * Holds store, site and contact details for one app, and builds the mailto and sms URIs used to
 * share it or make contact.
 */
namespace Money.Core.Settings
{
    public class AppInfo
    {
        public string Name;
        public string Description;
        public string IconUri;
        public string StoreUrl;
        public bool Available;
        public string SiteUrl;
        public string FBUrl;
        public string Email;
        public string EmailSubject;
        public string SmsText;

        public AppInfo()
        {
        }

        public string MailToString
        {
            get
            {
                return $"mailto:{Email}?subject={EmailSubject}";
            }
        }
        public string SmsString
        {
            get
            {
                // The text and the store URL are URL-encoded separately and then joined, so a
                // space in SmsText becomes '+'.
                return $"sms:?body={System.Web.HttpUtility.UrlEncode(SmsText)}{System.Web.HttpUtility.UrlEncode(StoreUrl)}";
            }
        }
    }
}
