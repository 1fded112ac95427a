namespace Money.Models.Debts
{
    /// <summary>
    /// In the order of the edit page's category picker, from 1.
    /// </summary>
    public enum DebtCategory
    {
        CreditCard = 1,
        Auto,
        BillConsolidation,
        Bank,
        Medical,
        Computer,
        StudentLoan,
        Mortgage,
        Other
    }
}
