/*
 * A reusable view showing an icon and a label that runs a command when tapped. Each of the four
 * bindable properties copies its new value into a XAML-named element (FeedbackIcon, FeedbackLabel,
 * FeedbackGesture) through its propertyChanged callback. Url and Command together configure the
 * gesture, so a tap passes the url string to the bound command.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Money.Views.SettingsTab
{
    public partial class FeedbackCell : ContentView
    {
        public FeedbackCell()
        {
            // Creates the named elements that every propertyChanged callback writes to.
            InitializeComponent();
        }

        /// <summary>
        /// The callback runs only when the value changes, so with the default of string.Empty the
        /// icon is left untouched until a different value is set.
        /// </summary>
        public static BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(string), typeof(FeedbackCell), string.Empty,
       BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
       {
           var control = (FeedbackCell)bindable;
           control.FeedbackIcon.Source = (string)newVal;
       });

        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FeedbackCell), string.Empty,
        BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
        {
            var control = (FeedbackCell)bindable;
            control.FeedbackLabel.Text = (string)newVal;
        });

        /// <summary>
        /// The url is not opened here; it only becomes the gesture's CommandParameter, which the
        /// command receives as its argument on tap.
        /// </summary>
        public static BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(FeedbackCell), string.Empty,
        BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
        {
            var control = (FeedbackCell)bindable;
            control.FeedbackGesture.CommandParameter = (string)newVal;
        });

        /// <summary>
        /// A null command leaves the gesture with no action.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(FeedbackCell), null,
        BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
        {
            var control = (FeedbackCell)bindable;
            control.FeedbackGesture.Command = (ICommand)newVal;
        });

        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set
            {
                // An equal value returns early, so SetValue is not called and no callback runs.
                if (value != IconSource)
                {
                    SetValue(IconSourceProperty, value);
                }
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (value != Text)
                {
                    SetValue(TextProperty, value);
                }
            }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set
            {
                if (value != Url)
                {
                    SetValue(UrlProperty, value);
                }
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Commands are compared by reference, so only a different instance is stored.
                if (value != Command)
                {
                    SetValue(CommandProperty, value);
                }
            }
        }
    }
}
