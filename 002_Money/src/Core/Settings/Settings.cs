/*
 * Static settings for the debt app: the registry key for the current app, the payoff strategy
 * constants, the persisted user options and some formatting helpers. The persisted options read
 * and write Xamarin.Essentials Preferences under fixed keys, so they survive restarts and return
 * their defaults until first set. Their setters write only when the value actually changes, and
 * the options that alter payoff schedules also set DebtFreeManager.isChanged. The formatting
 * helpers follow CultureInfo.CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SkiaSharp;
using Money.Data;
using Xamarin.Essentials;
using Money.Core.Services;
using Money.Models.Debts;

namespace Money.Core.Settings
{
    public static class Settings
    {
        /// <summary>
        /// Key into DorvaDexInfo.GetRegistry for this app's own entry.
        /// </summary>
        public static int ThisApp = DorvaDexInfo.APP_DEBT_FREE;


        public const int HIGHEST_INTEREST_FIRST = 0;
        public const int LOWEST_BALANCE_FIRST = 1;
        public const int HIGHEST_BALANCE_FIRST = 2;
        public const int SHORTEST_FIRST = 3;
        /// <summary>
        /// Display names keyed by strategy constant; SHORTEST_FIRST has no entry here.
        /// </summary>
        public static readonly Dictionary<int, string> STRATEGY_DICT = new Dictionary<int, string> {
            { HIGHEST_INTEREST_FIRST, "Highest interest first" },
            { LOWEST_BALANCE_FIRST, "Lowest balance first" },
            { HIGHEST_BALANCE_FIRST, "Highest balance first" }
        };

        /// <summary>
        /// Preference keys; renaming one leaves earlier saved values unreachable, so reads fall
        /// back to the default.
        /// </summary>
        private static readonly string IS_SNOWBALL = "isSnowball";
        private static readonly string IS_PRO = "isPro";
        private static readonly string CURRENT_STRATEGY = "currentStrategy";
        private static readonly string EXTRA_PAYMENT = "extraPayment";
        private static readonly string IS_ONEOFFEXTRA = "IsOneoffextra";


        public static string MasterCurrency;

        public static bool IAP1 = false;
        public static bool IAP2 = false;



        public static bool IsPRO
        {
            get => Preferences.Get(IS_PRO, false);
            set
            {
                if (IsPRO == value)
                    return;
                Preferences.Set(IS_PRO, value);
            }
        }
        public static bool IsOneoffextra
        {
            get => Preferences.Get(IS_ONEOFFEXTRA, false);
            set
            {
                if (IsOneoffextra == value)
                    return;
                Preferences.Set(IS_ONEOFFEXTRA, value);
            }
        }

        public static bool IsSnowball
        {
            get => Preferences.Get(IS_SNOWBALL, false);
            set
            {
                if (IsSnowball == value)
                    return;
                Preferences.Set(IS_SNOWBALL, value);
                // Marks payoff data as stale only after a real change, because the equal-value
                // case has already returned.
                DebtFreeManager.isChanged = true;
            }
        }
        public static int CurrentStrategy
        {
            // Returns 0, which is HIGHEST_INTEREST_FIRST, when nothing has been saved yet.
            get => Preferences.Get(CURRENT_STRATEGY, 0);
            set
            {
                if (CurrentStrategy == value)
                    return;
                Preferences.Set(CURRENT_STRATEGY, value);
                DebtFreeManager.isChanged = true;
            }
        }
        public static double ExtraPayment
        {
            get => Preferences.Get(EXTRA_PAYMENT, 0.0);
            set
            {
                if (ExtraPayment == value)
                    return;
                Preferences.Set(EXTRA_PAYMENT, value);
                DebtFreeManager.isChanged = true;
            }
        }



        public static string AmountToString(double amount)
        {
            // 'N' adds group separators and the culture's default decimals; for example, 1234.5
            // becomes 1,234.50 under en-US.
            return amount.ToString("N", CultureInfo.CurrentCulture);
        }
        public static string DateToString(DateTime date)
        {
            string comma = " ";
            // Only English puts a comma between the month-day text and the year; every other
            // language uses a space.
            if ("en".Equals(CultureInfo.CurrentCulture.TwoLetterISOLanguageName))
                comma = ", ";
            return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern) + comma + date.ToString("yyyy");
        }
        public static string DateToStringAnother(DateTime date)
        {
            string point = " ";
            if ("en".Equals(CultureInfo.CurrentCulture.TwoLetterISOLanguageName))
                point = "/";
            // The day has no leading zero but the month does. Day 5 of month 3 gives 5/03/ plus
            // the year in English, and 5 03 plus the year in other languages.
            return date.Day.ToString() + point + date.ToString("MM") + point + date.ToString("yyyy");
        }
    }
}
