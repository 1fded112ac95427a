/*
 * Adds an attached Collapsed flag, false by default, that shows or hides a ViewCell's view.
 */
using Xamarin.Forms;

namespace Money.Views.Behaviors
{
    /// <summary>
    /// Hides a ViewCell's view while Collapsed is true.
    /// </summary>
    public static class CollapsableCellBehavior
    {
        public static readonly BindableProperty CollapsedProperty =
            BindableProperty.CreateAttached("Collapsed", typeof(bool), typeof(CollapsableCellBehavior), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Acts only when the value changes, and only on a ViewCell whose View is
                    // already set; other objects keep the value without effect.
                    if (bindable is ViewCell cell && cell.View != null)
                    {
                        cell.View.IsVisible = !(bool)newValue;
                    }
                });

        public static bool GetCollapsed(BindableObject view) => (bool)view.GetValue(CollapsedProperty);

        public static void SetCollapsed(BindableObject view, bool value) => view.SetValue(CollapsedProperty, value);
    }
}
