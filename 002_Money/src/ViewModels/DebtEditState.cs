/*
 * Names four states of editing a debt, starting with NEW.
 */
namespace Money.ViewModels
{
    public enum DebtEditState
    {
        NEW,
        BASIC_FIELDS_ENTERED,
        MONTHLY_PAYMENT_ENTERED,
        PAY_OFF_DATE_ENTERED
    }
}
