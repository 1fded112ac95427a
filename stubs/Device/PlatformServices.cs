// Stand-in for the phone's Xamarin.Forms platform: one main thread whose queued work the device
// runs after each command, text sizes estimated for layout, and system resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    class MainThread : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
                queue.Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                action();
                while (true)
                {
                    Action next;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                            break;
                        next = queue.Dequeue();
                    }
                    next();
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainThread mainThread;

        public PlatformServices(MainThread mainThread) => this.mainThread = mainThread;

        /// <summary>
        /// Always false here, whereas Android reports whether the caller is off its main thread.
        /// </summary>
        public bool IsInvokeRequired => false;
        /// <summary>
        /// Fixed at Light, whereas Android follows the system's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks go onto the queue, which runs only during a device command, so a timer fires
            // nothing between commands.
            timer = new Timer(_ => mainThread.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public Ticker CreateTicker() => new StillTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here, whereas the Android platform returns a store over isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only prints the address, where Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);
        public void QuitApplication() => Environment.Exit(0);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        /// <summary>
        /// A text view is as wide as its characters at half its font size each; other views take
        /// their requested size or 40 units.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            if (text != null)
                return new SizeRequest(new Size(Math.Min(text.Length * 8, widthConstraint), 20));
            return new SizeRequest(new Size(view.WidthRequest > 0 ? view.WidthRequest : 40, view.HeightRequest > 0 ? view.HeightRequest : 40));
        }

        /// <summary>
        /// The screen is redrawn per command, so animations never tick.
        /// </summary>
        class StillTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }

    class Screen : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
