/*
 * Turns a list of strategies into a list-view height: the item count times a row height given as
 * the converter parameter.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Money.ViewModels.PayoffPlan
{
    public class StrategyListHeightConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return 0;

            // For example, four strategies with parameter "44" give 176. The parameter must parse
            // as an int, and a null list gives 0.
            return ((System.Collections.Generic.IEnumerable<StrategyVM>)value).Count() * int.Parse(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return 0;

            // ConvertBack repeats the same count-times-parameter product on its input.
            return ((System.Collections.Generic.IEnumerable<StrategyVM>)value).Count() * int.Parse(parameter.ToString());
        }
    }
}
