using System;
using StandIn;

namespace Money.Apps.DebtFreeBox.Forms.Droid
{
    /// <summary>
    /// Does the Android head's part on the stand-in device: starts Forms and loads the app.
    /// </summary>
    public static class MainActivity
    {
        public static StandInDevice Start() => StandInDevice.Start(() => new App());

        static void Main()
        {
            Start().Run(Console.In, Console.Out);
        }
    }
}
