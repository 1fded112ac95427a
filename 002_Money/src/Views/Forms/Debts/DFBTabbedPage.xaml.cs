/*
 * Code-behind for a tabbed page whose constructor only loads its XAML, which is compiled ahead of
 * time.
 */
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DFBTabbedPage : Xamarin.Forms.TabbedPage
    {
        public DFBTabbedPage()
        {
            InitializeComponent();
        }
    }
}
