// The phone's platform half for Xamarin.Forms: the main thread as a loop over a queue, timers,
// the ticker, the platform services Forms calls, and the progress dialog of App.Context.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using TalviTix.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalviTix.Host
{
    /// <summary>
    /// The main thread: a synchronization context whose posts run in order on the thread that
    /// calls RunUntilIdle.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int operations;
        public Thread Thread { get; } = Thread.CurrentThread;

        /// <summary>
        /// True while the app waits on the user (an alert is shown), so pending async work is
        /// not a reason to keep waiting.
        /// </summary>
        public Func<bool> WaitingOnUser { get; set; } = () => false;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>
        /// Runs what is queued until nothing has come for a moment and no async work is left
        /// (or the app waits on the user); async work that never ends is given up on after 5 s.
        /// </summary>
        public void RunUntilIdle()
        {
            var quietSince = DateTime.UtcNow;
            while (true)
            {
                if (queue.TryTake(out var action, 20))
                {
                    action();
                    quietSince = DateTime.UtcNow;
                    continue;
                }
                var quiet = DateTime.UtcNow - quietSince;
                var settled = operations <= 0 || WaitingOnUser();
                if ((settled && quiet > TimeSpan.FromMilliseconds(150)) || quiet > TimeSpan.FromSeconds(5))
                    return;
            }
        }
    }

    class HostTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HostTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Post(s => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public HostPlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => "Host";

        public void BeginInvokeOnMainThread(Action action) => loop.Post(s => action(), null);

        public Ticker CreateTicker() => new HostTicker(loop);

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => input.GetHashCode().ToString("x");

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, NamedSize.Title => 24, _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"(opened {uri.AbsoluteUri})");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(s => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    /// <summary>
    /// The app's own storage (Forms keeps its image cache there): a folder in the temp folder.
    /// </summary>
    class HostStorage : IIsolatedStorageFile
    {
        static readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talvitix-host-store");

        static string Full(string path) => System.IO.Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(System.IO.Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(System.IO.Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(System.IO.File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Full(path))));

        public Task<System.IO.Stream> OpenFileAsync(string path, System.IO.FileMode mode, System.IO.FileAccess access) =>
            Task.FromResult<System.IO.Stream>(System.IO.File.Open(Full(path), mode, access));

        public Task<System.IO.Stream> OpenFileAsync(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) =>
            Task.FromResult<System.IO.Stream>(System.IO.File.Open(Full(path), mode, access, share));
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The progress dialog, printed as a line when it shows and when it hides.
    /// </summary>
    public class HostContext : IContext
    {
        public bool Showing { get; private set; }

        public void ShowProgressDialog(string message)
        {
            Showing = true;
            Console.WriteLine($"(progress: {message})");
        }

        public void HideProgressDialog()
        {
            if (Showing) Console.WriteLine("(progress hidden)");
            Showing = false;
        }
    }

    class HostInitializer : Prism.IPlatformInitializer
    {
        public void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
        }
    }
}
