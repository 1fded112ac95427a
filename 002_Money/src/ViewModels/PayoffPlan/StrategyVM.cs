/*
 * One selectable strategy: an id matching the settings' strategy number, a display name, and a
 * flag telling whether it is the current one.
 */
using Money.Core.Settings;

namespace Money.ViewModels.PayoffPlan
{
    public class StrategyVM : BaseViewModel
    {
        private int id;
        private string name;

        private bool isCurrent;
        public int Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public bool IsCurrent
        {
            // The getter ignores the stored field and compares Id with the setting; the setter
            // only raises the change so that views re-read it.
            get => id == Core.Settings.Settings.CurrentStrategy;
            set => SetProperty(ref isCurrent, value);
        }

    }
}
