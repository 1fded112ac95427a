// Stand-in for Xamarin.Essentials on the stand-in device (the served package's netstandard
// assembly throws on every device call). Only the members the app calls: Preferences kept in a
// file in the app's documents folder, version tracking, app and device info, and Browser, Launcher
// and Email, which show on the device's screen (standard output) what they would open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "preferences.txt");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();

        static string Get(string key) => Load().TryGetValue(key, out var value) ? value : null;

        internal static void Set(string key, string value)
        {
            var all = Load();
            all[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, all.Select(p => p.Key + "\t" + p.Value));
        }

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Get(key), out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static double Get(string key, double defaultValue) => double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        public static void Set(string key, bool value) => Set(key, value.ToString());
        public static void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Stores only the current version string, while the real Track also keeps the version and
        /// build history.
        /// </summary>
        public static void Track() => Preferences.Set("VersionTracking.CurrentVersion", AppInfo.VersionString);
    }

    public static class AppInfo
    {
        static AssemblyName App => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();

        public static string Name => App.Name;
        /// <summary>
        /// Gives only major.minor of the entry assembly's version, while the real VersionString is
        /// the version name from the app package.
        /// </summary>
        public static string VersionString => App.Version.ToString(2);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android here; the real property reports the platform the app runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Always reports true here, while the real call returns whether the URI could be opened.
        /// </summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            Console.WriteLine("[launcher] " + uri);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public List<string> To { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("[email] to " + string.Join(", ", message.To) + ", subject: " + message.Subject);
            return Task.CompletedTask;
        }
    }
}
