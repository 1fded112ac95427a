using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerCell : ViewCell {
        public string LabelText { get; set; }
        public DateTime Date { get; set; }

        public DatePickerCell() {
            // XAML bindings such as LabelText resolve against this cell's own properties.
            BindingContext = this;

            InitializeComponent();
        }
    }
}
