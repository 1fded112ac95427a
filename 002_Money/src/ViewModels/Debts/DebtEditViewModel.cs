/*
 * Backs the screen that creates or edits one debt, turning text and date entries into fields of a
 * Debt and keeping the linked values in step. The constructor either loads an existing
 * DebtWithSchedule or wraps a new Debt, and Initialize must run afterwards to set the visibility
 * flags and choose which value is fixed. Text setters validate their input and keep the last
 * accepted text when it fails. Date setters keep the balance date one month before the next
 * payment date. A fixed monthly payment yields the payoff date, and a fixed payoff date yields the
 * payment, with State stopping each derivation from triggering the other.
 */
using System;
using System.ComponentModel;
using Money.Data;
using Money.Forms.Utils;
using Money.Models.Debts;

namespace Money.ViewModels.Debts
{
    public class DebtEditViewModel : BaseDebtViewModel
    {
        /// <summary>
        /// The model being edited; property setters write straight into it, so it holds every
        /// accepted entry.
        /// </summary>
        public Debt Debt;
        public DebtWithSchedule DebtWithSchedule;

        private bool isInitialized = false;

        /// <summary>
        /// Transient marker set around programmatic updates and returned to BASIC_FIELDS_ENTERED
        /// after each one. PayoffByDate and MonthlyPayment_Entered check it so that the two
        /// derivations cannot feed back into each other.
        /// </summary>
        private DebtEditState State = DebtEditState.NEW;
        private enum MonthlyOrPayoffFixedEnum { NONE, MONTHLY_PAYMENT_FIXED, PAYOFF_BY_DATE_FIXED };
        /// <summary>
        /// Records whether the monthly payment or the payoff date was fixed last. It stays NONE
        /// until either one is set, and BasicFields_Entered derives the other value from it.
        /// </summary>
        private MonthlyOrPayoffFixedEnum IsMonthlyOrPayoffByFixed;
        public bool isNeedFastForward = false;

        public bool isOldDebt = false;
        public bool IsDatePicking = false;
        bool isBalanceDateVisible = false;
        bool isPayoffByDateVisible = false;
        bool isBalanceDateEntered = false;
        bool isRemainingBalanceEntered = false;
        /// <summary>
        /// Guard that lets BalanceDate and NextPaymentDate each set the other once without
        /// recursing back.
        /// </summary>
        bool isChangingInternally = false;



        /// <summary>
        /// Existing values go into backing fields rather than properties, so no setter side effects
        /// such as Debt writes or recalculation run while loading. Amounts use 'N' formatting, and
        /// the interest is shown as the stored fraction times 100.
        /// </summary>
        public DebtEditViewModel(DebtWithSchedule _debt = null)
        {
            if (_debt != null)
            {
                DebtWithSchedule = _debt;
                Debt = DebtWithSchedule.Debt;
                IsOldDebt = true;

                name = Debt.Name;
                remainingBalanceEntry = Debt.RemainingBalance.ToString("N");
                balanceDate = Debt.BalanceDate;
                initialBalanceEntry = Debt.InitialBalance.ToString("N");
                nextPaymentDate = Debt.NextDueDate;
                interestEntry = (Debt.Interest * 100).ToString();
                monthlyPaymentEntry = Debt.TargetMonthlyPayment.ToString("N");
                payoffByDate = DebtWithSchedule.PayoffBy;

                MonthlyPaymentPlaceholder = "Interest: " + Debt.MinimumMonthlyPayment.ToString("N");
                // The picker index is zero-based while the category value starts at 1; this is the
                // inverse of the CategoryIndex setter.
                categoryIndex = ((int)Debt.Category) - 1;
            }
            else
            {
                IsOldDebt = false;
                Debt = new Debt();
                DebtWithSchedule = new DebtWithSchedule(Debt);
            }

            CalculateDebtWithSnowball();
        }
        /// <summary>
        /// An existing debt opens with every date field shown and the monthly payment treated as
        /// fixed; a new debt starts with those fields hidden and nothing fixed. Setting
        /// isInitialized lets later PayoffByDate changes recompute the payment.
        /// </summary>
        public void Initialize()
        {
            if (IsOldDebt)
            {
                IsBalanceDateVisible = true;
                isBalanceDateEntered = true;
                IsPayoffByDateVisible = true;
                IsDatePicking = true;
                isRemainingBalanceEntered = true;
                IsMonthlyOrPayoffByFixed = MonthlyOrPayoffFixedEnum.MONTHLY_PAYMENT_FIXED;
            }
            else
            {
                IsBalanceDateVisible = false;
                isBalanceDateEntered = false;
                IsPayoffByDateVisible = false;
                IsDatePicking = false;
                isRemainingBalanceEntered = false;
                IsMonthlyOrPayoffByFixed = MonthlyOrPayoffFixedEnum.NONE;
            }
            isInitialized = true;
        }






        public bool IsOldDebt
        {
            get => isOldDebt;
            set => SetProperty(ref isOldDebt, value);
        }
        public bool IsNeedFastForward
        {
            // True only for an existing debt whose schedule reports that it needs fast-forwarding.
            get => IsOldDebt && DebtWithSchedule.IsNeedFastForward;
            set => SetProperty(ref isNeedFastForward, value);
        }


        int categoryIndex = 0;
        public int CategoryIndex
        {
            get => categoryIndex;
            set
            {
                SetProperty(ref categoryIndex, value);
                // Stores index + 1 as the category, so index 0 becomes category value 1, and then
                // refreshes the icon from the updated debt.
                Debt.Category = (DebtCategory)(categoryIndex + 1);
                
                CategoryImageSource = DebtWithSchedule.CategoryImageName;
            }
        }
        string categoryImageSource = "icon_credit_card.png";
        public string CategoryImageSource
        {
            get => categoryImageSource;
            set
            {
                SetProperty(ref categoryImageSource, value);
            }
        }
        string name = "";
        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
                Debt.Name = name;
            }
        }
        string remainingBalanceEntry = "";
        /// <summary>
        /// Interest check: up to three decimal places, and any text containing the currency group
        /// separator is rejected. For example, 5.125 passes, while 5.1255 fails, and so does 1,000
        /// under en-US. Empty text or a lone separator passes as zero.
        /// </summary>
        private bool IsDigitsAndSeparator(string s, out decimal d)
        {
            string separator = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;
            if (s == separator || s.Length == 0)
            {
                d = 0;
                return true;
            }
            if (s.Contains(System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator))
            {
                d = 0;
                return false;
            }
            if (Decimal.TryParse(s, out d))
            {
                if (d >= 0 && Decimal.Remainder(d, new Decimal(0.001)) == 0)
                    return true;
                d = 0;
                return false;
            }
            d = 0;
            return false;
        }
        public string RemainingBalance
        {
            get => remainingBalanceEntry;
            set
            {
                decimal d;
                // Accepted text updates both EditedBalance and RemainingBalance, and empty text
                // sets both to 0.
                if (TextUtils.IsPositiveDecimal(value, out d))
                {
                    SetProperty(ref remainingBalanceEntry, value);

                    Debt.EditedBalance = (double)d;
                    Debt.RemainingBalance = (double)d;
                }
                else
                {
                    // Sets the rejected text and then the previous one. The field ends on the last
                    // accepted entry, and the restore is a change from the rejected value rather
                    // than an equal-value set.
                    string s = remainingBalanceEntry;
                    SetProperty(ref remainingBalanceEntry, value);
                    SetProperty(ref remainingBalanceEntry, s);
                }

                CalculateDebtWithSnowball();
            }
        }





        bool IsInitialBalanceEntered
        {
            // Empty text means no initial balance has been entered; RemainingBalance_Entered
            // relies on this to copy the remaining balance across.
            get => initialBalanceEntry != "";
        }
        DateTime balanceDate = DateTime.Today;
        public DateTime BalanceDate
        {
            get => balanceDate;
            set
            {
                // The first date picked reveals the balance date field and marks it as entered, so
                // NextPaymentDate stops back-filling it.
                if (IsDatePicking)
                {
                    IsBalanceDateVisible = true;
                    isBalanceDateEntered = true;
                    IsDatePicking = false;
                }
                SetProperty(ref balanceDate, value);
                Debt.BalanceDate = balanceDate;
                // The balance date also serves as the schedule's start date.
                Debt.StartDate = balanceDate;

                // A user change moves the next payment date one month later, so a balance date on
                // the 15th gives the 15th of the following month, and then BasicFields_Entered
                // runs again. The flag stops NextPaymentDate from setting BalanceDate back.
                if (!isChangingInternally)
                {
                    isChangingInternally = true;
                    NextPaymentDate = balanceDate.AddMonths(1);
                    BasicFields_Entered();
                    isChangingInternally = false;
                }

                CalculateDebtWithSnowball();
            }
        }
        string initialBalanceEntry = "";
        public string InitialBalance
        {
            get => initialBalanceEntry;
            set
            {
                decimal d;
                if (TextUtils.IsPositiveDecimal(value, out d))
                {
                    SetProperty(ref initialBalanceEntry, value);

                    Debt.InitialBalance = (double)d;
                }
                else
                {
                    string s = initialBalanceEntry;
                    SetProperty(ref initialBalanceEntry, value);
                    SetProperty(ref initialBalanceEntry, s);
                } 


                CalculateDebtWithSnowball();
            }
        }
        string interestEntry = "";
        public string Interest
        {
            get => interestEntry;
            set
            {
                decimal d;
                if (IsDigitsAndSeparator(value, out d))
                {
                    SetProperty(ref interestEntry, value);

                    // Entered as a percentage and stored as a fraction, so 5.5 becomes 0.055.
                    Debt.Interest = (double)d / 100;
                }
                else
                {
                    string s = interestEntry;
                    SetProperty(ref interestEntry, value);
                    SetProperty(ref interestEntry, s);
                }
            }
        }
        DateTime nextPaymentDate = DateTime.Today.AddMonths(1);
        public DateTime NextPaymentDate
        {
            get => nextPaymentDate;
            set
            {
                // Only a different date counts as the user's first pick; setting the same value
                // again leaves IsDatePicking on.
                if (IsDatePicking && value != nextPaymentDate)
                {
                    IsBalanceDateVisible = true;
                    IsDatePicking = false;
                }

                SetProperty(ref nextPaymentDate, value);
                Debt.NextDueDate = nextPaymentDate;

                // Until a balance date is entered explicitly, it follows the next payment date at
                // one month earlier.
                if (!isChangingInternally && !isBalanceDateEntered)
                {
                    isChangingInternally = true;
                    BalanceDate = nextPaymentDate.AddMonths(-1);
                    isChangingInternally = false;
                }

                CalculateDebtWithSnowball();
            }
        }
        string monthlyPaymentEntry = "";
        public string MonthlyPayment
        {
            get => monthlyPaymentEntry;
            set
            {
                decimal d;
                if (TextUtils.IsPositiveDecimal(value, out d))
                {
                    SetProperty(ref monthlyPaymentEntry, value);
                    Debt.TargetMonthlyPayment = (double)d;
                }
                else
                {
                    string s = monthlyPaymentEntry;
                    SetProperty(ref monthlyPaymentEntry, value);
                    SetProperty(ref monthlyPaymentEntry, s);
                }
            }
        }
        string monthlyPaymentPlaceholder = "Interest: 0.00";
        public string MonthlyPaymentPlaceholder
        {
            get => monthlyPaymentPlaceholder;
            set
            {
                SetProperty(ref monthlyPaymentPlaceholder, value);
            }
        }
        DateTime payoffByDate = DateTime.Today;
        public DateTime PayoffByDate
        {
            get => payoffByDate;
            set
            {
                if (IsDatePicking && value != payoffByDate)
                {
                    IsPayoffByDateVisible = true;
                    IsDatePicking = false;
                }
                SetProperty(ref payoffByDate, value);
                Debt.TargetPayoffDate = value;
                IsPayoffByDateVisible = true;

                // Runs only after Initialize, and not on the MONTHLY_PAYMENT_ENTERED path where
                // the payment handlers write this date. Here the payoff date becomes the fixed
                // value and the monthly payment is recomputed as an annuity. State is
                // PAY_OFF_DATE_ENTERED during that write, so MonthlyPayment_Entered leaves the
                // payment alone.
                if (State != DebtEditState.MONTHLY_PAYMENT_ENTERED && isInitialized)
                {
                    IsMonthlyOrPayoffByFixed = MonthlyOrPayoffFixedEnum.PAYOFF_BY_DATE_FIXED;

                    State = DebtEditState.PAY_OFF_DATE_ENTERED;
                    MonthlyPayment = Debt.CalculateAnnuity().ToString("N");
                    State = DebtEditState.BASIC_FIELDS_ENTERED;
                    CalculateDebtWithSnowball();
                }
            }
        }


        public bool IsBalanceDateVisible
        {
            get => isBalanceDateVisible;
            set => SetProperty(ref isBalanceDateVisible, value);
        }
        public bool IsPayoffByDateVisible
        {
            get => isPayoffByDateVisible;
            set => SetProperty(ref isPayoffByDateVisible, value);
        }


        public bool CollapseSnowballFields
        {
            get => !Core.Settings.Settings.IsSnowball;
        }
        string snowballLabel = "   Snowball";
        public string SnowballLabel
        {
            get => snowballLabel;
            set => SetProperty(ref snowballLabel, value);
        }
        string snowballValue = "0.00";
        public string SnowballValue
        {
            get => snowballValue;
            set => SetProperty(ref snowballValue, value);
        }
        string monthlyWithSnowball = "0.00";
        public string MonthlyWithSnowball
        {
            get => monthlyWithSnowball;
            set => SetProperty(ref monthlyWithSnowball, value);
        }






        private void CalculateDebtWithSnowball()
        {
            var debtWithSnowball = PayoffScheduleCalculator.CalculateDebtWithSnowball(Debt);
            // Amounts below one cent count as no snowball; for example, 0.005 shows the plain
            // label, a zero amount and the monthly payment text unchanged.
            if (debtWithSnowball.Snowball > 0.009)
            {
                // The label shows the snowball period as a month/year range.
                SnowballLabel = "   Snowball (" + debtWithSnowball.SnowballStartDate.ToString("MM/yyyy") + " — " + debtWithSnowball.SnowballEndDate.ToString("MM/yyyy") + ")";
                SnowballValue = Core.Settings.Settings.AmountToString(debtWithSnowball.Snowball);
                MonthlyWithSnowball = Core.Settings.Settings.AmountToString(debtWithSnowball.MonthlyWithSnowball);
            }
            else
            {
                SnowballLabel = "   Snowball";
                SnowballValue = Core.Settings.Settings.AmountToString(0);
                MonthlyWithSnowball = MonthlyPayment;
            }
        }









        /// <summary>
        /// On the first commit of a non-empty remaining balance, this sets the balance date to
        /// today if none was picked and copies the balance into an empty initial balance. Every
        /// call ends in BasicFields_Entered.
        /// </summary>
        public async void RemainingBalance_Entered()
        {
            if (!isRemainingBalanceEntered && remainingBalanceEntry != "")
            {
                if (!isBalanceDateEntered)
                {
                    BalanceDate = DateTime.Today;
                    IsBalanceDateVisible = true;
                }
                isRemainingBalanceEntered = true;

                if (!IsInitialBalanceEntered && remainingBalanceEntry != "")
                {
                    InitialBalance = RemainingBalance;
                }
            }
            BasicFields_Entered();
        }
        /// <summary>
        /// Refreshes the placeholder from the debt's minimum monthly payment, then derives
        /// whichever value is not fixed: the payoff date from the payment, or the payment from the
        /// payoff date. With nothing fixed, only the snowball figures update.
        /// </summary>
        public async void BasicFields_Entered()
        {
            MonthlyPaymentPlaceholder = "Interest: " + Debt.MinimumMonthlyPayment.ToString("N");

            if (IsMonthlyOrPayoffByFixed == MonthlyOrPayoffFixedEnum.MONTHLY_PAYMENT_FIXED)
            {
                // Setting MONTHLY_PAYMENT_ENTERED first makes the PayoffByDate setter skip its
                // annuity step, so the derived date cannot overwrite the user's payment.
                State = DebtEditState.MONTHLY_PAYMENT_ENTERED;

                DebtWithSchedule _debtWithSchedule = DebtFreeManager.RecalculateDebts(Debt);
                PayoffByDate = _debtWithSchedule.PayoffBy;

                State = DebtEditState.BASIC_FIELDS_ENTERED;
            } 
            else if (IsMonthlyOrPayoffByFixed == MonthlyOrPayoffFixedEnum.PAYOFF_BY_DATE_FIXED)
            {
                IsMonthlyOrPayoffByFixed = MonthlyOrPayoffFixedEnum.PAYOFF_BY_DATE_FIXED;

                State = DebtEditState.PAY_OFF_DATE_ENTERED;
                MonthlyPayment = Debt.CalculateAnnuity().ToString("N");
                State = DebtEditState.BASIC_FIELDS_ENTERED;
            }
            CalculateDebtWithSnowball();
        }
        /// <summary>
        /// Fixes the monthly payment and derives the payoff date from it. This is skipped while
        /// State is PAY_OFF_DATE_ENTERED, which holds only during the programmatic payment write
        /// from a payoff date, so that write cannot switch the fixed value back to the payment.
        /// </summary>
        public async void MonthlyPayment_Entered(Object sender, EventArgs e)
        {
            if (State != DebtEditState.PAY_OFF_DATE_ENTERED)
            {
                IsMonthlyOrPayoffByFixed = MonthlyOrPayoffFixedEnum.MONTHLY_PAYMENT_FIXED;

                State = DebtEditState.MONTHLY_PAYMENT_ENTERED;
                DebtWithSchedule _debtWithSchedule = DebtFreeManager.RecalculateDebts(Debt);
                PayoffByDate = _debtWithSchedule.PayoffBy;
                State = DebtEditState.BASIC_FIELDS_ENTERED;
            }
            CalculateDebtWithSnowball();
        }
        /// <summary>
        /// Returns the message of the first check that fails, or an empty string when the debt can
        /// be saved. The last check rejects an initial balance of 1000 with a remaining balance of
        /// 1200, while equal balances pass.
        /// </summary>
        public string IsOKToSave()
        {
            if (Name == "")
                return "Please enter a debt name.";
            if (RemainingBalance == "")
                return "Please enter Remaining balance.";
            if (Interest == "")
                return "Please enter Interest.";
            if (MonthlyPayment == "")
                return "Please enter a payoff date or a monthly payment.";



            if (Debt.InitialBalance < Debt.RemainingBalance)
                return "Remaining balance should be not more than Initial balance.";

            return "";
        }
    }
}
