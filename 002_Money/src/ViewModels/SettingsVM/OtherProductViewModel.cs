/*
 * Plain data for one entry in the about screen's list of other apps: icon, name, description and
 * store link.
 */
namespace Money.ViewModels.SettingsVM
{
    public class OtherProductViewModel
    {
        public OtherProductViewModel()
        {
        }

        public string IconSource { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string StoreUrl { get; set; }
    }
}
