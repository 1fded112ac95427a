/*
 * List cell holding a label text and date whose setters raise change notifications, with the cell
 * acting as its own binding source.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Money.Views.Forms.Debts {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerCell : ViewCell {
        string labelText;
        DateTime date;
        public string LabelText { get => labelText; set { labelText = value; OnPropertyChanged(); } }
        public DateTime Date { get => date; set { date = value; OnPropertyChanged(); } }

        public DatePickerCell() {
            // Set before InitializeComponent, so bindings created while loading resolve against
            // this cell's properties.
            BindingContext = this;

            InitializeComponent();
        }
    }
}
