using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Money.Apps.DebtFreeBox.Forms.Droid;
using StandIn;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("Money.Tests.ByName", "Tests")]

namespace Money.Tests
{
    /// <summary>
    /// The app on the stand-in device, started once for the suite with HOME in a fresh folder.
    /// </summary>
    static class Phone
    {
        public static readonly string Folder = Directory.CreateTempSubdirectory("money-").FullName;
        static StandInDevice device;

        public static StandInDevice Device
        {
            get
            {
                if (device == null)
                {
                    Environment.SetEnvironmentVariable("HOME", Folder);
                    device = MainActivity.Start();
                }
                return device;
            }
        }

        public static string Do(params string[] commands)
        {
            foreach (var command in commands)
                Device.Execute(command);
            return Device.Screen();
        }

        /// <summary>
        /// Back to the Debts tab and, where asked, with every debt deleted through the app.
        /// </summary>
        public static string Home(bool clear = false)
        {
            foreach (var alert in Device.Alerts.ToList())
                Device.Answer(alert.Cancel);
            while (!Device.Screen().Contains("\n-- "))
                Device.Tap(Device.Screen().Contains("navbar_cancel.png") ? "navbar_cancel.png" : "navbar_back.png");
            Device.Tap("Debts");
            while (clear && Rows(Device.Screen()).FirstOrDefault() is string[] row)
                Do("tap " + row[1], "tap navbar_edit.png", "tap Delete debt", "answer Delete");
            return Device.Screen();
        }

        /// <summary>
        /// The list rows on a screen, each split into its texts.
        /// </summary>
        public static List<string[]> Rows(string screen) =>
            screen.Split('\n').Where(l => l.StartsWith("* ")).Select(l => l.Substring(2).Split("  ")).ToList();

        public static string AddDebt(string name, string balance, string interest, string payment, string balanceDate = null)
        {
            Do("tap navbar_add.png", "type Enter debt name... " + name, "type Remaining balance " + balance, "type Interest " + interest, "type Monthly payment " + payment);
            if (balanceDate != null)
                Do("date Balance date " + balanceDate);
            return Do("tap navbar_ok.png");
        }

        /// <summary>
        /// Runs the start program in its own process, as a restart of the app would.
        /// </summary>
        public static string Restart(string home, string input)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MoneyAppsDebtFreeBoxFormsDroid.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["HOME"] = home;
            using var process = Process.Start(start);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }

    /// <summary>
    /// Runs a class's tests in the order of their names, as the app's state carries from one to the next.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
