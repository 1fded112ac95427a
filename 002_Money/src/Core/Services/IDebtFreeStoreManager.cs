/*
 * Declares one asynchronous purchase of PRO, returning a flag paired with a string.
 */
using System;
using System.Threading.Tasks;

namespace Money.Core.Services
{
    public interface IDebtFreeStoreManager
    {
        Task<Tuple<bool, string>> BuyPRO();
    }
}
